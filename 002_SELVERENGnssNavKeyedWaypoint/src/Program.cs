/*
 * Locates GnssNav.exe under the Geode install folder from the registry, falling back to the mobile
 * Program Files folder. It launches the executable unless the mutex probe reports it is already
 * running, then signals a named auto-reset event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace SELVEREN.GnssNavKeyedWaypoint
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            string installPath = string.Empty;
            // Any failure here, such as a missing key leaving key null, is swallowed, so
            // installPath stays empty and the fallback below applies.
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SytaDor\Geode"))
                {
                    installPath = (string)key.GetValue("InstallPath");
                    installPath = installPath.Trim().Trim('\0');
                }
            }
            catch (Exception) 
            {                
            }

            if (string.IsNullOrEmpty(installPath))
            {
                installPath = Path.Combine(MobileEnvironment.GetSpecialFolderPath(MobileEnvironment.SpecialMobileFolder.ProgramFiles), "Geode");
            }
            // Alter path as required
            installPath = Path.Combine(installPath, "GnssNav.exe");

            bool exist = CheckApplicationRunning();
            if (!exist)
            {
                Process process = Process.Start(installPath, string.Empty);

                if (process != null)
                {
                    // Runs only when a process came back, giving the new instance seven seconds
                    // before the event is signaled.
                    Thread.Sleep(7000);
                }
            }

            NativeWaitHandle waitHandle = new NativeWaitHandle(false, EventResetMode.AutoReset, "GPSNAV_EVENT_APP_WAYPOINT");
            waitHandle.Set();
        }

        private static bool CheckApplicationRunning()
        {
            bool createdNew = false;

            var id = new Guid("036DD438-D968-4454-849C-271C86A3E8B4");
            var mutex = new NamedMutex(true, id.ToString());

            try
            {
                // A zero timeout makes this a non-blocking probe; failing to acquire means another
                // holder owns the mutex, reported as true, so Main skips launching.
                if (!mutex.WaitOne(TimeSpan.Zero, true))
                {
                    createdNew = true;
                }
                else
                {
                    mutex.ReleaseMutex();
                    createdNew = false;
                }
            }
            catch (AbandonedNamedMutexException ex)
            {
                if (ex.Mutex != null)
                {
                    ex.Mutex.ReleaseMutex();
                }

                // createdNew is never set true on this path, so an abandoned mutex always makes
                // Main start the executable.
                if (!mutex.WaitOne(TimeSpan.Zero, true))
                {
                    createdNew = false;
                }
            }

            mutex.Close();

            return createdNew;
        }
    }
}
