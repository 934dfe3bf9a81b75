/*
 * Checks named mutexes and native events shared between this test process and GnssNav.exe, which
 * ProgramRun starts, along with wait timing and process exit. Each cross-process test first waits
 * for GnssNav's Running line, so the named objects it creates exist before they are opened here.
 * Stopwatch ranges confirm that timed waits really waited, with an upper bound of 5000 ms to allow
 * for slow machines.
 */
extern alias lib;
using System;
using System.Diagnostics;
using System.Threading;
using SELVEREN.Tests.Launcher;
using Xunit;
using AbandonedNamedMutexException = lib::System.Threading.AbandonedNamedMutexException;
using NamedMutex = lib::System.Threading.NamedMutex;
using NativeWaitHandle = lib::System.Threading.NativeWaitHandle;

namespace SELVEREN.Tests.Coredll
{
    // Job 7: named and native synchronisation objects, between GnssNav.exe and this process.
    public class SyncTests
    {
        /// <summary>
        /// The value WaitAny returns when no handle is signalled before the timeout; it is cast to
        /// int for the comparisons.
        /// </summary>
        private const uint WaitTimeout = 258;

        [Fact]
        public void ANamedMutexHeldByAnotherProcessTimesOutThenPassesOnAbandoned()
        {
            // This name must match the mutex GnssNav holds.
            var name = new Guid("036DD438-D968-4454-849C-271C86A3E8B4").ToString();
            using (var gnssNav = new ProgramRun("GnssNav.exe"))
            {
                Assert.True(gnssNav.WaitFor(ProgramRun.Running));
                bool createdNew;
                // Opening without asking for ownership; createdNew false proves another process
                // created the mutex first.
                var mutex = new NamedMutex(false, name, out createdNew);
                try
                {
                    Assert.False(createdNew);
                    var watch = Stopwatch.StartNew();
                    Assert.False(mutex.WaitOne(TimeSpan.FromMilliseconds(300), false));
                    // At least 250 ms shows the 300 ms wait really blocked rather than failing at
                    // once.
                    Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);

                    // Killing the owner abandons the mutex; the next wait throws
                    // AbandonedNamedMutexException, which carries the mutex and leaves this waiter
                    // as its owner.
                    ProgramRun.Kill(gnssNav.Process.Id);
                    var abandoned = Assert.Throws<AbandonedNamedMutexException>(() => mutex.WaitOne(TimeSpan.FromSeconds(5), false));
                    // The waiter owns it now: one release, and a second finds it not owned.
                    abandoned.Mutex.ReleaseMutex();
                    Assert.Throws<ApplicationException>(() => mutex.ReleaseMutex());
                }
                finally
                {
                    // Close in finally releases this process's handle; once GnssNav's handle is
                    // also gone, the next open creates a new mutex.
                    mutex.Close();
                }
            }

            // No handle is left anywhere, so the next one creates it anew.
            bool again;
            // The mutex is created owned, so the zero wait on the owning thread succeeds and the
            // thread now owns it twice, which is why it is released twice.
            var fresh = new NamedMutex(true, name, out again);
            Assert.True(again);
            Assert.True(fresh.WaitOne(TimeSpan.Zero, false));
            fresh.ReleaseMutex();
            fresh.ReleaseMutex();
            fresh.Close();
        }

        [Fact]
        public void ANamedEventKeepsTheResetModeItsCreatorGaveIt()
        {
            using (var gnssNav = new ProgramRun("GnssNav.exe"))
            {
                Assert.True(gnssNav.WaitFor(ProgramRun.Running));
                // GnssNav created it auto-reset and unset: opening it asks for neither.
                using (var keyed = new NativeWaitHandle(true, EventResetMode.ManualReset, "GPSNAV_EVENT_APP_WAYPOINT"))
                {
                    // The zero wait fails, showing the event is unset despite the true argument.
                    Assert.False(keyed.WaitOne(0));
                    // Setting the event wakes GnssNav, which prints Requested.
                    keyed.Set();
                    Assert.True(gnssNav.WaitFor(ProgramRun.Requested));
                    // GnssNav's wait used up the signal, so a 100 ms wait fails, showing the event
                    // stayed auto-reset.
                    Assert.False(keyed.WaitOne(100));
                }
            }

            var name = "coredll-test-" + Guid.NewGuid().ToString("N");
            // Opening the same name again returns the manual-reset event, whatever reset mode is
            // asked for, so sameName sees manual's Set and Reset.
            using (var manual = new NativeWaitHandle(false, EventResetMode.ManualReset, name))
            using (var sameName = new NativeWaitHandle(false, EventResetMode.AutoReset, name))
            using (var auto = new NativeWaitHandle(false, EventResetMode.AutoReset))
            {
                manual.Set();
                Assert.True(sameName.WaitOne(0));
                // The event is manual-reset, so the wait on sameName did not clear it, and this
                // wait succeeds too.
                Assert.True(manual.WaitOne(0));
                manual.Reset();
                Assert.False(sameName.WaitOne(0));

                var watch = Stopwatch.StartNew();
                // Neither handle is set, so after about 200 ms WaitAny returns WaitTimeout; the
                // range proves it waited.
                Assert.Equal((int)WaitTimeout, NativeWaitHandle.WaitAny(new[] { manual, auto }, 200));
                Assert.InRange(watch.ElapsedMilliseconds, 150, 5000);
                new Thread(() => { Thread.Sleep(100); auto.Set(); }).Start();
                // manual was reset above, so the set from the other thread makes WaitAny return
                // index 1.
                Assert.Equal(1, NativeWaitHandle.WaitAny(new[] { manual, auto }, 5000));
                // auto is auto-reset and the previous wait consumed its signal, so a zero timeout
                // finds nothing.
                Assert.Equal((int)WaitTimeout, NativeWaitHandle.WaitAny(new[] { manual, auto }, 0));
            }
        }

        [Fact]
        public void AProcessEndsWhenMainReturnsWhileABackgroundThreadWaitsWithoutTimeout()
        {
            // The background thread blocks forever on an event that is never set; the process must
            // still exit with 0 within 10 s after main returns, and null from a timeout fails the
            // equality.
            var exit = ProgramRun.Script("var e = new System.Threading.NativeWaitHandle(false, System.Threading.EventResetMode.ManualReset);"
                + " new System.Threading.Thread(() => e.WaitOne()) { IsBackground = true }.Start(); System.Threading.Thread.Sleep(300);", 10000);
            Assert.Equal(0, exit);
        }
    }
}
