/*
 * Tests GnssPositionTracker, which passes positions from an IGnssDevice into a Track unless the
 * limits on time, distance or precision reject them. Device raises GnssPositionReceived on demand,
 * placing each report at a chosen second and distance. The last test instead feeds a generated
 * NMEA file through a receiver rig and host, so the same filters act on a live receiver.
 */
extern alias lib;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using lib::SELVEREN.Common.Logging;
using lib::SELVEREN.GIS.Devices;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GnssNav.Core.Data;
using lib::SELVEREN.GnssNav.Core.Settings;
using Ninject;
using SELVEREN.GnssNav;
using SELVEREN.Tests.Receivers;
using Xunit;
using LibTask = lib::System.Threading.Tasks.Task;

namespace SELVEREN.Tests.Part007
{
    [Collection("Part007")]
    public class TrackerTests
    {
        private readonly string _dir = Core007.NewDir();

        /// <summary>A device that reports the positions a test hands it.</summary>
        private class Device : IGnssDevice
        {
            /// <summary>
            /// Only GnssPositionReceived is ever raised; the other members return fixed values.
            /// </summary>
            public event EventHandler<GnssDeviceErrorEventArgs> Error;
            public event EventHandler<GnssFixQualityChangedEventArgs> GnssFixQualityChanged;
            public event EventHandler<GnssPositionReceivedEventArgs> GnssPositionReceived;
            public event EventHandler<GnssPositionStatusChangedEventArgs> GnssPositionStatusChanged;
            public event EventHandler<GnssSatelliteInfoReceivedEventArgs> GnssSatelliteInfoReceived;
            public FixQuality FixQuality { get { return FixQuality.GPS; } }
            public FixType FixType { get { return default(FixType); } }
            public GnssPosition Position { get; private set; }
            public GnssPositionStatus Status { get { return default(GnssPositionStatus); } }
            public GnssSatelliteInfo SatelliteInfo { get { return null; } }
            public bool IsEnabled { get { return true; } }
            public void Disable() { }
            public LibTask DisableAsync() { return null; }
            public void Enable() { }
            public LibTask EnableAsync() { return null; }

            /// <summary>
            /// Places the fix north metres north of 48.1° at the given second, using 111195 m per
            /// degree of latitude. For example, 50 gives 48.1 + 50 / 111195 ≈ 48.10045. The third
            /// accuracy value is the PDOP.
            /// </summary>
            public void Report(int second, double north, double pdop)
            {
                Position = new GnssPosition(new DateTime(2020, 5, 1, 10, 0, second, DateTimeKind.Utc), 48.1 + north / 111195.0, 11.5, 500)
                {
                    Accuracy = new GnssPositionAccuracy(1, 1, pdop)
                };
                // Invoke is synchronous, so handlers have run by the time Report returns.
                GnssPositionReceived?.Invoke(this, new GnssPositionReceivedEventArgs(Position));
            }
        }

        [Fact]
        public void TrackerDropsPositionsTooSoonTooNearOrTooImprecise()
        {
            IPositionStream stream;
            Track.PositionStreamProvider.CreateStream(Path.Combine(_dir, "live.sqlite"), out stream);
            var track = new Track(stream);
            var device = new Device();
            var tracker = new GnssPositionTracker(device, track);
            var settings = new AppSettings(Path.Combine(_dir, "s.json"));
            // Track settings and GNSS settings each configure the tracker. The next test applies
            // only track settings and keeps a PDOP of 20.
            settings.TrackSettings.ConfigureTracker(tracker);
            settings.GnssSettings.ConfigureTracker(tracker);
            Assert.Equal(TimeSpan.FromSeconds(1), tracker.MinimumTime);
            Assert.True(tracker.PreventDeviceSuspend);

            tracker.Start();
            device.Report(0, 0, 2);       // kept: the first one
            device.Report(0, 50, 2);      // too soon
            device.Report(2, 0.5, 2);     // too near
            device.Report(3, 50, 9);      // PDOP over 5
            device.Report(4, 50, 2);      // kept
            tracker.Stop();
            device.Report(9, 500, 2);     // not running

            Assert.Equal(2, track.Count);
            // The two kept fixes are 50 m apart, so the track distance rounds to 50.
            Assert.Equal(50, track.Distance.Meters, 0);
            track.Close();
        }

        [Fact]
        public void LimitsThatAreOffLetEveryPositionIn()
        {
            IPositionStream stream;
            Track.PositionStreamProvider.CreateStream(Path.Combine(_dir, "all.sqlite"), out stream);
            var track = new Track(stream);
            var device = new Device();
            // With both limits off, MinimumTime and MinimumDistance are null, so two identical
            // fixes at the same second are both kept. No GnssSettings are applied, so PDOP 20
            // passes as well.
            var settings = new TrackSettings { TimeLimited = false, DistanceLimited = false };
            var tracker = new GnssPositionTracker(device, track);
            settings.ConfigureTracker(tracker);

            tracker.Start();
            device.Report(0, 0, 20);
            device.Report(0, 0, 20);
            tracker.Dispose();

            Assert.Null(tracker.MinimumTime);
            Assert.Null(tracker.MinimumDistance);
            Assert.Equal(2, track.Count);
            track.Close();
        }

        private static string Nmea(string body)
        {
            // NMEA checksum: the XOR of every character between $ and *, written as two uppercase
            // hex digits.
            var sum = body.Aggregate(0, (x, c) => x ^ c);
            return "$" + body + "*" + sum.ToString("X2") + "\r\n";
        }

        [Fact]
        public void TrackIsRecordedFromALiveReceiver()
        {
            // Epoch 2 stands where epoch 1 stood and epoch 4 has a PDOP of 9; the file loops.
            var north = new[] { 0, 1, 1, 2, 3, 4 };
            var nmea = new StringBuilder();
            for (var i = 0; i < north.Length; i++)
            {
                // Each epoch is one second later (hhmmss 12000i). Its latitude is 48°07.0380' plus
                // 0.0060' per north step, which is 0.0001° or about 11 m.
                nmea.Append(Nmea(string.Format("GPGGA,12000{0}.00,4807.{1:0000},N,01131.0000,E,1,06,1.0,545.4,M,46.9,M,,", i, 380 + 60 * north[i])));
                // PDOP is the first of the three DOP fields at the end of GSA; only epoch 4
                // carries 9.0.
                nmea.Append(Nmea("GPGSA,A,3,04,05,09,12,24,25,,,,,,," + (i == 4 ? "9.0" : "1.8") + ",1.0,1.5"));
            }
            var nmeaFile = Core007.Write(_dir, "walk.nmea", nmea.ToString());

            using (var rig = new ReceiverRig().WithDevice(nmeaFile, "--nmea-only"))
            {
                // The host resolves its services through a Ninject kernel in which the rig's
                // logger is bound.
                var kernel = new StandardKernel();
                kernel.Bind<ILogger>().ToConstant(ReceiverRig.Logger);
                var host = new GnssReceiverHost(new KernelServiceProvider(kernel), ReceiverRig.Logger);
                host.UpdateDataProvider(rig.Provider(4800));
                // Detection has to succeed here; host.Current is then handed to the tracker.
                Assert.True(host.DetectReceiverType());

                IPositionStream stream;
                Track.PositionStreamProvider.CreateStream(Path.Combine(_dir, "live.sqlite"), out stream);
                var track = new Track(stream);
                var tracker = new GnssPositionTracker(host.Current, track);
                var settings = new AppSettings(Path.Combine(_dir, "s.json"));
                // The looping file repeats the same timestamps, so a minimum time would reject the
                // repeats.
                settings.TrackSettings.TimeLimited = false;
                settings.TrackSettings.ConfigureTracker(tracker);
                settings.GnssSettings.ConfigureTracker(tracker);
                tracker.Start();
                // At most four of the six epochs per pass can be kept, since 2 and 4 are dropped.
                // Six points therefore need the file to loop at least once, within the 8 s cap.
                Assert.True(ReceiverRig.WaitFor(() => track.Count >= 6, 8000));
                tracker.Stop();
                host.Current.Disable();

                var kept = track.ToList();
                Assert.All(kept, p => Assert.Equal(1.8, p.Accuracy.PositionalDilution));
                // No two consecutive kept points share a latitude, including across the wrap from
                // epoch 5 back to 0. This shows the repeat at epoch 2 was dropped.
                Assert.All(kept.Skip(1).Zip(kept, (p, before) => p.Latitude - before.Latitude), step => Assert.NotEqual(0, step, 6));
                track.Close();
            }
        }
    }
}
