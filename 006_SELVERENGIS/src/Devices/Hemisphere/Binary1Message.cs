/*
 * Holds the decoded fields of one Bin1 binary message: differential age, satellite count, GPS week
 * and time of week, latitude, longitude and height, three velocity components, residual deviation,
 * navigation mode and checksum.
 */
using System;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public struct Binary1Message
    {
        public Byte AgeOfDifferential;
        public Byte NumberOfSatellites;
        public UInt16 GpsWeek;
        public Double GpsTimeOfWeek;
        public Double Latitude;
        public Double Longitude;
        public float Height;
        public float VelocityNorth;
        public float VelocityEast;
        public float VelocityUp;
        public float StandardDeviationOfResiduals;
        public UInt16 NavMode;
        public UInt16 LongAgeOfDifferential;
        public UInt16 CheckSum;
    }
}
