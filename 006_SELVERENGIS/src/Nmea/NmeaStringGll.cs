/*
 * Reads a geographic position sentence: latitude and longitude as in GGA, the UTC time of the fix
 * and whether the data is valid (status A) or void (V).
 */
using System;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    public sealed class NmeaStringGll : NmeaString
    {
        public NmeaStringGll(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        public string Latitude { get; private set; }
        public Direction NorthSouthIndicator { get; private set; }
        public string Longitude { get; private set; }
        public Direction EastWestIndicator { get; private set; }
        public DateTime? UtcTime { get; private set; }
        public bool IsActive { get; private set; }

        protected override void ParseData(string[] data)
        {
            if (data.Length < 6)
                return;

            Latitude = data[0];
            NorthSouthIndicator = GetDirection(data[1]);
            Longitude = data[2];
            EastWestIndicator = GetDirection(data[3]);
            UtcTime = GetUtcTime(data[4]);
            IsActive = "A".Equals(data[5]);
        }
    }
}
