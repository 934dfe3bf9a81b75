/*
 * Reads a recommended minimum data sentence: the UTC time and date of the fix, whether the data
 * is valid (status A) or void (V), latitude and longitude as in GGA, the speed over ground in knots,
 * the true course and the magnetic variation.
 */
using System;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    public sealed class NmeaStringRmc : NmeaString
    {
        public NmeaStringRmc(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        /// <summary>
        /// Gets the UTC time of the fix, on the date that the sentence carries.
        /// </summary>
        public DateTime? UtcTime { get; private set; }
        public bool IsActive { get; private set; }
        public string Latitude { get; private set; }
        public Direction NorthSouthIndicator { get; private set; }
        public string Longitude { get; private set; }
        public Direction EastWestIndicator { get; private set; }
        public double? NauticalSpeed { get; private set; }
        public double? TrueCourse { get; private set; }
        public double? MagneticVariation { get; private set; }
        public Direction MagneticVariationDirection { get; private set; }

        protected override void ParseData(string[] data)
        {
            if (data.Length < 11)
                return;

            UtcTime = GetUtcTime(data[0]);
            DateTime date = GetDateTime(data[8]);
            if (UtcTime.HasValue && date != default(DateTime))
                UtcTime = DateTime.SpecifyKind(date + UtcTime.Value.TimeOfDay, DateTimeKind.Utc);
            IsActive = "A".Equals(data[1]);
            Latitude = data[2];
            NorthSouthIndicator = GetDirection(data[3]);
            Longitude = data[4];
            EastWestIndicator = GetDirection(data[5]);
            NauticalSpeed = GetDouble(data[6]);
            TrueCourse = GetDouble(data[7]);
            MagneticVariation = GetDouble(data[9]);
            MagneticVariationDirection = GetDirection(data[10]);
        }
    }
}
