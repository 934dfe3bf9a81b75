/*
 * Holds the waypoint naming options: a prefix and a counter's current value and step. Each falls
 * back to a default while its nullable field is null, and LoadDefaults clears all three.
 */
using SELVEREN.GnssNav.Core.Properties;

namespace SELVEREN.GnssNav.Core.Settings
{
    public class WaypointSettings
    {
        private string _prefix;
        private int? _incrementStepSizeValue;
        private int? _incrementcurrentValue;

        public string Prefix
        {
            // While unset, the resource prefix is read again on each access and is not stored in
            // the field.
            get { return _prefix ?? Resources.WaypointPrefix; }
            set { _prefix = value; }
        }

        public int IncrementStepSize
        {
            get { return _incrementStepSizeValue ?? 1; }
            set { _incrementStepSizeValue = value; }
        }

        public int IncrementCurrentValue
        {
            get { return _incrementcurrentValue ?? 1; }
            set { _incrementcurrentValue = value; }
        }

        public void LoadDefaults()
        {
            _prefix = null;
            _incrementStepSizeValue = null;
            _incrementcurrentValue = null;
        }
    }
}
