/*
 * Integer keys 0 to 10 naming each receiver configuration, such as environment, NMEA output,
 * update rate, baud rate and SBAS. Being constants, these values are compiled into every caller,
 * so changing one means rebuilding all code that uses it.
 */
using System;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public static class HemisphereConfigurations
    {
        public const int Environment = 0;
        public const int NmeaStrings = 1;
        public const int UpdateRate = 2;
        public const int BaudRate = 3;
        public const int Mask = 4;
        public const int Mode = 5;
        public const int BinaryMessages = 6;
        public const int ResetReceiver = 7;
        public const int SBAS = 8;
        public const int NmeaTalker = 9;
        public const int NmeaPrecision = 10;
    }
}
