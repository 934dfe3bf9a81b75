/*
 * GnssNav.exe, the main program's start in its first form: it takes the single-instance lock that
 * the keyed-waypoint launcher probes, waits on the launcher's auto-reset event
 * GPSNAV_EVENT_APP_WAYPOINT and reports each keyed-waypoint request. It runs until Ctrl+C
 * (SIGINT), then releases the lock. Storing the waypoint comes once the receiver and track are in.
 */
extern alias lib;
using System;
using System.Threading;
using lib::System.Threading;
using lib::System.Windows.Forms;

namespace SELVEREN.GnssNav
{
    internal static class Program
    {
        private static readonly Guid InstanceId = new Guid("036DD438-D968-4454-849C-271C86A3E8B4");

        private static int Main(string[] args)
        {
            if (!MobileApplication.LockSingleInstance(InstanceId))
            {
                Console.WriteLine("GnssNav is already running.");
                return 1;
            }

            var closing = new NativeWaitHandle(false, EventResetMode.ManualReset);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                closing.Set();
            };

            using (var keyedWaypoint = new NativeWaitHandle(false, EventResetMode.AutoReset, "GPSNAV_EVENT_APP_WAYPOINT"))
            {
                Console.WriteLine("GnssNav is running, waiting for keyed waypoints.");
                while (NativeWaitHandle.WaitAny(new[] { keyedWaypoint, closing }) == 0)
                {
                    Console.WriteLine("Keyed waypoint requested.");
                }
            }

            closing.Close();
            MobileApplication.UnlockSingleInstance(InstanceId);
            Console.WriteLine("GnssNav closed.");
            return 0;
        }
    }
}
