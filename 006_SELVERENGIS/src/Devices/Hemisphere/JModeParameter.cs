/*
 * Builds one on/off setting for a receiver operating mode. The constructor keeps the JMode value
 * and fills in the display name and help text for it. It uses the shortest
 * CheckboxConfigurationParameter constructor, so every instance starts unchecked with "ON" and
 * "OFF" labels. Only the name and description come from the mode.
 */
using System;
using SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    /// <summary>
    /// One instance per mode flag; Value is fixed for the instance's lifetime, while IsChecked from
    /// the base can change.
    /// </summary>
    public class JModeParameter : CheckboxConfigurationParameter
    {
        /// <summary>
        /// Read-only and set only in the constructor.
        /// </summary>
        private readonly JMode _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="JModeParameter" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public JModeParameter(
            ModeConfiguration parent,
            JMode value) : base(parent)
        {
            // Must be assigned before the switch, which reads it back through Value.
            _value = value;

            // Each known mode sets its display name and description; the base leaves DisplayName
            // null, and every non-throwing branch replaces it.
            switch (Value)
            {
                case JMode.Base:
                    DisplayName = "Base";
                    Description = "Enables/disables base mode functionality";
                    break;
                case JMode.FixLoc:
                    DisplayName = "FixLoc";
                    Description = "Set the receiver to not re-average its position";
                    break;
                case JMode.Forest:
                    DisplayName = "Forest";
                    Description = "Enable/disable high gain functionality for tracking under canopy";
                    break;
                case JMode.GloFix:
                    DisplayName = "Glofix";
                    Description =
                        "Enable/disable use of RTCM v3 (RTK) GLONASS correctors.\n\nGLOFIX does not affect CMR or ROX and SureTrack is automatically used for any satellite that does not have GLONASS correctors.";
                    break;
                // Two mode values share one entry, so both show as "GPS Only" with the same
                // description and can only be told apart by Value.
                case JMode.GpsOnly:
                case JMode.GloOff:
                    DisplayName = "GPS Only";
                    Description =
                        "If GLONASS is available, enabling this setting will cause the receiver to only use GPS data";
                    break;
                case JMode.L1Only:
                    DisplayName = "L1 Only";
                    Description = "Set the receiver to use L1 data even if L2 data is available";
                    break;
                case JMode.Mixed:
                    DisplayName = "Mixed";
                    Description = "Include satellites that do not have DGPS or SBAS corrections in the position solution";
                    break;
                case JMode.NullNmea:
                    DisplayName = "NULL NMEA";
                    Description = "Sets receiver to output NULL fields in NMEA 0183 messages when there is no fix (when position is lost)";
                    break;
                case JMode.SbasNoRtk:
                    DisplayName = "SBAS No RTK";
                    Description = "Disable/enable the use of SBAS ranging signals (carrier phase) in RTK";
                    break;
                case JMode.SbasR:
                    DisplayName = "SBAS Ranging";
                    Description = "Allows SBAS satellites to be used for initial position ranging for a faster initial position fix";
                    break;
                case JMode.SureTrack:
                    DisplayName = "SureTrack";
                    Description = "Enable/disable SureTrack functionality (default is enabled)";
                    break;
                case JMode.TimeKeep:
                    DisplayName = "NMEA Time Keep";
                    Description =
                        "Enable/disable continuous time updating in NMEA 0183 messages when there is no fix (when position is lost)";
                    break;
                case JMode.Tunnel:
                    DisplayName = "Tunnel";
                    Description = "Enables faster reacquisition after coming out of a tunnel";
                    break;
                // Any JMode value without a case here, including a new enum member, makes the
                // constructor throw ArgumentOutOfRangeException, so new members need a case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Mode this parameter switches; read-only.
        /// </summary>
        public JMode Value
        {
            get { return _value; }
        }
    }
}
