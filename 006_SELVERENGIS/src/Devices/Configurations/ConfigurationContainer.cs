/*
 * Keeps receiver configurations in a tree of integer-keyed groups whose root has key -1, and saves
 * them to a setting store. Two maps work together: _groups finds any group by key, and
 * _configurations records which group each configuration sits in, so that a configuration can
 * later be removed from the right group. A group's parent must be registered before the group
 * itself, and a group must be registered before any configuration is put into it. Save passes the
 * store to each registered configuration that implements IPersistableConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Configurations
{
    /// <summary>
    /// A default implementation of a receiver configuration manager
    /// that contains, loads, and saves configurations.
    /// </summary>
    public class ConfigurationContainer : IConfigurationManager
    {
        /// <summary>
        /// Key of the root group; the constructor adds the root to _groups under this key, so it
        /// counts as registered from the start.
        /// </summary>
        public const int RootGroup = -1;
        private readonly ILogger _logger;
        private readonly ConfigurationGroup _root = new ConfigurationGroup(RootGroup, "Configurations", 0);
        /// <summary>
        /// Maps each configuration to the group that holds it; Register and RemoveConfiguration
        /// keep this map and the groups' own lists in step.
        /// </summary>
        private readonly Dictionary<ReceiverConfiguration, ConfigurationGroup> _configurations = new Dictionary<ReceiverConfiguration, ConfigurationGroup>();
        private readonly Dictionary<int, ConfigurationGroup> _groups = new Dictionary<int, ConfigurationGroup>();

        public ConfigurationContainer(ILogger logger)
        {
            _logger = logger;

            _groups.Add(RootGroup, _root);
        }

        /// <summary>
        /// For a key that is already registered, only the name and sort order change and parentKey
        /// is ignored, so a group cannot be moved this way. For a new key the parent must already
        /// be registered, or the dictionary indexer throws KeyNotFoundException, but only after the
        /// new group has already been added to _groups.
        /// </summary>
        public void RegisterConfigurationGroup(int groupKey, string displayName, int parentKey, int sortOrder)
        {
            if (_groups.ContainsKey(groupKey))
            {
                _logger.DebugFormatted("Configuration group {0} existed previously. Updating with name {1}", groupKey, displayName);
                var existingGroup = _groups[groupKey];
                existingGroup.DisplayName = displayName;
                existingGroup.SortOrder = sortOrder;
            }
            else
            {
                var group = new ConfigurationGroup(groupKey, displayName, sortOrder);
                _groups.Add(groupKey, group);
                if (parentKey == RootGroup)
                {
                    _root.Children.Add(group);
                }
                else
                {
                    var parent = _groups[parentKey];
                    parent.Children.Add(group);
                }
            }
        }

        public bool HasConfigurationGroup(int groupKey)
        {
            return _groups.ContainsKey(groupKey);
        }
        
        public ConfigurationGroup Configurations
        {
            get { return _root; }
        }

        public int TotalConfigurations
        {
            get { return _configurations.Count; }
        }

        public bool HasConfiguration(int configurationKey)
        {
            // Matches on the configuration's Key with a linear scan, unlike the dictionary lookups
            // that Register uses.
            return _configurations.Keys.Any(item => item.Key == configurationKey);
        }

        /// <summary>
        /// Throws InvalidOperationException when the group is unknown. Registering a configuration
        /// again removes it from its old group first and then adds it to the requested one, so each
        /// configuration ends up in exactly one group.
        /// </summary>
        public void Register(ReceiverConfiguration configuration, int groupKey)
        {
            if (!_groups.ContainsKey(groupKey))
            {
                throw new InvalidOperationException(
                    string.Format("Configuration {0} cannot be registered because group {1} was not registered previously", configuration, groupKey));
            }

            if (_configurations.ContainsKey(configuration))
            {
                // Found by Key only so that it can be named in the warning; removal uses the
                // configuration itself.
                var existing = _configurations.Keys.FirstOrDefault(config => config.Key == configuration.Key);
                _logger.WarnFormatted("Configuration {0} already existed in the container previously.  Removing previous {1} and re-adding {0}.", configuration, existing);
                RemoveConfiguration(configuration, _configurations[configuration].GroupKey);
            }

            var group = _groups[groupKey];
            _configurations.Add(configuration, group);
            group.Configurations.Add(configuration);
        }

        /// <summary>
        /// Removal from the group and removal from the map are separate steps. Either step can fail
        /// with only a warning, and the return value reflects only whether the configuration was in
        /// the map.
        /// </summary>
        public bool RemoveConfiguration(ReceiverConfiguration configuration, int groupKey)
        {
            if (_groups.ContainsKey(groupKey))
            {
                var group = _groups[groupKey];
                var removed = group.Configurations.Remove(configuration);
                if (!removed)
                {
                    _logger.WarnFormatted("Configuration {0} did not exist in the group {1}", configuration, group);
                }
            }
            else
            {
                _logger.WarnFormatted("Configuration group {0} did not exist to remove configuration {1} from", groupKey, configuration);
            }

            if (!_configurations.Remove(configuration))
            {
                _logger.WarnFormatted("Configuration {0} was not registered previously and cannot be removed", configuration);
                return false;
            }
            return true;
        }

        public ConfigurationContainer Container
        {
            get { return this; }
        }

        /// <summary>
        /// Configurations that do not implement IPersistableConfiguration are skipped without
        /// notice.
        /// </summary>
        public void Save(ISettingStore settingStore)
        {
            foreach (var config in _configurations.Keys)
            {
                var persist = config as IPersistableConfiguration;
                if (persist != null)
                {
                    persist.OnPersistData(settingStore);
                }
            }
        }

        /// <summary>
        /// Returns the first configuration whose Key matches, or the type's default when none
        /// matches.
        /// </summary>
        public ReceiverConfiguration GetConfiguration(int key)
        {
            return _configurations.Keys.FirstOrDefault(config => config.Key == key);
        }
    }
}
