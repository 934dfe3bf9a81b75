/*
 * Describes one NMEA sentence type as a checkbox parameter of a receiver configuration. A switch
 * on the sentence type picks a three-letter display name and a short description. The chosen
 * sentence is kept so the owning configuration can read it back through Message.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using SELVEREN.GIS.Devices.Configurations;

    public class HemisphereNmeaSentenceParameter : CheckboxConfigurationParameter
    {
        readonly HemisphereNmeaSentences _message;

        /// <summary>
        /// The parent goes to the base checkbox parameter. Unlike the binary message parameter, the
        /// display name is set in each case rather than taken from the enum member's name, so it
        /// need not match the enum's spelling.
        /// </summary>
        public HemisphereNmeaSentenceParameter(ReceiverConfiguration parent, HemisphereNmeaSentences value) : base(parent)
        {
            _message = value;
            switch (value)
            {
                case HemisphereNmeaSentences.Dtm:
                    DisplayName = "DTM";
                    Description = "Datum reference";
                    break;
                case HemisphereNmeaSentences.Gbs:
                    DisplayName = "GBS";
                    Description = "Satellite fault detection used for RAIM";
                    break;
                case HemisphereNmeaSentences.Gga:
                    DisplayName = "GGA";
                    Description = "Detailed GPS position information";
                    break;
                case HemisphereNmeaSentences.Gll:
                    DisplayName = "GLL";
                    Description = "Latitude and longitude data";
                    break;
                case HemisphereNmeaSentences.Gns:
                    DisplayName = "GNS";
                    Description = "Fix data for single or combined satellite navigation systems";
                    break;
                case HemisphereNmeaSentences.Grs:
                    DisplayName = "GRS";
                    Description = "GNSS range residuals";
                    break;
                case HemisphereNmeaSentences.Gsa:
                    DisplayName = "GSA";
                    Description = "GPS DOP and active satellite information";
                    break;
                case HemisphereNmeaSentences.Gst:
                    DisplayName = "GST";
                    Description = "GNSS pseudorange error statistics";
                    break;
                case HemisphereNmeaSentences.Gsv:
                    DisplayName = "GSV";
                    Description = "GNSS satellites in view";
                    break;
                case HemisphereNmeaSentences.Rmc:
                    DisplayName = "RMC";
                    Description = "Recommended minimum specific GNSS data";
                    break;
                case HemisphereNmeaSentences.Rre:
                    DisplayName = "RRE";
                    Description = "Range residual message";
                    break;
                case HemisphereNmeaSentences.Vtg:
                    DisplayName = "VTG";
                    Description = "Course over ground and ground speed";
                    break;
                case HemisphereNmeaSentences.Zda:
                    DisplayName = "ZDA";
                    Description = "UTC time and date information";
                    break;
                // Every enum member needs a case here. A member added without one makes this
                // constructor throw ArgumentOutOfRangeException, so building parameters for all
                // sentence values would fail.
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Read-only after construction; it tells which sentence a checked box refers to.
        /// </summary>
        public HemisphereNmeaSentences Message
        {
            get { return _message; }
        }
    }    
}
