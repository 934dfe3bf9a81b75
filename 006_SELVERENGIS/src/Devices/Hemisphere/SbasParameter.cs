/*
 * Maps each SBAS enum value to the text a pick list shows for it. The display value is the
 * member's name, and the description is a fixed sentence for each member.
 */
using System;
using SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GIS.Devices.Hemisphere
{


    /// <summary>
    /// Provides a list of SBAS configuration choices
    /// </summary>
    /// <remarks>
    /// The SBAS choices are determined using the <see cref="SBAS"/> enum.
    /// </remarks>
    public class SbasParameter : EnumPickListConfigurationParameter<SBAS>
    {
        /// <summary>
        /// Starts with the given mode selected. The other constructor passes no initial selection
        /// to the base class.
        /// </summary>
        public SbasParameter(ReceiverConfiguration parent, SBAS selectedItem) : base(parent, selectedItem)
        {
        }

        public SbasParameter(ReceiverConfiguration parent) : base(parent)
        {
        }

        /// <summary>
        /// Each listed member returns its own fixed sentence. Any other value throws
        /// ArgumentOutOfRangeException, such as an integer cast to SBAS that matches no member. A
        /// member added to SBAS therefore needs a case here before it can be described.
        /// </summary>
        protected override string GetDescription(SBAS value)
        {
            switch (value)
            {
                case SBAS.Auto:
                    return "Auto-tune mode to set the appropriate SBAS PRNs based on the autonomous GPS position (Default)";
                case SBAS.EGNOS:
                    return "European Geostationary Navigation Overlay Service (Europe SBAS): PRN 120, 124, 126";
                case SBAS.GAGAN:
                    return "GPS Aided GEO Augmented Navigation (India SBAS): PRN 127";
                case SBAS.MSAS:
                    return "MTSAT Satellite Augmentation System (Japan SBAS): PRN 129, 137";
                case SBAS.SDCM:
                    return "System for Differential Correction and Monitoring (Russia SBAS): PRN 125, 141, 140";
                case SBAS.WAAS:
                    return "Wide Area Augmentation System (North America SBAS): PRN 133, 135, 138";
                case SBAS.None:
                    return "SBAS corrections disabled";
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Uses the enum member name, so SBAS.WAAS displays as "WAAS". An undefined numeric value
        /// displays as its number.
        /// </summary>
        protected override string GetDisplayValue(SBAS type)
        {
            return type.ToString();
        }
    }
}
