/*
 * Reads a pseudorange error statistics sentence; of its fields the standard deviations of the
 * latitude and longitude errors in meters are kept.
 */
namespace SELVEREN.GIS.Nmea
{
    public sealed class NmeaStringGst : NmeaString
    {
        public NmeaStringGst(string talker, string message, string data, int checksum)
            : base(talker, message, data, checksum)
        {
        }

        public double? LatitudeErrorStandardDeviation { get; private set; }
        public double? LongitudeErrorStandardDeviation { get; private set; }

        protected override void ParseData(string[] data)
        {
            if (data.Length < 7)
                return;

            LatitudeErrorStandardDeviation = GetDouble(data[5]);
            LongitudeErrorStandardDeviation = GetDouble(data[6]);
        }
    }
}
