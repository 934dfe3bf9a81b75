/*
 * A whole-number setting bounded by MinValue and MaxValue, with the units it is shown in.
 */
namespace SELVEREN.GIS.Devices.Configurations
{
    using SELVEREN.Common.Units;

    public class NumericConfigurationParameter : ConfigurationParameter
    {
        public NumericConfigurationParameter(ReceiverConfiguration parent)
            : this(parent, 0)
        {
        }

        public NumericConfigurationParameter(ReceiverConfiguration parent, int value)
            : base(parent, ConfigurationParameterType.NumericEntry)
        {
            Value = value;
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int Value { get; set; }

        public Unit ImperialUnits { get; set; }

        public Unit MetricUnits { get; set; }
    }
}
