/*
 * Pick list built from the members of enum type T, where each member gets a display name and an
 * optional description from the derived class. Display names are mapped to values once and cached.
 * The item list is rebuilt from that map on every read, filtered by IsEligible. The conversion
 * helpers translate between values, integers, display names and enum names.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class EnumPickListConfigurationParameter<T> : PickListConfigurationParameter
        where T : struct
    {
        private Dictionary<string, T> _displayValues;

        protected abstract string GetDisplayValue(T type);

        /// <summary>
        /// AvailableItems runs here, calling the derived GetDisplayValue and GetDescription before
        /// the derived constructor body; a value with no matching item leaves SelectedItem null.
        /// </summary>
        protected EnumPickListConfigurationParameter(ReceiverConfiguration parent, T selectedItem)
            : base(parent)
        {
            foreach (var item in AvailableItems)
            {
                if (item.Item.Equals(selectedItem))
                {
                    SelectedItem = item;
                    break;
                }
            }
        }

        public override List<Tuple<string, string>> GetAdditionalDescriptions()
        {
            return
                AvailableItems.Where(item => !string.IsNullOrEmpty(item.Description))
                    .Select(item => new Tuple<string, string>(item.DisplayName, item.Description))
                    .ToList();
        }

        protected EnumPickListConfigurationParameter(ReceiverConfiguration parent) 
            : base(parent)
        {
        }

        /// <summary>
        /// With nothing selected this returns default(T), which cannot be told apart from a real
        /// selection of the zero value.
        /// </summary>
        public T SelectedValue
        {
            get
            {
                return SelectedItem == null ? default(T) : (T)SelectedItem.Item;
            }
        }

        public PickListItem GetItem(T enumValue)
        {
            // Compares enum values, not item instances, and returns null when the value has no
            // eligible item.
            return AvailableItems.FirstOrDefault(item => enumValue.Equals(item.Item));
        }

        public void Select(T enumValue)
        {
            SelectedItem = GetItem(enumValue);
        }

        protected IEnumerable<T> Types
        {
            // T must be an enum at run time; otherwise the cast of default(T) throws
            // InvalidCastException.
            get { return ((Enum)(object)default(T)).GetValues<T>(); }
        }

        public sealed override IList<PickListItem> AvailableItems
        {
            // Builds new PickListItem objects on every read, so two reads give different instances
            // even for the same value.
            get 
            {
                var availableItems = new List<PickListItem>();

                foreach (var display in DisplayValues)
                {
                    var item = new PickListItem(display.Value, display.Key);
                    item.Description = GetDescription(display.Value);

                    if (IsEligible(item, display.Value))
                    {
                        availableItems.Add(item);
                    }
                }

                return availableItems;
            }
        }

        protected virtual bool IsEligible(PickListItem value, T enumValue)
        {
            return true;
        }

        protected virtual string GetDescription(T value)
        {
            return null;
        }

        public Dictionary<string, T> DisplayValues
        {
            get
            {
                // Built once on first use; display names are not looked up again afterwards.
                return _displayValues ?? (_displayValues = CreateDisplayValues());
            }
        }

        protected virtual Dictionary<string, T> CreateDisplayValues()
        {
            var dict = new Dictionary<string, T>();
            foreach (var type in Types)
            {
                var name = GetDisplayValue(type);
                // Two members with the same display name make Add throw ArgumentException.
                dict.Add(name, type);
            }
            return dict;
        }

        public int? GetValueAsInt(object value)
        {
            // Strings are tried as integers first, then as display or enum names; other objects go
            // through Convert.ToInt32 and give null if that throws. Example: "12" gives 12
            // directly, while "Forest" in the environment list maps to its member and then to that
            // member's integer value.
            if (value is int)
            {
                return (int)value;
            }

            if (value is string)
            {
                var s = (string)value;
                if (string.IsNullOrEmpty(s))
                    return null;

                int i;
                if (SafeParse.TryParseInt32(s, out i))
                    return i;

                var o = GetValueFromString(s);
                if (o == null)
                    return null;

                var t = (T)o;

                return Convert.ToInt32(t);
            }

            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetValueAsString(object value)
        {
            if (value is T)
            {
                var t = (T)value;
                return ConvertToDisplay(t);
            }
            
            if (value is int)
            {
                var t = (T)(object)(int)value;
                return ConvertToDisplay(t);
            }

            return value as string;
        }

        public string ConvertToDisplay(T type)
        {
            foreach (var display in DisplayValues)
            {
                if (type.Equals(display.Value))
                {
                    return display.Key;
                }
            }

            // Values without a display name fall back to the enum member name.
            return type.ToString();
        }

        public object GetValueFromString(string value)
        {
            // Lookup order is exact display name, then enum member name ignoring case, then an
            // integer, and the result is null when all three fail. Example: "Open Sky" matches the
            // display map, while "opensky" is found by Enum.Parse.
            if (DisplayValues.ContainsKey(value))
            {
                return DisplayValues[value];
            }

            try
            {
                return (T)Enum.Parse(typeof(T), value, true);
            }
            catch (Exception)
            {
            }

            int i;
            if (SafeParse.TryParseInt32(value, out i))
            {
                return (T)(object)i;
            }

            return null;
        }

        public object GetValueFromInt(int value)
        {
            // The integer is cast to T with no check that T defines such a member.
            return (T)(object)value;
        }
    }
}
