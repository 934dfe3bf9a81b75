/*
 * Tests Sensor polling. A subclass counts SendCurrentData calls, which must keep arriving until
 * Dispose and stop afterwards. Update intervals under 100 ms are refused.
 */
extern alias lib;
using System.Threading;
using lib::SELVEREN.Sensors;
using Xunit;

namespace SELVEREN.Tests.Part007
{
    [Collection("Part007")]
    public class SensorTests
    {
        private class CountingSensor : Sensor
        {
            public int Reads;

            public CountingSensor(int interval) : base(interval) { }

            protected override void SendCurrentData()
            {
                // Interlocked, because the base class may raise the count off the test thread
                // while the test reads it.
                Interlocked.Increment(ref Reads);
            }
        }

        [Fact]
        public void SensorIsPolledUntilDisposed()
        {
            var sensor = new CountingSensor(100);
            // Waits at most 40 × 50 ms = 2 s for three reads at a 100 ms interval.
            for (var i = 0; i < 40 && sensor.Reads < 3; i++) Thread.Sleep(50);
            Assert.True(sensor.Reads >= 3);

            sensor.Dispose();
            // The 150 ms pause lets a poll already under way finish before the count is taken.
            Thread.Sleep(150);
            var reads = sensor.Reads;
            Thread.Sleep(300);
            Assert.Equal(reads, sensor.Reads);
            // A second Dispose must not throw.
            sensor.Dispose();
        }

        [Fact]
        public void UpdateIntervalBelow100msIsRefused()
        {
            Assert.Throws<SensorException>(() => new CountingSensor(99));
            using (var sensor = new CountingSensor(100))
            {
                Assert.Throws<SensorException>(() => sensor.UpdateInterval = 50);
                Assert.Equal(100, sensor.UpdateInterval);
                sensor.UpdateInterval = 250;
                Assert.Equal(250, sensor.UpdateInterval);
            }
        }
    }
}
