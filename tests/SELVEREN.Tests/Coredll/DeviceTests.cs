/*
 * Exercises the aliased library's device calls against the real process environment: special
 * folders, power states, registry watching, the soft input panel, system metrics, bitmap blending
 * and the message loop. Several tests steer the library through environment variables
 * (COREDLL_ROOT, COREDLL_IDLE_TIMEOUT, MONO_REGISTRY_PATH). These are set before the library call
 * and cleared in finally, so they are process-wide state the tests share. Events raised on other
 * threads reach the test thread through a BlockingCollection read with a 5000 ms TryTake, so a
 * missing event fails an assertion instead of hanging the run. Child processes are started through
 * ProgramRun.
 */
extern alias lib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SELVEREN.Tests.Launcher;
using Xunit;
using BitmapExtensions = lib::System.Drawing.BitmapExtensions;
using IMessageFilter = lib::SELVEREN.CFX.System.Windows.Forms.IMessageFilter;
using MobileApplication = lib::System.Windows.Forms.MobileApplication;
using MobileEnvironment = lib::System.MobileEnvironment;
using NativeWaitHandle = lib::System.Threading.NativeWaitHandle;
using PowerManagement = lib::System.Power.PowerManagement;
using PowerNotifier = lib::System.Power.PowerNotifier;
using PowerState = lib::System.Power.PowerState;
using RegistryChangedEventArgs = lib::Microsoft.Win32.RegistryChangedEventArgs;
using RegistryChangeType = lib::Microsoft.Win32.RegistryChangeType;
using RegistryRoot = lib::Microsoft.Win32.RegistryRoot;
using RegistryWatcher = lib::Microsoft.Win32.RegistryWatcher;
using SoftInputPanel = lib::System.Windows.Input.SoftInputPanel;
using SystemMetrics = lib::System.SystemMetrics;

namespace SELVEREN.Tests.Coredll
{
    // Jobs 1, 4, 5, 6, 8 and 12 through the coredll stand-in.
    public class DeviceTests
    {
        [Fact]
        public void SpecialFoldersLieUnderTheDevicesRootAndAreCreated()
        {
            // A GUID-named folder under the temp path keeps each run apart, and the recursive
            // delete in finally also removes whatever the library created inside it.
            var root = Path.Combine(Path.GetTempPath(), "coredll-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("COREDLL_ROOT", root);
            try
            {
                var personal = MobileEnvironment.GetSpecialFolderPath(MobileEnvironment.SpecialMobileFolder.Personal);
                // The folder must be root joined with "My Documents", e.g. /tmp/coredll-abc gives
                // /tmp/coredll-abc/My Documents, and the next check proves the call also created
                // it.
                Assert.Equal(Path.Combine(root, "My Documents"), personal);
                Assert.True(Directory.Exists(personal));
            }
            finally
            {
                // The variable is cleared before the folder is deleted, so nothing later resolves
                // paths under a folder that no longer exists.
                Environment.SetEnvironmentVariable("COREDLL_ROOT", null);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ThePowerStateFollowsTheIdleTimerAndTheNotifierReportsEachChange()
        {
            // The handler is attached before anything is enabled, so states receives every
            // reported change in the order it was raised.
            var notifier = new PowerNotifier();
            var states = new BlockingCollection<PowerState>();
            notifier.PowerStateChanged += (s, e) => states.Add(e.PowerState);
            // The test relies on the idle change arriving within the 5000 ms TryTake calls below.
            Environment.SetEnvironmentVariable("COREDLL_IDLE_TIMEOUT", "0.5");
            try
            {
                // Disabling first, then resetting the timer and turning the backlight on, puts the
                // state at On before notifications start, so no leftover state is reported.
                notifier.Disable();
                PowerManagement.ResetIdleTimer();
                PowerManagement.SetBacklightOn();
                Assert.Equal(PowerState.On, PowerManagement.GetCurrentPowerState());
                notifier.Enable();
                // Enable must not queue the current state as a change: the first item taken has to
                // be Idle, not On.
                Assert.Equal(PowerState.On, notifier.CurrentPowerState);

                PowerState state;
                Assert.True(states.TryTake(out state, 5000));
                Assert.Equal(PowerState.Idle, state);
                Assert.Equal(PowerState.Idle, PowerManagement.GetCurrentPowerState());
                // Resetting the idle timer must bring the state back to On and report that as a
                // second change.
                PowerManagement.ResetIdleTimer();
                Assert.True(states.TryTake(out state, 5000));
                Assert.Equal(PowerState.On, state);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COREDLL_IDLE_TIMEOUT", null);
                // Disposing in finally stops the notifier even when an assertion above has failed.
                notifier.Dispose();
            }
        }

        [Fact]
        public void AProcessThatEnabledAndDisabledPowerNotificationsExitsWithoutACrash()
        {
            // Each Set wakes every wait in the stand-in, a power monitor left in the exiting child's library too.
            var running = true;
            // Per the comment above, each Set wakes every wait, so this loop keeps waking the
            // child's power monitor while that process exits.
            using (var wake = new NativeWaitHandle(false, EventResetMode.AutoReset))
            {
                // Thread.Sleep(0) gives up the rest of the time slice between sets.
                var waker = new Thread(() => { while (running) { wake.Set(); Thread.Sleep(0); } });
                waker.Start();
                try
                {
                    // Three runs, each creating, enabling and disabling a notifier; a non-zero
                    // exit, or null from Script when the child is still running after 20 s, fails
                    // the equality.
                    for (var i = 0; i < 3; i++)
                        Assert.Equal(0, ProgramRun.Script("var n = new System.Power.PowerNotifier(); n.Enable(); n.Disable();"));
                }
                finally
                {
                    // The loop is stopped and joined before the using block disposes the handle,
                    // so Set is never called on a disposed handle.
                    running = false;
                    waker.Join();
                }
            }
        }

        [Fact]
        public void TheRegistryWatcherReportsKeysAddedAndValuesWritten()
        {
            // A unique key under CurrentUser, holding a Start value, exists before the watcher is
            // created.
            var path = @"Software\SELVERENTests\W" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(path))
                key.SetValue("Start", 1);
            var changes = new BlockingCollection<RegistryChangedEventArgs>();
            try
            {
                using (var watcher = new RegistryWatcher(RegistryRoot.CurrentUser, path, true))
                {
                    watcher.RegistryChanged += (s, e) => changes.Add(e);
                    using (var key = Registry.CurrentUser.OpenSubKey(path, true))
                    {
                        // Creating the Child subkey and writing Name should produce one Added and
                        // one Modified change.
                        key.CreateSubKey("Child").Close();
                        key.SetValue("Name", "value");
                    }

                    var seen = new List<RegistryChangedEventArgs>();
                    RegistryChangedEventArgs change;
                    // Changes are taken until both an Added change named child (compared without
                    // case) and a Modified change have been seen, or until one take waits 5000 ms
                    // with nothing. Extra changes, in any order, are simply collected.
                    while (!(seen.Any(c => c.RegistryChangeType == RegistryChangeType.Added && c.Name.Equals("child", StringComparison.OrdinalIgnoreCase))
                             && seen.Any(c => c.RegistryChangeType == RegistryChangeType.Modified))
                           && changes.TryTake(out change, 5000))
                        seen.Add(change);
                    // Asserting after the loop turns a timeout into a failure that shows the
                    // changes that did arrive.
                    Assert.Contains(seen, c => c.RegistryChangeType == RegistryChangeType.Added && c.Name.Equals("child", StringComparison.OrdinalIgnoreCase));
                    Assert.Contains(seen, c => c.RegistryChangeType == RegistryChangeType.Modified);
                }
            }
            finally
            {
                // DeleteSubKeyTree removes the key and Child even when an assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(path);
            }
        }

        [Fact]
        public void ACurrentUserKeyIsWatchedInMonosOwnStoreWhateverMonoRegistryPathSays()
        {
            var path = @"Software\SELVERENTests\P" + Guid.NewGuid().ToString("N");
            Registry.CurrentUser.CreateSubKey(path).Close();
            var changes = new BlockingCollection<RegistryChangedEventArgs>();
            // Only the other roots move there: Mono keeps CurrentUser in ~/.mono/registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "coredll-" + Guid.NewGuid().ToString("N")));
            try
            {
                using (var watcher = new RegistryWatcher(RegistryRoot.CurrentUser, path, false))
                {
                    watcher.RegistryChanged += (s, e) => changes.Add(e);
                    // The child key is created through the Registry API, and the watcher must
                    // report it as Added within 5000 ms despite the redirected path.
                    Registry.CurrentUser.CreateSubKey(path + @"\Child").Close();
                    RegistryChangedEventArgs change;
                    Assert.True(changes.TryTake(out change, 5000));
                    Assert.Equal(RegistryChangeType.Added, change.RegistryChangeType);
                }
            }
            finally
            {
                // The variable is cleared before the delete, so the delete uses the same store the
                // key was created in.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
                Registry.CurrentUser.DeleteSubKeyTree(path);
            }
        }

        [Fact]
        public void TheSoftInputPanelShowsHidesAndNamesItsInputMethod()
        {
            // Default is a shared instance, also used by the message-loop test, so Hide gives a
            // known starting state.
            var sip = SoftInputPanel.Default;
            sip.Hide();
            // While the panel is hidden, VisibleWindow is the full area that the later checks
            // compare against.
            var desktop = sip.VisibleWindow;
            Assert.NotEmpty(SoftInputPanel.AvailableInputMethods);
            // Same compares references: the current input method is the very object at index 0 of
            // the list.
            Assert.Same(SoftInputPanel.AvailableInputMethods[0], sip.CurrentInputMethod);

            sip.ForceHideSipButton = true;
            sip.Show();
            Assert.True(sip.IsVisible);
            Assert.False(sip.Bounds.IsEmpty);
            // Showing the panel shrinks the visible area by exactly the panel's height, e.g. a
            // desktop 320 high with an 80-high panel leaves 240.
            Assert.Equal(desktop.Height - sip.Bounds.Height, sip.VisibleWindow.Height);
            sip.Hide();
            Assert.False(sip.IsVisible);
            // Hiding the panel must restore the value read before it was shown.
            Assert.Equal(desktop, sip.VisibleWindow);
        }

        [Fact]
        public void TheMenuHeightIsTheDevicesOwn()
        {
            Assert.Equal(26, SystemMetrics.MenuHeight);
        }

        [Fact]
        public void BlendingPutsTheOverlayOverACopyOfTheBitmap()
        {
            // A 4x4 bitmap is filled with red before the overlay is applied.
            using (var red = new Bitmap(4, 4))
            {
                using (var graphics = Graphics.FromImage(red))
                    graphics.Clear(Color.Red);
                using (var blended = BitmapExtensions.Blend(red, Color.Blue, 25f))
                {
                    var pixel = blended.GetPixel(2, 2);
                    // The ranges put blue near 190 and red near 65 out of 255 at the centre pixel,
                    // with room for rounding.
                    Assert.InRange(pixel.B, 185, 195);
                    Assert.InRange(pixel.R, 60, 70);
                    // The source pixel must still be pure red, so Blend returns a new bitmap and
                    // leaves its argument unchanged.
                    Assert.Equal(Color.Red.ToArgb(), red.GetPixel(2, 2).ToArgb());
                }
            }
        }

        /// <summary>Sees each message; the first soft input panel change ends the application.</summary>
        private sealed class ExitingFilter : IMessageFilter
        {
            /// <summary>
            /// Holds every message number in arrival order; the test reads it after the loop thread
            /// has ended.
            /// </summary>
            public readonly List<int> Messages = new List<int>();

            public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
            {
                Messages.Add(m.Msg);
                // Exit is triggered only when 0x001A is the very first message; any later message
                // is recorded but does nothing, and if a different message comes first the loop is
                // not ended here.
                if (m.Msg == 0x001A && Messages.Count == 1)
                {
                    MobileApplication.Exit();
                    // Mono's own loop carries the forms' messages, the closing included.
                    Application.DoEvents();
                }
                // Returning false lets each message go on to its normal handling.
                return false;
            }
        }

        [Fact]
        public void TheMessageLoopFeedsItsFiltersAndEndsWithTheExitEvents()
        {
            // The filter and both exit handlers are registered on the static MobileApplication
            // before the loop starts, and they are removed in finally so they do not reach other
            // tests.
            var filter = new ExitingFilter();
            var events = new List<string>();
            EventHandler threadExit = (s, e) => events.Add("thread");
            EventHandler applicationExit = (s, e) => events.Add("application");
            // An exception on the loop thread would not fail the test by itself, so it is captured
            // here and asserted null afterwards.
            Exception failure = null;
            var sip = SoftInputPanel.Default;
            // The panel is hidden first so that Show in Load is a real change that produces a
            // message.
            sip.Hide();
            MobileApplication.AddMessageFilter(filter);
            MobileApplication.ThreadExit += threadExit;
            MobileApplication.ApplicationExit += applicationExit;
            try
            {
                // Load shows the panel; its message is expected to reach the filter first, Exit
                // ends Run, and the form is disposed. The thread is a background thread, so a loop
                // that never ends cannot keep the test process alive.
                var thread = new Thread(() =>
                {
                    try
                    {
                        using (var form = new Form())
                        {
                            form.Load += (s, e) => sip.Show();
                            MobileApplication.Run(form);
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                }) { IsBackground = true };
                // Windows Forms needs a single-threaded apartment on the thread that runs the
                // message loop.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // A 20 s bound turns a loop that never ends into a failed assertion.
                Assert.True(thread.Join(20000), "the message loop did not end");
            }
            finally
            {
                MobileApplication.RemoveMessageFilter(filter);
                MobileApplication.ThreadExit -= threadExit;
                MobileApplication.ApplicationExit -= applicationExit;
            }

            Assert.Null(failure);
            Assert.Equal(0x001A, filter.Messages.First());
            // ThreadExit has to be raised before ApplicationExit, each exactly once.
            Assert.Equal(new[] { "thread", "application" }, events);
            // The panel shown during Load is expected to be hidden once the application has
            // exited.
            Assert.False(sip.IsVisible);
        }
    }
}
