/*
 * Turns the data fields of a GGA sentence into typed properties: UTC time, latitude and longitude
 * with their hemispheres, fix quality, satellites used, HDOP, altitude and geoid separation with
 * units, and differential correction details. Fields are read by position from the array passed to
 * ParseData, using the inherited helpers for time, direction, fix quality, numbers and units. A
 * static helper cuts the timestamp directly out of a raw sentence string.
 */
using System;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    public class NmeaStringGga : NmeaString
    {
        public NmeaStringGga(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        public double? AgeOfDiffCorr { get; private set; }
        public int? DiffRefStationId { get; private set; }
        public Direction EastWestIndicator { get; private set; }
        public double? GeoidSeparation { get; private set; }
        public NmeaUnit GeoidSeparationUnits { get; private set; }
        public double? Hdop { get; private set; }
        /// <summary>
        /// Latitude and longitude are kept as the raw field text; no conversion to degrees happens
        /// here.
        /// </summary>
        public string Latitude { get; private set; }
        public string Longitude { get; private set; }
        public double MslAltitude { get; private set; }
        public NmeaUnit MslAltitudeUnits { get; private set; }
        public Direction NorthSouthIndicator { get; private set; }
        public FixQuality FixQuality { get; private set; }
        public int? SatelitesUsed { get; private set; }
        public DateTime? UtcTime { get; private set; }

        /// <summary>
        /// Fields map by position: 0 time, 1–2 latitude and N/S, 3–4 longitude and E/W, 5 fix
        /// quality, 6 satellites, 7 HDOP, 8–9 altitude and unit, 10–11 geoid separation and unit,
        /// 12 correction age, 13 station id.
        /// </summary>
        protected override void ParseData(string[] data)
        {
            var length = data.Length;

            // Each field is read only if the array is long enough, so a short sentence leaves
            // later properties at their defaults; e.g. six fields set time through fix quality and
            // leave Hdop null.
            if (length >= 1)
                UtcTime = GetUtcTime(data[0]);

            if (length >= 2)
                Latitude = data[1];

            if (length >= 3)
                NorthSouthIndicator = GetDirection(data[2]);

            if (length >= 4)
                Longitude = data[3];

            if (length >= 5)
                EastWestIndicator = GetDirection(data[4]);

            if (length >= 6)
                FixQuality = GetFixQuality(data[5]);

            if (length >= 7)
                SatelitesUsed = GetInt(data[6]);

            if (length >= 8)
                Hdop = GetDouble(data[7]);

            // Altitude is not nullable, so when GetDouble yields null it becomes 0 instead.
            if (length >= 9)
                MslAltitude = GetDouble(data[8]) ?? 0;

            if (length >= 10)
                MslAltitudeUnits = GetUnit(data[9]);

            if (length >= 11)
                GeoidSeparation = GetDouble(data[10]);

            if (length >= 12)
                GeoidSeparationUnits = GetUnit(data[11]);

            if (length >= 13)
                AgeOfDiffCorr = GetDouble(data[12]);

            if (length >= 14)
                DiffRefStationId = GetInt(data[13]);
            }

        /// <summary>
        /// Takes the 9 characters from index 7, e.g. "$GPGGA,123519.00,..." gives "123519.00"; a
        /// string shorter than 16 characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime? GetTimestamp(string nmeaString)
        {
            return GetUtcTime(nmeaString.Substring(7, 9));
        }
    }
}
