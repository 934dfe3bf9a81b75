/*
 * Starts one of the programs in the test output folder with redirected standard output and
 * optional extra environment variables. Each output line goes into a list that its own monitor
 * guards. WaitFor blocks on that monitor until enough matching lines have arrived or the time runs
 * out. Static helpers run csharp scripts against SELVEREN.dll, find processes by their /proc
 * command line, and kill by id. Dispose kills the process if it is still running and waits up to 5
 * s for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace SELVEREN.Tests.Launcher
{
    /// <summary>One of the product's programs run as its own process, its output gathered by line.</summary>
    internal sealed class ProgramRun : IDisposable
    {
        /// <summary>
        /// Whole lines GnssNav prints; WaitFor compares them for exact equality.
        /// </summary>
        internal const string Running = "GnssNav is running, waiting for keyed waypoints.";
        internal const string Requested = "Keyed waypoint requested.";
        private readonly List<string> _lines = new List<string>();

        /// <summary>
        /// environment holds name and value pairs, e.g. ("A", "1", "B", "2"), so its length must be
        /// even.
        /// </summary>
        public ProgramRun(string exe, params string[] environment)
        {
            // UseShellExecute must be false for output to be redirected and for
            // EnvironmentVariables to apply.
            var info = new ProcessStartInfo(Path.Combine(Folder, exe)) { UseShellExecute = false, RedirectStandardOutput = true };
            for (int i = 0; i < environment.Length; i += 2)
                info.EnvironmentVariables[environment[i]] = environment[i + 1];
            Process = Process.Start(info);
            // Reading starts only with BeginOutputReadLine, so attaching the handler here loses no
            // line.
            Process.OutputDataReceived += (s, e) =>
            {
                // Null Data marks the end of the stream and is not stored.
                if (e.Data == null) return;
                lock (_lines)
                {
                    _lines.Add(e.Data);
                    // PulseAll wakes every WaitFor blocked on the list, so each one can recount.
                    Monitor.PulseAll(_lines);
                }
            };
            Process.BeginOutputReadLine();
        }

        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Runs C# statements against the library with Mono's csharp; the exit code, or null if still running after <paramref name="milliseconds"/>.</summary>
        public static int? Script(string statements, int milliseconds = 20000)
        {
            // The statements sit inside double quotes without escaping, so they must not contain
            // double quotes themselves.
            var info = new ProcessStartInfo("csharp", $"-r:\"{Path.Combine(Folder, "SELVEREN.dll")}\" -e \"{statements}\"") { UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // If the process is still running at the timeout, it is killed and null is
                // returned, which fails an Assert.Equal against 0.
                if (process.WaitForExit(milliseconds)) return process.ExitCode;
                process.Kill();
                return null;
            }
        }

        public Process Process { get; }

        /// <summary>Waits until <paramref name="count"/> lines read <paramref name="line"/>.</summary>
        public bool WaitFor(string line, int count = 1, int milliseconds = 20000)
        {
            // The deadline is fixed once, so wake-ups for lines that do not match do not extend
            // the total wait.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (_lines)
            {
                // Every matching line since start counts, including lines that arrived before
                // WaitFor was called.
                while (_lines.Count(l => l == line) < count)
                {
                    var left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0) return false;
                    // Monitor.Wait releases the lock while waiting, so the output handler can add
                    // lines, and takes it back before the count is checked again.
                    Monitor.Wait(_lines, left);
                }
                return true;
            }
        }

        public int Count(string line)
        {
            // The count is taken under the same lock the output handler uses.
            lock (_lines) return _lines.Count(l => l == line);
        }

        /// <summary>The GnssNav processes whose command line names <paramref name="exe"/> (the launcher's children).</summary>
        public static List<int> ProcessesOf(string exe)
        {
            var ids = new List<int>();
            // Numeric folders under Linux's /proc are processes, and each one's cmdline holds its
            // arguments separated by NUL. Only an argument exactly equal to exe matches, so the
            // same program reached through a different path is not counted.
            foreach (var folder in Directory.GetDirectories("/proc"))
            {
                int id;
                if (!int.TryParse(Path.GetFileName(folder), out id)) continue;
                try
                {
                    if (File.ReadAllText(Path.Combine(folder, "cmdline")).Split('\0').Contains(exe)) ids.Add(id);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return ids;
        }

        public static void Kill(int id)
        {
            try
            {
                using (var process = Process.GetProcessById(id))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (ArgumentException) { }
        }

        public void Dispose()
        {
            // WaitForExit follows whether the process was killed or had already exited, so it has
            // ended before Dispose returns.
            if (!Process.HasExited) Kill(Process.Id);
            Process.WaitForExit(5000);
            Process.Dispose();
        }
    }
}
