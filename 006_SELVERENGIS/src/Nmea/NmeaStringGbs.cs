/*
 * Reads a satellite fault detection sentence: the expected errors in latitude, longitude and
 * altitude in meters, the PRN of the most likely failed satellite, and the estimate of its bias
 * with the standard deviation of that estimate.
 */
using System;

namespace SELVEREN.GIS.Nmea
{
    public sealed class NmeaStringGbs : NmeaString
    {
        public NmeaStringGbs(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        public DateTime? UtcTime { get; private set; }
        public double? LatitudeErrorEstimation { get; private set; }
        public double? LongitudeErrorEstimation { get; private set; }
        public double? AltitudeErrorEstimation { get; private set; }
        public int? PrnOfFailedSatellite { get; private set; }
        public double? MeasurementErrorEstimate { get; private set; }
        public double? StandardDeviationOfPosition { get; private set; }

        protected override void ParseData(string[] data)
        {
            if (data.Length < 8)
                return;

            UtcTime = GetUtcTime(data[0]);
            LatitudeErrorEstimation = GetDouble(data[1]);
            LongitudeErrorEstimation = GetDouble(data[2]);
            AltitudeErrorEstimation = GetDouble(data[3]);
            PrnOfFailedSatellite = GetInt(data[4]);
            MeasurementErrorEstimate = GetDouble(data[6]);
            StandardDeviationOfPosition = GetDouble(data[7]);
        }
    }
}
