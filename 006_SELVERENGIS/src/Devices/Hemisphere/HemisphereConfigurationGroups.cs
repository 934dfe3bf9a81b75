/*
 * Integer group keys; the main group is -1, apart from NMEA (1) and advanced (2).
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public static class HemisphereConfigurationGroups
    {
        public const int MainGroup = -1;
        public const int NmeaGroup = 1;
        public const int Advanced = 2;
    }
}
