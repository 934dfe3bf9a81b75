/*
 * Models one node in a tree of configuration groups. Each group holds child groups and receiver
 * configurations in lists that are created empty when the group is built. Equality and hashing use
 * only the integer key, so two groups with the same key but different names or contents compare
 * equal.
 */
using System.Collections.Generic;

namespace SELVEREN.GIS.Devices.Configurations
{
    /// <summary>
    /// Represents a collection of configurations in the data model.
    /// </summary>
    public class ConfigurationGroup
    {
        /// <summary>
        /// Only code in the same assembly or in derived types can create a group. Both lists have
        /// private setters, so callers fill them in place.
        /// </summary>
        protected internal ConfigurationGroup(int key, string displayName, int sortOrder)
        {
            GroupKey = key;
            DisplayName = displayName;
            SortOrder = sortOrder;
            Children = new List<ConfigurationGroup>();
            Configurations = new List<ReceiverConfiguration>();
        }

        public string DisplayName { get; set; }
        public int GroupKey { get; private set; }
        public IList<ConfigurationGroup> Children { get; private set; }
        public IList<ReceiverConfiguration> Configurations { get; private set; }
        public int SortOrder { get; protected internal set; }

        protected bool Equals(ConfigurationGroup other)
        {
            return GroupKey == other.GroupKey;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so a derived group never equals a base group
            // that has the same key.
            if (obj.GetType() != GetType()) return false;
            return Equals((ConfigurationGroup)obj);
        }

        public override int GetHashCode()
        {
            return GroupKey;
        }

        public override string ToString()
        {
            return string.Format("GroupKey: {0}, DisplayName: {1}", GroupKey, DisplayName);
        }
    }
}
