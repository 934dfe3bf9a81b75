/*
 * Runs each receiver feature end to end. A ReceiverRig starts a device process that replays
 * track.nmea on one pty end, and a host from rig.Host() detects a HemisphereReceiver on the other
 * end through rig.Hemisphere. The tests listen to the receiver's events, send commands, read and
 * change configurations, change the baud rate, reset, and drive a Navigator toward points on the
 * track. Lists are locked where the test reads them while events may still be adding to them, and
 * they are polled with ReceiverRig.WaitFor. Expected positions come from the constants below.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using lib::SELVEREN.Gis.Positioning;
using lib::SELVEREN.GIS.Devices;
using lib::SELVEREN.GIS.Devices.Hemisphere;
using lib::SELVEREN.GIS.Geometry;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GIS.Units;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using SELVEREN.GnssNav;
using Xunit;
using JshowType = lib::SELVEREN.GIS.Devices.Hemisphere.JshowCommand.JshowType;

namespace SELVEREN.Tests.Receivers
{
    /// <summary>
    /// The receiver jobs, each on the receiver stand-in streaming track.nmea (a fix every 5 m due
    /// east from 48.1173 N 11.516667 E at 18 km/h) over a pty pair.
    /// </summary>
    public class ReceiverJobs
    {
        /// <summary>
        /// LonPerMetre is used as degrees of longitude per metre east. StartLon + 30 * LonPerMetre
        /// is the point 30 m along the track, and (lon − StartLon) / LonPerMetre turns a longitude
        /// back into metres from the start.
        /// </summary>
        const double StartLat = 48.1173, StartLon = 11.516666666666667, LonPerMetre = 1.34533e-5;

        [Fact]
        public void DetectsTheReceiverOnThePortAndMakesItCurrent()
        {
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var changed = 0;
                host.CurrentGnssDeviceChanged += (s, e) => changed++;

                // rig.Hemisphere asserts detection and returns the current receiver. The change
                // event must have fired exactly once for it.
                var receiver = rig.Hemisphere(host);

                Assert.Equal("Geode", receiver.ReceiverName);
                Assert.True(receiver.DetectionSuccessful && receiver.IsEnabled);
                Assert.Equal(1, changed);
                Assert.True(receiver.HasConfiguration(HemisphereConfigurations.Mask));
            }

            // A receiver that answers no commands is the generic NMEA one.
            using (var rig = new ReceiverRig().WithDevice(options: "--nmea-only"))
            using (var host = rig.Host())
            {
                Assert.True(host.DetectReceiverType());
                Assert.IsType<NmeaGnssReceiver>(host.Current);
            }
        }

        [Fact]
        public void StreamsPositionsSatellitesAndNmea()
        {
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var receiver = rig.Hemisphere(host);
                var positions = new List<GnssPosition>();
                var satellites = new List<GnssSatelliteInfo>();
                var nmea = new List<string>();
                // positions and nmea are locked because the test reads them while events keep
                // arriving.
                receiver.GnssPositionReceived += (s, e) => { lock (positions) positions.Add(e.Position); };
                receiver.GnssSatelliteInfoReceived += (s, e) => satellites.Add(e.SatelliteInfo);
                receiver.NmeaReceived += (s, e) => { lock (nmea) nmea.Add(e.Message); };

                Assert.True(ReceiverRig.WaitFor(() => positions.Count >= 3));
                var position = positions[1];
                Assert.Equal(StartLat, position.Latitude, 6);
                // The device streams before the handler is attached, so the second fix may lie
                // anywhere from 0 to 80 m east of the start.
                Assert.InRange((position.Longitude - StartLon) / LonPerMetre, 0, 80);
                Assert.Equal(FixQuality.GPS, position.FixQuality);
                Assert.Equal(FixType.ThreeDimensional, position.FixType);
                // 18 km/h is 18000 / 3600 = 5 m/s.
                Assert.Equal(5, position.Speed.Value.MetersPerSecond, 6);
                // Heading due east is 90 degrees.
                Assert.Equal(90, position.TrueHeading);
                Assert.Equal(1.5, position.Accuracy.VerticalDilution);
                Assert.Equal(1.0, position.Accuracy.EstimatedHorizontalError.Value, 6);
                Assert.Equal(7, satellites[0].Satellites.Count);
                Assert.Equal(6, satellites[0].SatellitesInFix.Count);
                Assert.Equal(GnssPositionStatus.Ready, receiver.Status);
                Assert.Equal(ReceiverUpdateRates.One, receiver.EstimatedUpdateRate);
                // GSV fields 2,2,07 mean message 2 of 2 with seven satellites in view, matching
                // the seven counted above.
                Assert.Contains(nmea.ToArray(), m => m.StartsWith("$GPGSV,2,2,07"));

                // Binary Bin1 output, switched on through the binary messages configuration.
                var binary = (BinaryMessagesConfiguration)receiver.GetConfiguration(HemisphereConfigurations.BinaryMessages);
                // Ticks only the Bin1 entry among the binary message parameters. Save then sends
                // that configuration to the receiver.
                binary.Parameters.OfType<HemisphereBinaryMessageParameter>().Single(p => p.Value == HemisphereBinaryMessages.Bin1).IsChecked = true;
                binary.Save(receiver);

                // Bin1 output is expected in the NmeaReceived stream as text beginning with BIN1
                // and the start coordinates.
                Assert.True(ReceiverRig.WaitFor(() => { lock (nmea) return nmea.Any(m => m.StartsWith("BIN1-48.1173000, 11.51")); }));
            }
        }

        [Fact]
        public void SendsACommandAndMatchesItsReplyAmongTheNmea()
        {
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var receiver = rig.Hemisphere(host);
                var positions = 0;
                receiver.GnssPositionReceived += (s, e) => positions++;
                var command = HemisphereCommands.JtCommand;

                // The JT reply must be picked out of the streaming sentences and parsed into
                // GpsEngine and GpsMode.
                var result = receiver.SendCommand(command, true);

                Assert.True(result.CompletedSuccessfully);
                Assert.Equal("DF4r", command.GpsEngine);
                Assert.Equal("GPS/GLONASS", command.GpsMode);
                // Positions keep arriving after the command, so matching the reply did not stop
                // the sentence stream.
                Assert.True(ReceiverRig.WaitFor(() => positions > 1));
            }
        }

        [Fact]
        public void QueriesTheReceiverState()
        {
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var receiver = rig.Hemisphere(host);

                // InvalidateConfiguration queries the receiver again and returns the result, which
                // also becomes ActiveConfiguration.
                var jshow = receiver.InvalidateConfiguration();

                Assert.Same(jshow, receiver.ActiveConfiguration);
                Assert.Equal("PORTA", jshow.GetThisPortName());
                Assert.Equal(5, jshow.Response.GetMask());
                Assert.Equal(new[] { JMode.SureTrack }, jshow.Response.GetEnabledModes());
                // There are two Baud entries: one for this port, and one tagged PORTB. Their Data
                // fields are joined with commas for comparison.
                Assert.Equal(new[] { "19200", "19200,PORTB" }, jshow.Response[JshowType.Baud].Select(b => string.Join(",", b.Data)));
                Assert.Contains(jshow.Response[JshowType.Asc], a => a.Data[0] == "GPGGA" && a.GetDouble(1) == 1);
                // ActiveSubscription is filled later than the query returns, so it is polled.
                Assert.True(ReceiverRig.WaitFor(() => receiver.ActiveSubscription != null));
                Assert.Equal("12/31/2030", receiver.ActiveSubscription.DateCode);
                Assert.Equal(SBAS.Auto, receiver.SbasCorrectionMode);

                var info = HemisphereCommands.ReceiverInfo;
                Assert.True(receiver.SendCommand(info, true).CompletedSuccessfully);
                Assert.Equal("810133", info.SerialNumber);
                // The production date is compared as a UTC date, so the local time zone cannot
                // shift the day.
                Assert.Equal(new DateTime(2020, 2, 26), info.ProductionDateCode.ToUniversalTime().Date);
                Assert.Equal("1.2", info.DspVersion);
            }
        }

        [Fact]
        public void ChangesAndSavesTheConfiguration()
        {
            var saves = new MemoryAppender();
            var log = (Logger)log4net.LogManager.GetLogger("Receivers").Logger;
            log.AddAppender(saves);
            // log4net treats an unconfigured repository as disabled and drops events. Setting
            // Configured lets the MemoryAppender on the Receivers logger, which ReceiverRig.Logger
            // uses, capture the save message.
            log.Repository.Configured = true;
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var receiver = rig.Hemisphere(host);
                var mask = (MaskAngleConfiguration)receiver.GetConfiguration(HemisphereConfigurations.Mask);
                var precision = (NmeaPrecisionConfiguration)receiver.GetConfiguration(HemisphereConfigurations.NmeaPrecision);
                // Refresh reads the current values from the receiver; both start at 5.
                mask.Refresh(receiver);
                precision.Refresh(receiver);
                Assert.Equal(5, mask.MaskAngleParameter.Value);
                Assert.Equal(5, precision.PrecisionParameter.Value);

                // A full save runs in this order: OnPreviewSave, then each configuration's Save,
                // then receiver.Save with a setting store, which logs the completion line checked
                // below.
                receiver.OnPreviewSave();
                mask.MaskAngleParameter.Value = 15;
                mask.Save(receiver);
                precision.PrecisionParameter.Value = 7;
                precision.Save(receiver);
                receiver.SbasCorrectionMode = SBAS.WAAS;
                receiver.Save(new MemorySettingStore());

                Assert.Contains(saves.GetEvents(), e => e.RenderedMessage == "Saved complete on Hemisphere Receiver with result:True");
                // Refreshing reads back from the receiver, so 15 and 7 show that the device kept
                // the changes.
                mask.Refresh(receiver);
                precision.Refresh(receiver);
                Assert.Equal(15, mask.MaskAngleParameter.Value);
                Assert.Equal(7, precision.PrecisionParameter.Value);
                Assert.Equal(SBAS.WAAS, receiver.SbasCorrectionMode);
            }
            log.RemoveAppender(saves);
        }

        [Fact]
        public void ChangesTheBaudRateAndResetsToFactory()
        {
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var receiver = rig.Hemisphere(host);
                var newRate = 0;
                receiver.BaudRateChanged += (s, e) => newRate = e.BaudRate;

                // After the rate change the receiver is disabled, because its provider still runs
                // at 19200. The host gets a provider at 38400 and detection is repeated.
                receiver.UpdateBaudRate(BaudRate.B38400);

                Assert.Equal(38400, newRate);
                Assert.False(receiver.IsEnabled);
                host.UpdateDataProvider(rig.Provider(newRate));
                receiver = rig.Hemisphere(host);
                Assert.Equal("38400", receiver.InvalidateConfiguration().Response[JshowType.Baud][0].Data[0]);

                var reset = (ResetReceiverConfiguration)receiver.GetConfiguration(HemisphereConfigurations.ResetReceiver);
                // After the soft reset the receiver is back at 19200, with mask 10 and a set of
                // modes and outputs that differ from the starting state.
                reset.PerformSoftReset(receiver);

                var jshow = receiver.InvalidateConfiguration();
                Assert.Equal("19200", jshow.Response[JshowType.Baud][0].Data[0]);
                Assert.Equal(10, jshow.Response.GetMask());
                // The modes are sorted before comparing, so their order in the reply does not
                // matter.
                Assert.Equal(new[] { JMode.GloFix, JMode.Mixed, JMode.NullNmea, JMode.SureTrack }, jshow.Response.GetEnabledModes().OrderBy(m => m).ToArray());
                Assert.Contains(jshow.Response[JshowType.Asc], a => a.Data[0] == "GPRMC" && a.Data.Last() == "PORTB");
            }
        }

        [Fact]
        public void NavigatesToWaypointsFedByTheReceiver()
        {
            using (var rig = new ReceiverRig().WithDevice())
            using (var host = rig.Host())
            {
                var receiver = rig.Hemisphere(host);
                // The target lies 30 m east on the track's own latitude.
                var target = new Point3D(StartLon + 30 * LonPerMetre, StartLat, 0);
                var arrivals = new List<Point3D>();
                var infos = new List<NavigationInfo>();
                // GeoDistance(2) sets how close a fix must come to the target for an arrival to be
                // raised.
                using (var navigator = new Navigator(receiver, null, new SingleWaypointNavigationProvider(target)) { WaypointDistanceThreshold = new GeoDistance(2) })
                {
                    navigator.NavigationInfoChanged += (s, e) => { lock (infos) infos.Add(e.NavigationInfo); };
                    navigator.WaypointArrival += (s, e) => arrivals.Add(e.WayPoint);

                    // Allows 8 s here instead of WaitFor's default of five.
                    Assert.True(ReceiverRig.WaitFor(() => navigator.NavigationComplete, 8000));
                    Assert.Same(target, arrivals.Single());
                    NavigationInfo before;
                    lock (infos)
                        before = infos.Last(i => i.LastKnownDistanceToWaypoint?.Meters > 10 && i.CurrentPosition.Longitude < target.X);
                    Assert.Equal(90, before.LastCalculatedBearingToWaypoint.Value, 1);
                }

                var first = new Point3D(StartLon + 15 * LonPerMetre, StartLat, 0);
                var second = new Point3D(StartLon + 40 * LonPerMetre, StartLat, 0);
                arrivals.Clear();
                using (var navigator = new Navigator(receiver, null, new MultiWaypointNavigationProvider(first, second)) { WaypointDistanceThreshold = new GeoDistance(2) })
                {
                    navigator.WaypointArrival += (s, e) => arrivals.Add(e.WayPoint);
                    Assert.True(ReceiverRig.WaitFor(() => navigator.NavigationComplete, 8000));
                    // Points 15 m and 40 m east must each be reached once, in list order.
                    Assert.Equal(new[] { first, second }, arrivals);
                }
            }
        }
    }
}
