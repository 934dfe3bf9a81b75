extern alias lib;
using System;
using System.Collections.Generic;
using lib::SELVEREN.Gis.Positioning;
using lib::SELVEREN.GIS.Devices;
using lib::SELVEREN.GIS.Geometry;
using lib::SELVEREN.GIS.Nmea;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GIS.Units;
using Xunit;
using LibTask = lib::System.Threading.Tasks.Task;

namespace SELVEREN.Tests.Part006
{
    public class Navigator006
    {
        /// <summary>A device that raises the positions a test pushes.</summary>
        sealed class PushedDevice : IGnssDevice
        {
            public event EventHandler<GnssDeviceErrorEventArgs> Error;
            public event EventHandler<GnssFixQualityChangedEventArgs> GnssFixQualityChanged;
            public event EventHandler<GnssPositionReceivedEventArgs> GnssPositionReceived;
            public event EventHandler<GnssPositionStatusChangedEventArgs> GnssPositionStatusChanged;
            public event EventHandler<GnssSatelliteInfoReceivedEventArgs> GnssSatelliteInfoReceived;
            /// <summary>
            /// Derived from the last pushed position. Before any push it is Invalid, and FixType on
            /// the next line is Unknown.
            /// </summary>
            public FixQuality FixQuality => Position?.FixQuality ?? FixQuality.Invalid;
            public FixType FixType => Position?.FixType ?? FixType.Unknown;
            public GnssPosition Position { get; private set; }
            public GnssPositionStatus Status => GnssPositionStatus.Ready;
            public GnssSatelliteInfo SatelliteInfo => null;
            public bool IsEnabled => true;
            public void Disable() { }
            public LibTask DisableAsync() => null;
            public void Enable() { }
            public LibTask EnableAsync() => null;

            public void Push(GnssPosition position)
            {
                // The position is stored before the event is raised, so a handler that reads
                // Position sees the new fix.
                Position = position;
                GnssPositionReceived?.Invoke(this, new GnssPositionReceivedEventArgs(position));
            }
        }

        /// <summary>
        /// Latitude 0 and the given longitude, with a GPS 3D fix moving at speed 5.
        /// </summary>
        static GnssPosition Fix(double longitude) => new GnssPosition(0, longitude, 0)
        {
            FixQuality = FixQuality.GPS, FixType = FixType.ThreeDimensional, Speed = new Speed(5),
        };

        static Navigator Start(PushedDevice device, List<string> log, params Point3D[] waypoints)
        {
            // The arrival threshold is 3 m.
            var navigator = new Navigator(device, null, new MultiWaypointNavigationProvider(waypoints)) { WaypointDistanceThreshold = new GeoDistance(3) };
            // Log entries have the form "reached X>next X nextNumber/total".
            navigator.WaypointArrival += (s, e) => log.Add($"{e.WayPoint.X}>{e.NextWayPoint.X} {e.NextWaypointNumber}/{e.TotalWaypoints}");
            return navigator;
        }

        [Fact]
        public void NavigatesAlongWaypointsWithArrivals()
        {
            var device = new PushedDevice();
            var log = new List<string>();
            var navigator = Start(device, log, new Point3D(0.001, 0, 0), new Point3D(0.002, 0, 0));
            var infos = new List<NavigationInfo>();
            navigator.NavigationInfoChanged += (s, e) => infos.Add(e.NavigationInfo);

            // 0.00018° is about 20.04 m, so the twelve fixes run from longitude 0 to 0.00198.
            for (var k = 0; k < 12; k++)
                device.Push(Fix(k * 0.00018)); // about 20 m east each time

            // The first fix at 0 is 0.001° × 111319.49 m, or 111.32 m, from the first waypoint.
            Assert.Equal(111.32, infos[0].LastKnownDistanceToWaypoint.Value.Meters, 2);
            Assert.Null(infos[2].LastKnownCourse);
            // Moving only east along the equator gives a course of exactly 90°.
            Assert.Equal(90, infos[3].LastKnownCourse.Value, 6);
            // No fix comes within 3 m of 0.001: the closest are 11.1 m at k=5 and 8.9 m at k=6.
            // That arrival is still logged. After the last waypoint, the next waypoint repeats it
            // and both counts are 0.
            Assert.Equal(new[] { "0.001>0.002 2/2", "0.002>0.002 0/0" }, log);
            Assert.True(navigator.NavigationComplete);
            // The last fix at 0.00198 is 0.00002°, about 2.2 m, from 0.002, which is inside the 3
            // m threshold.
            Assert.True(navigator.NavigationInfo.InWaypointThreshold);
        }

        [Fact]
        public void KeepsToTheRulesOfDistanceAndArrival()
        {
            var device = new PushedDevice();
            var log = new List<string>();
            var navigator = Start(device, log, new Point3D(0.0001, 0, 0));

            // The estimated horizontal error (meters) comes off the distance.
            var fix = Fix(0.001);
            // The RRE sentence reports 0 satellites, a horizontal error of 10.0 m and a vertical
            // error of 5.0 m.
            fix.Accuracy.UpdateFromRre(Parse(Nmea006.Sentence("GPRRE,00,10.0,5.0")));
            device.Push(fix);
            // 0.001 - 0.0001 = 0.0009°, which is 100.19 m. Subtracting the 10 m horizontal error
            // gives 90.19 m.
            Assert.Equal(100.19 - 10, navigator.NavigationInfo.LastKnownDistanceToWaypoint.Value.Meters, 2);

            // Moving straight away past the waypoint's distance is no arrival.
            device = new PushedDevice();
            // This navigator listens to the new device and writes to the same log, which is still
            // empty.
            Start(device, log, new Point3D(0.0001, 0, 0));
            device.Push(Fix(0));
            // The waypoint is 11.1 m from the first fix. The second fix is 0.00022° west of it,
            // about 24.5 m away.
            device.Push(Fix(-0.00012));
            Assert.Empty(log);

            // A position made without accuracy, as the binary receiver makes them, is navigated.
            device.Push(new GnssPosition { Latitude = 0, Longitude = 0.0001, FixQuality = FixQuality.GPS });
            Assert.Equal(new[] { "0.0001>0.0001 0/0" }, log);
        }

        static NmeaStringRre Parse(string sentence) => Nmea006.Parse<NmeaStringRre>(sentence);
    }
}
