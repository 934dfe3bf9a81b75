/*
 * Checks three small helpers: the internet-connection flag against the Linux kernel routing table,
 * a running aggregator of mean, extremes, variance and standard deviation, and the listing of an
 * enum's values in a fixed order.
 */
extern alias lib;
using System.IO;
using System.Linq;
using lib::SELVEREN.Common;
using lib::SELVEREN.Common.Data.Statistics;
using lib::SELVEREN.Common.IO.Ports;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // Job 11: connection status through the WININET stand-in, running statistics, enum values.
    public class HelperTests
    {
        [Fact]
        public void ConnectionStatusFollowsTheDefaultRoute()
        {
            // The header line is skipped. A default route has destination 00000000, and bit 1 of
            // its hex flags column marks the route as up.
            bool hasDefaultRoute = File.ReadLines("/proc/net/route").Skip(1)
                .Select(l => l.Split('\t')).Any(f => f[1] == "00000000" && (int.Parse(f[3], System.Globalization.NumberStyles.HexNumber) & 1) == 1);

            Assert.Equal(hasDefaultRoute, ConnectionStatus.InternetConnectionActive);
        }

        [Fact]
        public void AggregatesRunningStatistics()
        {
            var aggregator = new VarianceAggregator();
            aggregator.AddDataPoint(2);
            aggregator.AddDataPoint(4);
            // Two points still give no variance.
            Assert.Null(aggregator.Variance);
            aggregator.AddDataPoint(9);

            // For 2, 4 and 9 the mean is 5, and the squared deviations 9, 1 and 16 sum to 26.
            // Dividing by n-1 = 2 gives a variance of 13 and a standard deviation of √13.
            Assert.Equal(5d, aggregator.Mean);
            Assert.Equal(2d, aggregator.Min);
            Assert.Equal(9d, aggregator.Max);
            Assert.Equal(13d, aggregator.Variance.Value, 9);
            Assert.Equal(System.Math.Sqrt(13), aggregator.StandardDeviation.Value, 9);
            // Reset clears the point count back to zero.
            aggregator.Reset();
            Assert.Equal(0, aggregator.DataPointCount);
        }

        [Fact]
        public void ListsEnumValues()
        {
            // The exact order is asserted, so reordering the enum changes the result.
            Assert.Equal(new[] { SerialError.ReadFail, SerialError.RXOver, SerialError.Overrun, SerialError.RXParity, SerialError.Frame, SerialError.TXFull },
                lib::System.EnumExtensions.GetValues<SerialError>().ToArray());
        }
    }
}
