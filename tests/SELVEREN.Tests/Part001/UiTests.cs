/*
 * Runs a SmartForm on its own STA message-loop thread and checks that work posted, sent or
 * scheduled from other threads arrives on that thread. It also checks that the dispatcher's
 * exception handler and filter change how a failing callback ends. RunOnUiThread owns the thread
 * and the form's lifetime and carries any exception back to the test thread. PumpUntil keeps
 * messages flowing while the test code itself occupies the UI thread.
 */
extern alias lib;
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Dispatcher = lib::System.Threading.Dispatcher;
using SynchronizationContext = lib::System.Threading.SynchronizationContext;
using ControlSynchronizationContext = lib::System.Windows.Forms.ControlSynchronizationContext;
using SmartForm = lib::System.Windows.Forms.SmartForm;
using FormOrientation = lib::System.Windows.Forms.FormOrientation;
using Resolution = lib::System.Windows.Forms.Resolution;
using Task = lib::System.Threading.Tasks.Task;
using TaskScheduler = lib::System.Threading.Tasks.TaskScheduler;

namespace SELVEREN.Tests.Part001
{
    // Job 3: marshal work to a UI thread.
    public class UiTests
    {
        /// <summary>Runs <paramref name="shown"/> once the form is up, on its own UI thread, then closes it.</summary>
        internal static void RunOnUiThread(Func<Form> create, Action<Form> shown)
        {
            // Written on the UI thread and read after Join, which makes the write visible here.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var form = create();
                // Shown fires once the message loop is running, and closing in finally ends
                // Application.Run even when the callback throws.
                form.Shown += (s, e) =>
                {
                    try { shown(form); }
                    catch (Exception ex) { failure = ex; }
                    finally { form.Close(); }
                };
                Application.Run(form);
            });
            // Windows Forms needs an STA thread for its UI.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(20000), "the UI thread did not end");
            // Rethrown here because an exception left on the UI thread would not fail the test.
            if (failure != null) throw new Exception("on the UI thread", failure);
        }

        /// <summary>Lets the form's message loop run until <paramref name="done"/> holds.</summary>
        internal static void PumpUntil(Func<bool> done)
        {
            // A 10 s deadline bounds the loop, and the final assertion fails the test if the
            // condition never held.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end)
            {
                // The caller is itself running on the UI thread, so queued messages run only when
                // DoEvents pumps them.
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        [Fact]
        public void WorkPostedFromOtherThreadsRunsOnTheSmartFormsThread()
        {
            // Angle90 is set before the form is created, and the form is then expected to report
            // Landscape.
            lib::System.Windows.Forms.MobileApplication.ScreenOrientation = ScreenOrientation.Angle90;
            RunOnUiThread(() => new SmartForm { Text = "Part001" }, shownForm =>
            {
                var form = (SmartForm)shownForm;
                var uiThread = Thread.CurrentThread.ManagedThreadId;
                Assert.True(form.Dispatcher.CheckAccess());
                Assert.Equal(FormOrientation.Landscape, form.FormOrientation);
                Assert.Equal(Resolution.Qvga, form.Resolution);

                SynchronizationContext.SetSynchronizationContext(new ControlSynchronizationContext(form));
                // Captured on the UI thread because the worker uses this variable rather than
                // reading its own current context.
                var context = SynchronizationContext.Current;
                int posted = 0, sent = 0, scheduled = 0;
                bool workerAccess = true;
                var worker = new Thread(() =>
                {
                    workerAccess = form.Dispatcher.CheckAccess();
                    // Post returns at once, while Send blocks the worker until the UI thread runs
                    // it, which happens inside PumpUntil below.
                    context.Post(s => posted = Thread.CurrentThread.ManagedThreadId, null);
                    context.Send(s => sent = Thread.CurrentThread.ManagedThreadId, null);
                });
                worker.Start();
                PumpUntil(() => sent != 0 && posted != 0);
                Assert.Equal(uiThread, posted);
                Assert.Equal(uiThread, sent);
                Assert.False(workerAccess);

                var onUi = TaskScheduler.FromCurrentSynchronizationContext();
                // The task is started from a pool thread, so only the scheduler can bring it onto
                // the UI thread.
                Task.Run(() => new Task(() => scheduled = Thread.CurrentThread.ManagedThreadId).Start(onUi));
                PumpUntil(() => scheduled != 0);
                Assert.Equal(uiThread, scheduled);
                // Clears the context so it does not outlive this form.
                SynchronizationContext.SetSynchronizationContext(null);
            });
            // Restores the default orientation for later tests.
            lib::System.Windows.Forms.MobileApplication.ScreenOrientation = ScreenOrientation.Angle0;
        }

        [Fact]
        public void AFailingCallbackGoesThroughTheDispatchersFilterAndHandlers()
        {
            var dispatcher = Dispatcher.Current;
            Action fail = () => { throw new InvalidOperationException("x"); };
            // With no handler attached, the callback's exception escapes Invoke.
            Assert.ThrowsAny<Exception>(() => dispatcher.Invoke(fail));

            lib::System.Threading.DispatcherUnhandledExceptionEventHandler handle = (s, e) => e.Handled = true;
            dispatcher.UnhandledException += handle;
            // Setting Handled to true swallows the exception, so this Invoke returns normally.
            dispatcher.Invoke(fail);
            dispatcher.UnhandledException -= handle;

            lib::System.Threading.DispatcherUnhandledExceptionFilterEventHandler skip = (s, e) => e.RequestCatch = false;
            dispatcher.UnhandledExceptionFilter += skip;
            // This call also sits outside any Throws assertion, so the test expects Invoke to
            // return when the filter sets RequestCatch to false.
            dispatcher.Invoke(fail);
            dispatcher.UnhandledExceptionFilter -= skip;

            // A null delegate is refused at once with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => dispatcher.BeginInvoke((Delegate)null));
        }
    }
}
