/*
 * Tests NMEA 0183 handling: recognising sentences, checking checksums, reading the message type,
 * parsing GGA, GSV, GSA, GST, GBS, VTG, RMC, GLL and RRE into typed fields, and falling back to a
 * generic type for unknown messages. Sentence and Parse are internal helpers that Position006 and
 * Navigator006 also use to build and parse input.
 */
extern alias lib;
using System;
using System.Linq;
using lib::SELVEREN.GIS.Nmea;
using lib::SELVEREN.GIS.Positioning;
using Xunit;

namespace SELVEREN.Tests.Part006
{
    public class Nmea006
    {
        /// <summary>
        /// A complete sentence with a literal checksum of 47.
        /// </summary>
        internal const string Gga = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";

        /// <summary>Frames a sentence body with its computed checksum.</summary>
        internal static string Sentence(string body)
        {
            // The framed text is passed to CalculateChecksum. Its result has to match the value a
            // valid sentence carries, which is the XOR of the characters between '$' and '*',
            // written as two uppercase hex digits.
            return "$" + body + "*" + NmeaString.CalculateChecksum("$" + body + "*").ToString("X2");
        }

        internal static T Parse<T>(string sentence) where T : NmeaString
        {
            // The sentence doubles as the assertion message, so a failed parse shows its input.
            Assert.True(NmeaString.TryParseString(sentence, out T parsed), sentence);
            return parsed;
        }

        [Fact]
        public void ParsesGgaIntoTypedFields()
        {
            Assert.True(NmeaString.IsNmeaString(Gga));
            Assert.True(NmeaString.HasValidChecksum(Gga));
            Assert.Equal("GGA", NmeaString.GetMessage(Gga));
            Assert.True(NmeaString.TryParseString(Gga, out NmeaString parsed));

            var gga = Assert.IsType<NmeaStringGga>(parsed);
            Assert.Equal("GP", gga.Talker);
            Assert.Equal(0x47, gga.Checksum);
            // "123519" is hhmmss. Only the time of day is compared because GGA carries no date.
            Assert.Equal(new TimeSpan(12, 35, 19), gga.UtcTime.Value.TimeOfDay);
            // Latitude and longitude stay as the raw ddmm.mmm text. Conversion happens in
            // GnssPosition.
            Assert.Equal("4807.038", gga.Latitude);
            Assert.Equal(Direction.North, gga.NorthSouthIndicator);
            Assert.Equal("01131.000", gga.Longitude);
            Assert.Equal(Direction.East, gga.EastWestIndicator);
            Assert.Equal(FixQuality.GPS, gga.FixQuality);
            Assert.Equal(8, gga.SatelitesUsed);
            Assert.Equal(0.9, gga.Hdop);
            Assert.Equal(545.4, gga.MslAltitude);
            Assert.Equal(46.9, gga.GeoidSeparation);
            // An empty field becomes null.
            Assert.Null(gga.DiffRefStationId);
            // ToString reproduces the input exactly, checksum included.
            Assert.Equal(Gga, gga.ToString());
        }

        [Fact]
        public void ReadsTheLastFieldOfALineWithCrLf()
        {
            // The trailing CR and LF must not end up in the last field "45" or in the checksum.
            var gsv = Parse<NmeaStringGsv>("$GPGSV,2,1,08,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75\r\n");
            Assert.Equal(8, gsv.NumberOfSatellitesInView);
            // Leading zeros are dropped ("083" becomes 83, "07" becomes 7). This sentence holds
            // four of the eight satellites in view.
            Assert.Equal(new[] { "1/40/83/46", "2/17/308/41", "12/7/344/39", "14/22/228/45" },
                gsv.SatellitesInView.Select(s => $"{s.Id}/{s.Elevation}/{s.Azimuth}/{s.SignalToNoiseRatio}"));
        }

        [Fact]
        public void ParsesAGgaWithoutFixAsInvalid()
        {
            // A sentence with every field empty still parses. It reports Invalid fix quality and
            // no time instead of failing.
            var gga = Parse<NmeaStringGga>(Sentence("GPGGA,,,,,,,,,,,,,,"));
            Assert.Equal(FixQuality.Invalid, gga.FixQuality);
            Assert.Null(gga.UtcTime);
        }

        [Fact]
        public void ParsesAccuracyAndSatelliteSentences()
        {
            var gsa = Parse<NmeaStringGsa>(Sentence("GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1"));
            Assert.Equal(SatelliteSelection.Automatic, gsa.SatelliteSelection);
            Assert.Equal(FixType.ThreeDimensional, gsa.FixType);
            // The twelve satellite slots keep their order, and blank slots are skipped.
            Assert.Equal(new[] { 4, 5, 9, 12, 24 }, gsa.SatellitesInUse);
            // The last three fields are PDOP, HDOP and VDOP.
            Assert.Equal(new double?[] { 2.5, 1.3, 2.1 }, new[] { gsa.Pdop, gsa.Hdop, gsa.Vdop });

            var gst = Parse<NmeaStringGst>(Sentence("GPGST,172814.0,0.006,0.023,0.020,273.6,0.023,0.020,0.031"));
            // The latitude and longitude standard deviations are the sixth and seventh fields,
            // after time, RMS, the two semi-axes and orientation.
            Assert.Equal(new double?[] { 0.023, 0.020 }, new[] { gst.LatitudeErrorStandardDeviation, gst.LongitudeErrorStandardDeviation });

            var gbs = Parse<NmeaStringGbs>(Sentence("GPGBS,015509.00,-0.031,-0.186,0.219,19,0.000,-0.354,6.972"));
            // The failed satellite 19 and the 0.000 field after it sit between the altitude error
            // and the bias, so the fields are not in assertion order.
            Assert.Equal(new double?[] { -0.031, -0.186, 0.219, -0.354, 6.972 },
                new[] { gbs.LatitudeErrorEstimation, gbs.LongitudeErrorEstimation, gbs.AltitudeErrorEstimation, gbs.MeasurementErrorEstimate, gbs.StandardDeviationOfPosition });
            Assert.Equal(19, gbs.PrnOfFailedSatellite);

            // True course, magnetic course, speed in knots and speed in km/h. Leading zeros are
            // parsed away.
            var vtg = Parse<NmeaStringVtg>(Sentence("GPVTG,054.7,T,034.4,M,005.5,N,010.2,K"));
            Assert.Equal(new double?[] { 54.7, 34.4, 5.5, 10.2 }, new[] { vtg.TrueCourse, vtg.MagneticCourse, vtg.NauticalSpeed, vtg.MetricSpeed });

            var rmc = Parse<NmeaStringRmc>("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A");
            // The time 123519 is joined with the date 230394 (ddmmyy). The two-digit year becomes
            // 1994.
            Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19, DateTimeKind.Utc), rmc.UtcTime);
            Assert.True(rmc.IsActive);
            Assert.Equal(22.4, rmc.NauticalSpeed);
            Assert.Equal(Direction.West, rmc.MagneticVariationDirection);

            var gll = Parse<NmeaStringGll>(Sentence("GPGLL,4916.45,N,12311.12,W,225444,A"));
            Assert.Equal("12311.12", gll.Longitude);
            Assert.Equal(Direction.West, gll.EastWestIndicator);
            Assert.True(gll.IsActive);
        }

        [Fact]
        public void ReadsRangeResidualsOfOneSatellite()
        {
            // "01" is the satellite count, followed by satellite 05 with residual 0.5.
            // RangeResiduals is indexed by satellite id, not by position.
            var rre = Parse<NmeaStringRre>(Sentence("GPRRE,01,05,0.5,1.5,2.8"));
            Assert.Equal(0.5, rre.RangeResiduals[5]);
            Assert.Equal(1.5, rre.HorizontalErrorEstimate);
            Assert.Equal(2.8, rre.VerticalErrorEstimate);
        }

        [Fact]
        public void RejectsBadSentences()
        {
            Assert.False(NmeaString.HasValidChecksum(Gga.Replace("*47", "*48")));
            // A non-hex checksum makes HasValidChecksum throw. TryParseString returns false for
            // the same input on the next line.
            Assert.Throws<ArgumentException>(() => NmeaString.HasValidChecksum(Gga.Replace("*47", "*4Z")));
            Assert.False(NmeaString.TryParseString(Gga.Replace("*47", "*4Z"), out NmeaString _));
            Assert.False(NmeaString.TryParseString("$GP", out NmeaString _));
            Assert.False(NmeaString.TryParseString(null, out NmeaString _));
            Assert.False(NmeaString.IsNmeaString(Gga.Substring(1)));

            // A sentence of another kind than asked for, and data that does not fit its count.
            Assert.False(NmeaString.TryParseString(Gga, out NmeaStringGll gll));
            Assert.Null(gll);
            // A known message parses to its own type, so asking for GenericNmeaString fails.
            Assert.False(NmeaString.TryParseString(Gga, out GenericNmeaString known));
            Assert.Null(known);
            // The count says three satellites but the data holds one, so the sentence is rejected.
            Assert.False(NmeaString.TryParseString(Sentence("GPRRE,03,05,0.5,1.5,2.8"), out NmeaString rre));
            Assert.Null(rre);

            // An unknown message with a matching checksum is accepted as a GenericNmeaString.
            Assert.True(NmeaString.TryParseString("$GPXYZ,1,2*3F", out NmeaString generic));
            Assert.IsType<GenericNmeaString>(generic);
        }
    }
}
