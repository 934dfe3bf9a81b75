/*
 * Runs GnssNav end to end under Mono, against NMEA data streamed through a linked pty pair, with
 * its home, config and registry folders redirected into a fresh temp folder. The constructor
 * creates that folder, and Dispose kills any process launched through Start that is still running
 * and then deletes the folder. The test times its checks against a stopwatch that starts when the
 * receiver first writes output. It reads the two KML waypoints the launcher runs produce, then
 * opens the recorded track to check which positions were kept.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using lib::SELVEREN.GnssNav.Core;
using lib::SELVEREN.GnssNav.Core.Data;
using SELVEREN.Tests.Launcher;
using Xunit;

namespace SELVEREN.Tests.Start
{
    // The whole program as processes: the receiver stand-in streams keyed.nmea on a socat pty, the
    // launcher starts GnssNav.exe and signals it, and is run again while GnssNav runs.
    public class StartTests : IDisposable
    {
        // keyed.nmea, two epochs a second: 30 at A, 8 steps east of 0.0050' (the 3rd has PDOP 6, the
        // 5th comes 0.5 s after the 4th), then 40 at B.
        private const double Lat = 52.5, LonA = 13.4, Step = 0.005 / 60;
        /// <summary>
        /// Indexes epochs from 0: indices 0–29 are at A, the 8 steps are 30–37, so step 8 (at B) is
        /// AtB = 37, and the 40 B epochs end at End = 77. Multiplying an index by Interval gives
        /// its time in milliseconds.
        /// </summary>
        private const int Interval = 500, AtB = 37, End = 77;
        /// <summary>
        /// Each test instance gets its own root under the temp path, so runs never share waypoints,
        /// settings or the track database.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds socat and the receiver so Dispose can kill them, even when an assert fails.
        /// </summary>
        private readonly List<Process> _started = new List<Process>();

        public StartTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            foreach (var process in _started)
                if (!process.HasExited) ProgramRun.Kill(process.Id);
            Directory.Delete(_root, true);
        }

        private Process Start(string file, string arguments)
        {
            // Standard output is redirected so the receiver's first line can be awaited.
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            _started.Add(process);
            return process;
        }

        /// <summary>
        /// The caller's source path is filled in at build time, so data files resolve next to this
        /// test file, whatever the working directory.
        /// </summary>
        private static string Data(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), name);

        [Fact]
        public void KeyedWaypointsAreSavedAtTheStreamedPositionsWhileTheTrackRecords()
        {
            var product = Path.Combine(_root, "product");
            var device = Path.Combine(_root, "device");
            Start("socat", $"pty,raw,echo=0,link={product} pty,raw,echo=0,link={device}");
            // socat creates the link files only once both ptys exist, so waiting for them (up to 5
            // s) ensures both ends can be opened.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(product) && File.Exists(device), 5000));

            var settings = Path.Combine(_root, ".config", "SytaDor", "Geode");
            Directory.CreateDirectory(settings);
            // With prefix Keyed, current value 5 and step 2, the first two waypoints are named
            // Keyed 5 and Keyed 7. The port is the socat end that the receiver does not write to.
            File.WriteAllText(Path.Combine(settings, "settings.json"),
                "{\"Version\":\"1.1\",\"WaypointSettings\":{\"Prefix\":\"Keyed\",\"IncrementStepSize\":2,\"IncrementCurrentValue\":5}," +
                "\"GnssSettings\":{\"NumberOfPointsToAverage\":3}," +
                "\"ConfiguredDeviceSettings\":{\"DeviceType\":1,\"PortName\":\"" + product + "\",\"BaudRate\":19200}}");
            var registry = Path.Combine(_root, "registry");
            var key = Path.Combine(registry, "LocalMachine", "software", "sytador", "geode");
            Directory.CreateDirectory(key);
            // MONO_REGISTRY_PATH makes Mono's registry read this folder, so InstallPath resolves
            // to ProgramRun.Folder.
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"InstallPath\" type=\"string\">" + ProgramRun.Folder + "</value></values>");
            var environment = new[] { "HOME", _root, "XDG_CONFIG_HOME", Path.Combine(_root, ".config"), "MONO_REGISTRY_PATH", registry, "COREDLL_ROOT", _root };

            var receiver = Start("mono", $"\"{Path.Combine(ProgramRun.Folder, "GnssReceiver.exe")}\" \"{device}\" \"{Data("keyed.nmea")}\" --interval {Interval}");
            // Fails if the receiver writes no line within 10 s. The stopwatch started next
            // measures all later timing from that line.
            Assert.True(receiver.StandardOutput.ReadLineAsync().Wait(10000));
            var stream = Stopwatch.StartNew();

            var exe = Path.Combine(ProgramRun.Folder, "GnssNav.exe");
            using (var launcher = new ProgramRun("GnssNavKeyedWaypoint.exe", environment))
            {
                try
                {
                    Assert.True(launcher.WaitFor(ProgramRun.Running), "GnssNav did not start");
                    var first = Path.Combine(_root, "Waypoints", "Keyed 5.kml");
                    Assert.True(launcher.WaitFor("Waypoint saved: " + first), "no first waypoint");
                    // (37 − 9) × 500 = 14000 ms, about epoch 28, so the first waypoint was saved
                    // while the stream was still at A.
                    Assert.True(stream.ElapsedMilliseconds < (AtB - 9) * Interval, "the first waypoint came after A");

                    // Again while GnssNav runs, once the stream stands at B.
                    Thread.Sleep(Math.Max(0, (AtB + 5) * Interval - (int)stream.ElapsedMilliseconds));
                    // The wait above reaches (37 + 5) × 500 = 21000 ms, five epochs into B, so
                    // three averaged points can only be B positions. The second launch must exit
                    // within 20 s.
                    using (var again = new ProgramRun("GnssNavKeyedWaypoint.exe", environment))
                        Assert.True(again.Process.WaitForExit(20000));
                    var second = Path.Combine(_root, "Waypoints", "Keyed 7.kml");
                    Assert.True(launcher.WaitFor("Waypoint saved: " + second), "no second waypoint");

                    // (77 − 2) × 500 = 37500 ms: the second waypoint came before the stream neared
                    // its last epoch.
                    Assert.True(stream.ElapsedMilliseconds < (End - 2) * Interval, "the stream went past B");

                    AssertAt(first, LonA);
                    AssertAt(second, LonA + 8 * Step);
                    Assert.Equal(2, Directory.GetFiles(Path.Combine(_root, "Waypoints")).Length);
                }
                finally
                {
                    // Runs even when an assert fails, so no GnssNav stays running.
                    ProgramRun.ProcessesOf(exe).ForEach(ProgramRun.Kill);
                }
            }

            // Kept: A once, then each step but the 3rd (PDOP over 5) and the 5th (under 1 s), B once.
            if (App.Logger == null) App.Logger = log4net.LogManager.GetLogger("Start");
            IPositionStream track;
            // The track is read from the scratchTrack.sqlite file GnssNav left in the redirected
            // settings folder.
            new PositionStreamProvider().CreateStream(Path.Combine(settings, "scratchTrack.sqlite"), out track);
            using (track)
            {
                var steps = new[] { 0, 1, 2, 4, 6, 7, 8 };
                Assert.Equal(steps.Length, track.Count);
                foreach (var pair in steps.Zip(track, (step, position) => new { step, position }))
                {
                    Assert.Equal(Lat, pair.position.Latitude, 6);
                    // Six decimal places resolve one step of 0.005/60 ≈ 0.0000833°, so each kept
                    // step must match its own longitude.
                    Assert.Equal(LonA + pair.step * Step, pair.position.Longitude, 6);
                }
            }
        }

        private static void AssertAt(string waypointFile, double longitude)
        {
            // Single fails unless the KML holds exactly one coordinates element. Its text is split
            // on commas, longitude first, then latitude.
            var coordinates = XDocument.Load(waypointFile).Descendants().Single(e => e.Name.LocalName == "coordinates").Value
                .Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(longitude, coordinates[0], 6);
            Assert.Equal(Lat, coordinates[1], 6);
        }
    }
}
