/*
 * Tests GnssPosition: building it from NMEA fields, the order in which accuracy sources override
 * each other, equality by place, averaging, and formatting and parsing coordinates with rounding
 * carried into the next unit. Sentences are built and parsed with the Nmea006 helpers.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using lib::SELVEREN.GIS.Nmea;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GIS.Units;
using Xunit;
using static SELVEREN.Tests.Part006.Nmea006;

namespace SELVEREN.Tests.Part006
{
    public class Position006
    {
        /// <summary>
        /// A shared GSA with HDOP 1.3 and VDOP 2.1, reused by several tests.
        /// </summary>
        static readonly NmeaStringGsa Gsa = Parse<NmeaStringGsa>(Sentence("GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1"));

        static GnssPosition At(double lat, double lon) => new GnssPosition(lat, lon, 0);

        [Fact]
        public void BuildsAPositionWithAccuracyAndSatellitesFromSentences()
        {
            var gga = Parse<NmeaStringGga>(Gga);
            // 4807.038 N is 48 + 7.038 / 60 = 48.1173. 01131.000 E is 11 + 31 / 60 = 11.516666667.
            var position = new GnssPosition(gga.UtcTime.Value, gga.Latitude, gga.Longitude, gga.NorthSouthIndicator, gga.EastWestIndicator, gga.MslAltitude);
            Assert.Equal(48.1173, position.Latitude, 9);
            Assert.Equal(11.516666667, position.Longitude, 9);
            Assert.Equal(545.4, position.SeaLevelAltitude);

            position.Accuracy.UpdateFromGsa(Gsa);
            // Ionospheric 3 and tropospheric 4 combine as the root of the sum of squares, √(9 +
            // 16) = 5. Sigma 2 then scales it, as do HDOP 1.3 here and VDOP 2.1 for the vertical
            // error (5 × 2 × 2.1 = 21).
            position.Accuracy.CalculateEstimatedErrors(new GnssErrorSourceSettings { IonosphericEffect = 3, TroposphericEffects = 4 }, 2);
            Assert.Equal(13.0, position.Accuracy.EstimatedHorizontalError.Value, 9); // UERE 5 x sigma 2 x HDOP 1.3
            Assert.Equal(21.0, position.Accuracy.EstimatedVerticalError.Value, 9);

            // The satellite list merges GSV and GSA; the device code calls this constructor.
            var gsv = Parse<NmeaStringGsv>("$GPGSV,2,1,08,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75");
            // The constructor is not public, so it is reached through reflection with one GSA and
            // one GSV sequence.
            var info = (GnssSatelliteInfo)typeof(GnssSatelliteInfo)
                .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IEnumerable<NmeaStringGsa>), typeof(IEnumerable<NmeaStringGsv>) }, null)
                .Invoke(new object[] { new[] { Gsa }, new[] { gsv } });
            Assert.Equal(8, info.NumberOfSatellitesInView);
            // 12 is the only satellite listed in both sentences, and it comes ahead of the
            // GSA-only satellites 4, 5, 9 and 24.
            Assert.Equal(new[] { 12, 4, 5, 9, 24 }, info.SatellitesInFix.Select(s => s.Id));
            // Satellite 4 appears only in GSA, so it has no signal-to-noise value and reports -1.
            Assert.Equal(-1, info.Satellites.Single(s => s.Id == 4).SignalToNoiseRatio);
            // Satellite 1 appears only in GSV, so it is not marked as used in the fix.
            Assert.False(info.Satellites.Single(s => s.Id == 1).UsedInFix);
        }

        [Fact]
        public void EstimatedErrorPrefersRreThenGbsThenTheErrorModel()
        {
            var accuracy = At(0, 0).Accuracy;
            accuracy.UpdateFromGsa(Gsa);
            // Receiver noise 10 × sigma 1 × HDOP 1.3 = 13.
            accuracy.CalculateEstimatedErrors(new GnssErrorSourceSettings { ReceiverNoise = 10 }, 1);
            Assert.Equal(13.0, accuracy.EstimatedHorizontalError.Value, 9);
            // A latitude error of 3 and a longitude error of 4 give √(9 + 16) = 5, which replaces
            // the model value.
            accuracy.UpdateFromGbs(Parse<NmeaStringGbs>(Sentence("GPGBS,015509.00,3.0,4.0,0.2,,,,")));
            Assert.Equal(5.0, accuracy.EstimatedHorizontalError.Value, 9);
            // RRE replaces GBS, and its 1.5 and 2.8 are used as they are.
            accuracy.UpdateFromRre(Parse<NmeaStringRre>(Sentence("GPRRE,01,05,0.5,1.5,2.8")));
            Assert.Equal(1.5, accuracy.EstimatedHorizontalError);
            Assert.Equal(2.8, accuracy.EstimatedVerticalError);
        }

        [Fact]
        public void PositionsAtOnePlaceAndTimeAreOneKey()
        {
            var other = At(48.1, 11.5);
            other.SatellitesInFix = 7;
            other.FixQuality = FixQuality.RTK;
            // Satellite count and fix quality differ, yet the positions compare equal and hash
            // alike, so the set keeps only one.
            Assert.Equal(At(48.1, 11.5), other);
            Assert.Single(new HashSet<GnssPosition> { At(48.1, 11.5), other });
        }

        [Fact]
        public void AveragesPositions()
        {
            // SatellitesInFix takes the latitude, so the three fixes have 10, 11 and 12.
            GnssPosition Fix(double lat, FixQuality quality, double heading) => new GnssPosition(lat, 20, 100)
            {
                FixQuality = quality, GeoidalAltitude = -21.3, TrueHeading = heading, Speed = new Speed(2),
                SatellitesInFix = (int)lat,
            };
            var average = GnssPosition.Average(new[] { Fix(10, FixQuality.GPS, 350), Fix(11, FixQuality.RTK, 10), Fix(12, FixQuality.RTK, 0) });

            // (10 + 11 + 12) / 3 = 11.
            Assert.Equal(11, average.Latitude, 9);
            Assert.Equal(-21.3, average.GeoidalAltitude.Value, 9);
            // Two of the three fixes are RTK.
            Assert.Equal(FixQuality.RTK, average.FixQuality);
            // Headings 350, 10 and 0 average as angles to 0, not arithmetically to 120.
            Assert.Equal(0, average.TrueHeading.Value, 6);
            Assert.Equal(2, average.Speed.Value.MetersPerSecond, 9);
            // This is the largest of 10, 11 and 12, not their mean.
            Assert.Equal(12, average.SatellitesInFix);
            Assert.Null(GnssPosition.Average(new List<GnssPosition>()));
        }

        [Fact]
        public void FormatsAndParsesCoordinates()
        {
            var c = CultureInfo.InvariantCulture;
            // 0.1173° × 60 = 7.038'. 0.5166667° × 60 = 31.000002', which shows as 31.0000'.
            Assert.Equal("48° 7.0380' N, 11° 31.0000' E", At(48.1173, 11.5166667).ToString("DD MM.MMMM I", c));
            // The 0.038' left over is 2.28".
            Assert.Equal("48° 7' 2.28\" N", At(48.1173, 0).ToStringLatitude("DD MM SS.SS I", c));
            // Negative values get S and W and are formatted by magnitude: 0.8688 × 60 = 52.128'
            // and 0.2093 × 60 = 12.558'.
            Assert.Equal("33° 52.128' S, 151° 12.558' W", At(-33.8688, -151.2093).ToString("DD MM.MMM I", c));

            Assert.True(GnssPosition.TryParse("33 52.128 S", "DD MM.MMM I", out double lat, c));
            Assert.Equal(-33.8688, lat, 9);
            // 48 + 7 / 60 + 2.3 / 3600 = 48.1173056.
            Assert.True(GnssPosition.TryParse("48°07'02.3\"N", "DD MM SS.S I", out lat, c));
            Assert.Equal(48.1173056, lat, 6);
        }

        [Fact]
        public void CarriesAShownFractionThatRoundsUpToAWholeUnit()
        {
            var c = CultureInfo.InvariantCulture;
            // Six decimals round 10.9999999 up to 11.000000.
            Assert.Equal("11.000000°", GnssPosition.ToString(10.9999999, "DD.DDDDDD", c, false));
            // 0.9999999999° × 60 = 59.99999999', which rounds to 60 minutes and carries into 13°.
            Assert.Equal("13° 0.00000'", GnssPosition.ToString(12.9999999999, "DD MM.MMMMM", c, false));
            // The seconds round up to 60 and carry into minutes, which then reach 60 and carry
            // into 60°.
            Assert.Equal("60° 0' 0.000\"", GnssPosition.ToString(59.9999999, "DD MM SS.SSS", c, false));
        }

        [Fact]
        public void RejectsBadFormatsAndText()
        {
            var c = CultureInfo.InvariantCulture;
            // These formats throw: one without degrees, one with the indicator twice on the next
            // line, and one with seconds but no minutes after that.
            Assert.Throws<ArgumentException>(() => At(1, 1).ToString("MM.MM", c));
            Assert.Throws<ArgumentException>(() => At(1, 1).ToString("DD I I", c));
            Assert.Throws<ArgumentException>(() => At(1, 1).ToString("DD SS", c));
            Assert.False(GnssPosition.TryParse("48 07 N", "DD.DD", out double value, c));
            // A failed parse leaves NaN in the out value.
            Assert.True(double.IsNaN(value));
            Assert.False(GnssPosition.TryParse("N", "DD MM I", out value, c));
        }
    }
}
