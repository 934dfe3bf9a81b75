/*
 * Runs the keyed-waypoint launcher as a child process with MONO_REGISTRY_PATH, and in one case
 * COREDLL_ROOT, pointing into a temporary folder. It then uses GnssNav's output lines and /proc to
 * check whether the launcher started GnssNav or only signalled the copy already running. xUnit
 * builds a new instance for each test, so the constructor and Dispose give every test its own
 * folder and delete it afterwards. Elapsed time tells the two paths apart: starting GnssNav must
 * take at least 7000 ms, and signalling alone less.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SELVEREN.Tests.Launcher
{
    // The keyed-waypoint launcher (002) and GnssNav.exe, each its own process, on the coredll stand-in.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps the folders of tests running in parallel apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));

        public LauncherTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>Mono's registry in the test folder, holding InstallPath when it is given.</summary>
        private string Registry(string installPath)
        {
            var registry = Path.Combine(_root, "registry");
            // One folder per key segment under LocalMachine, with a values.xml in the last folder
            // holding the key's values.
            var key = Path.Combine(registry, "LocalMachine", "software", "sytador", "geode");
            Directory.CreateDirectory(key);
            // With null, the key folder exists but holds no values, so the launcher finds no
            // InstallPath.
            if (installPath != null)
                File.WriteAllText(Path.Combine(key, "values.xml"),
                    "<values><value name=\"InstallPath\" type=\"string\">" + installPath + "</value></values>");
            return registry;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WhenGnssNavIsNotRunningTheLauncherStartsItThenSignalsIt(bool installPathInRegistry)
        {
            string exe;
            if (installPathInRegistry)
            {
                exe = Path.Combine(ProgramRun.Folder, "GnssNav.exe");
            }
            else
            {
                // No InstallPath: the launcher looks in the device's Program Files\Geode.
                var programFiles = Path.Combine(_root, "Program Files");
                Directory.CreateDirectory(programFiles);
                // A symbolic link makes Program Files/Geode under the device root point at the
                // output folder; the single quotes keep the space in Program Files within one
                // argument.
                Process.Start("ln", "-s " + ProgramRun.Folder.TrimEnd('/') + " '" + programFiles + "/Geode'").WaitForExit();
                // The executable is named by its path through the link, which is the path
                // ProcessesOf has to match for the GnssNav the launcher starts.
                exe = Path.Combine(programFiles, "Geode", "GnssNav.exe");
            }
            // No GnssNav may already be running at this path; otherwise the launcher would only
            // signal it.
            Assert.Empty(ProgramRun.ProcessesOf(exe));

            var watch = Stopwatch.StartNew();
            using (var launcher = new ProgramRun("GnssNavKeyedWaypoint.exe",
                "MONO_REGISTRY_PATH", Registry(installPathInRegistry ? ProgramRun.Folder : null), "COREDLL_ROOT", _root))
            {
                try
                {
                    // GnssNav writes to the output it inherited from the launcher.
                    Assert.True(launcher.WaitFor(ProgramRun.Running), "GnssNav did not start");
                    // Exactly one GnssNav must be found running at the expected path.
                    Assert.Single(ProgramRun.ProcessesOf(exe));
                    Assert.True(launcher.WaitFor(ProgramRun.Requested), "GnssNav got no keyed waypoint");
                    Assert.True(launcher.Process.WaitForExit(5000));
                    Assert.Equal(0, launcher.Process.ExitCode);
                    // At least 7000 ms shows the launcher waited after starting GnssNav before it
                    // signalled.
                    Assert.True(watch.ElapsedMilliseconds >= 7000, "the launcher signalled before its wait");
                }
                finally
                {
                    // The GnssNav started by the launcher outlives it, so every copy at that path
                    // is killed, even when an assertion fails.
                    ProgramRun.ProcessesOf(exe).ForEach(ProgramRun.Kill);
                }
            }
        }

        [Fact]
        public void WhenGnssNavIsRunningTheLauncherOnlySignalsIt()
        {
            var exe = Path.Combine(ProgramRun.Folder, "GnssNav.exe");
            using (var gnssNav = new ProgramRun("GnssNav.exe"))
            {
                Assert.True(gnssNav.WaitFor(ProgramRun.Running));
                // A second GnssNav finds the lock taken.
                using (var second = new ProgramRun("GnssNav.exe"))
                {
                    // The second copy must report the taken lock; its disposal kills it if it has
                    // not exited.
                    Assert.True(second.WaitFor("GnssNav is already running."));
                }

                var watch = Stopwatch.StartNew();
                // Only the registry is given here, with InstallPath pointing at the output folder.
                using (var launcher = new ProgramRun("GnssNavKeyedWaypoint.exe", "MONO_REGISTRY_PATH", Registry(ProgramRun.Folder)))
                {
                    Assert.True(launcher.Process.WaitForExit(20000));
                    Assert.Equal(0, launcher.Process.ExitCode);
                }
                // Under 7000 ms shows the launcher took the signal-only path.
                Assert.True(watch.ElapsedMilliseconds < 7000, "the launcher started another GnssNav");
                Assert.True(gnssNav.WaitFor(ProgramRun.Requested));
                // The running GnssNav received the request, and it is still the only copy.
                Assert.Single(ProgramRun.ProcessesOf(exe));
            }
        }
    }
}
