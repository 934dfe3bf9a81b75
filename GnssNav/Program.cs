/*
 * GnssNav.exe, the main program's start (no screens): it configures log4net from GnssNav.exe.config,
 * binds the real classes in a Ninject kernel, takes the single-instance lock that the keyed-waypoint
 * launcher probes, loads the settings, opens the configured serial GNSS receiver and records its
 * positions into the scratch track. On each GPSNAV_EVENT_APP_WAYPOINT signal from the launcher it
 * saves a waypoint at the current position, averaged over the configured number of points, named
 * as an unnamed waypoint is named. It runs until Ctrl+C (SIGINT), then stops recording, closes the
 * track and releases the lock.
 */
extern alias lib;
using System;
using System.Collections.Generic;
using System.Threading;
using lib::SELVEREN.Common.Core;
using lib::SELVEREN.Common.IO.Ports;
using lib::SELVEREN.Common.Logging;
using lib::SELVEREN.GIS.Devices;
using lib::SELVEREN.GIS.Devices.Hemisphere;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GnssNav.Core;
using lib::SELVEREN.GnssNav.Core.Data;
using lib::SELVEREN.GnssNav.Core.Settings;
using lib::System.Threading;
using lib::System.Windows.Forms;
using log4net;
using log4net.Config;
using Ninject;

namespace SELVEREN.GnssNav
{
    internal static class Program
    {
        /// <summary>
        /// This must match the identity that the launcher probes; a different value would let a
        /// second copy start.
        /// </summary>
        private static readonly Guid InstanceId = new Guid("036DD438-D968-4454-849C-271C86A3E8B4");

        private static int Main(string[] args)
        {
            // Set before Configure so that the log4net configuration can use this property as the
            // error log path when it builds its appenders.
            GlobalContext.Properties["ErrorLog"] = Locations.ErrorLog;
            XmlConfigurator.Configure();
            App.Logger = LogManager.GetLogger("GnssNav");

            var kernel = new StandardKernel();
            kernel.Bind<ILogger>().ToConstant(new Log4NetLogger(App.Logger));
            kernel.Bind<IAppServiceProvider>().ToConstant(new KernelServiceProvider(kernel));
            // Singleton scope makes every Get return the same host, and that host is the one
            // disposed at exit; the Hemisphere receiver type is registered when the host is first
            // created.
            kernel.Bind<IGnssReceiverHost>().To<GnssReceiverHost>().InSingletonScope()
                .OnActivation(host => host.RegisterReceiver<HemisphereReceiver>());
            kernel.Bind<IPositionStreamProvider>().To<PositionStreamProvider>();
            App.Kernel = kernel;

            // The lock is taken before the port is opened, so a second copy exits with code 1 and
            // never touches the receiver.
            if (!MobileApplication.LockSingleInstance(InstanceId))
            {
                Console.WriteLine("GnssNav is already running.");
                return 1;
            }

            var settings = AppSettings.Default;
            // Holds the most recent positions; the event handler fills it and the waypoint loop
            // copies it, both while locking the queue itself.
            var latest = new Queue<GnssPosition>();
            GnssPositionTracker tracker = null;
            var receivers = kernel.Get<IGnssReceiverHost>();
            var receiver = OpenReceiver(receivers, settings.ConfiguredDeviceSettings);
            if (receiver != null)
            {
                receiver.GnssPositionReceived += (sender, e) =>
                {
                    lock (latest)
                    {
                        // The limit is read again for each position, so with a setting of 5 the
                        // sixth position pushes out the first.
                        latest.Enqueue(e.Position);
                        while (latest.Count > settings.GnssSettings.NumberOfPointsToAverage) latest.Dequeue();
                    }
                };

                // The static provider is set before CreateStream is called on it, and the track
                // then writes to the scratch track file.
                Track.PositionStreamProvider = kernel.Get<IPositionStreamProvider>();
                IPositionStream stream;
                Track.PositionStreamProvider.CreateStream(Locations.ScratchTrack, out stream);
                tracker = new GnssPositionTracker(receiver, new Track(stream));
                settings.TrackSettings.ConfigureTracker(tracker);
                settings.GnssSettings.ConfigureTracker(tracker);
                tracker.Start();
            }

            // Manual reset: once Ctrl+C sets it, it stays signalled and the loop ends.
            var closing = new NativeWaitHandle(false, EventResetMode.ManualReset);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling keeps the process alive so that the cleanup after the loop runs.
                e.Cancel = true;
                closing.Set();
            };

            // Named auto-reset event shared with the launcher; each signal wakes one wait and then
            // resets itself, so one request saves one waypoint.
            using (var keyedWaypoint = new NativeWaitHandle(false, EventResetMode.AutoReset, "GPSNAV_EVENT_APP_WAYPOINT"))
            {
                Console.WriteLine("GnssNav is running, waiting for keyed waypoints.");
                // An index of 0 means a waypoint request; 1 means closing, which ends the loop.
                while (NativeWaitHandle.WaitAny(new[] { keyedWaypoint, closing }) == 0)
                {
                    Console.WriteLine("Keyed waypoint requested.");
                    GnssPosition[] positions;
                    // The queue is copied under the lock so that averaging does not hold up
                    // incoming positions.
                    lock (latest) positions = latest.ToArray();
                    if (positions.Length == 0)
                    {
                        App.Logger.Warn("No position for the keyed waypoint");
                        continue;
                    }
                    // Averages however many positions are held; shortly after start this can be
                    // fewer than the setting.
                    var path = new Waypoint(GnssPosition.Average(positions)).Save();
                    App.Logger.InfoFormat("Keyed waypoint saved to {0}", path);
                    Console.WriteLine("Waypoint saved: " + path);
                }
            }

            if (tracker != null)
            {
                // Stopping first unsubscribes the tracker, so it adds nothing to the track once
                // the track is closed.
                tracker.Stop();
                tracker.Track.Close();
            }
            // Disposed even when no receiver opened, because the host was created either way.
            receivers.Dispose();
            closing.Close();
            MobileApplication.UnlockSingleInstance(InstanceId);
            Console.WriteLine("GnssNav closed.");
            return 0;
        }

        /// <summary>The configured serial receiver, detected and enabled; null when none answers.</summary>
        private static IGnssReceiver OpenReceiver(IGnssReceiverHost receivers, ConfiguredDeviceSettings device)
        {
            try
            {
                // The port name and baud rate go both to the port provider and to the data
                // provider, which sets them on the port again in Enable.
                receivers.UpdateDataProvider(new SerialPortGnssDataProvider(
                    new SystemSerialPortProvider(device.PortName, device.BaudRate).GetPort(), device.PortName, device.BaudRate));
                // Only a detected receiver is enabled. If detection fails or a call throws, the
                // error is logged, null is returned and the program runs without recording.
                if (receivers.DetectReceiverType())
                {
                    receivers.Current.Enable();
                    return receivers.Current;
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
            }
            App.Logger.ErrorFormat("No GNSS receiver on {0}", device.PortName);
            Console.WriteLine("No GNSS receiver on " + device.PortName + ".");
            return null;
        }
    }
}
