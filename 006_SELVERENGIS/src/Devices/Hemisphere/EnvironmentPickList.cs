/*
 * Environment setting list that gives each of the four environments a display name and a
 * description for the picker.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;

    using SELVEREN.GIS.Devices.Configurations;
    
    public class EnvironmentPickList : EnumPickListConfigurationParameter<ReceiverEnvironment>
    {
        public EnvironmentPickList(ReceiverConfiguration parent)
            : base(parent)
        {
        }

        protected override string GetDisplayValue(ReceiverEnvironment type)
        {
            switch (type)
            {
                case ReceiverEnvironment.OpenSky:
                    return "Open Sky";
                case ReceiverEnvironment.Forest:
                    return "Forest";
                case ReceiverEnvironment.Fast:
                    return "Fast";
                case ReceiverEnvironment.Custom:
                    return "Custom";
            }

            // A member without a case throws here, and because the display map is built from every
            // enum member, such a member makes the whole list fail to build.
            throw new ArgumentOutOfRangeException("type");
        }

        protected override string GetDescription(ReceiverEnvironment value)
        {
            switch (value)
            {
                case ReceiverEnvironment.OpenSky:
                    return "Recommended for most mapping conditions (default)";
                case ReceiverEnvironment.Forest:
                    return "Environments with heavy tree canopy";
                case ReceiverEnvironment.Fast:
                    return "Moving with sudden direction changes (vehicle)";
                case ReceiverEnvironment.Custom:
                    return "Indicates when an environment setting other than a predefined mode is selected (advanced settings)";
            }

            throw new ArgumentOutOfRangeException("value");
        }
    }
}
