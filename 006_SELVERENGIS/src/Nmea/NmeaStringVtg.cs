/*
 * Holds the course and speed values read from a VTG sentence.
 */
namespace SELVEREN.GIS.Nmea
{
    using Positioning;

    public sealed class NmeaStringVtg : NmeaString
    {
        public NmeaStringVtg(string talker, string message, string data, int checksum) : base(talker, message, data, checksum)
        {
        }

        public double? MagneticCourse { get; private set; }

        public double? MetricSpeed { get; private set; }

        public FixQuality FixQuality { get; private set; }

        public double? NauticalSpeed { get; private set; }

        public double? TrueCourse { get; private set; }

        protected override void ParseData(string[] data)
        {
            // Fields alternate a value and a unit letter (true course, magnetic course, knots,
            // km/h), so the values sit at even indexes. With fewer than eight fields, every course
            // and speed property stays null.
            if (data.Length >= 8)
            {
                TrueCourse = GetDouble(data[0]);
                MagneticCourse = GetDouble(data[2]);
                NauticalSpeed = GetDouble(data[4]);
                MetricSpeed = GetDouble(data[6]);
            }
        }
    }
}
