/*
 * Raises one shared RequerySuggested event so bound commands can re-check whether they may run.
 * The static constructor registers a message filter with MobileApplication. Whenever that filter
 * reports user input, the raise is queued on a dedicated below-normal-priority scheduler, so input
 * handling is not held up. InvalidateRequerySuggested instead raises the event synchronously on
 * the dispatcher's thread. Handlers live in one delegate field guarded by the type lock, and the
 * scheduler is disposed when the application exits.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SELVEREN.CFX;

namespace System.Windows.Input
{
    /// <summary>
    ///     Helper class that allows to hook up to
    ///     WPF event RequerySuggested and raise it
    ///     on user input in a non-blocking manner.
    /// </summary>
    public static class CommandManager
    {
        private static readonly CommandManagerFilter Filter = new CommandManagerFilter();
        private static readonly DedicatedTaskScheduler Scheduler = new DedicatedTaskScheduler(ThreadPriority.BelowNormal, true, "Command Invalidate Monitor");
        
        static CommandManager()
        {
            MobileApplication.AddMessageFilter(Filter);
            Filter.UserInputReceived += WhenUserInputIsReceived;
            MobileApplication.ApplicationExit += WhenApplicationExits;
        }

        /// <summary>
        /// Hooked to ApplicationExit in the static constructor, so the scheduler is released at
        /// shutdown rather than left running with the process.
        /// </summary>
        private static void WhenApplicationExits(object sender, EventArgs e)
        {
            Scheduler.Dispose();
        }

        /// <summary>
        ///     Supports routing of RequerySuggested event.
        /// </summary>
        private static EventHandler _requerySuggested;

        /// <summary>
        ///     Raised when command states should be requeried,
        ///     either in response to user input or when
        ///     <see cref="InvalidateRequerySuggested"/> is called.
        /// </summary>
        public static event EventHandler RequerySuggested
        {
            // Synchronized on a static accessor locks the type, so two threads subscribing at once
            // cannot lose a handler in the read-modify-write of the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _requerySuggested += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _requerySuggested -= value;
            }
        }

        /// <summary>
        ///     Forces commands to refresh their states by raising the
        ///     event <see cref="RequerySuggested"/>.
        /// </summary>
        public static void InvalidateRequerySuggested()
        {
            // Off the dispatcher thread, the raise is marshalled and waited for through Invoke.
            // With no dispatcher at all, it runs directly on the caller's thread.
            if (MobileApplication.Dispatcher != null && !MobileApplication.Dispatcher.CheckAccess())
            {
                MobileApplication.Dispatcher.Invoke(new Action(RaiseRequerySuggested));
                return;
            }

            RaiseRequerySuggested();
        }

        private static void RaiseRequerySuggested()
        {
            // Copying to a local means a handler removed on another thread between the null check
            // and the call cannot cause a null reference.
            EventHandler handler = _requerySuggested;
            handler?.Invoke(null, EventArgs.Empty);
        }
        
        private static void WhenUserInputIsReceived(object sender, EventArgs e)
        {
            // Each input event only queues one task on Scheduler and returns at once; that task
            // passes the raise to the dispatcher thread through InvalidateRequerySuggested when
            // a dispatcher exists.
            Task.Factory.StartNew(InvalidateRequerySuggested, CancellationToken.None, TaskCreationOptions.None, Scheduler);
        }
    }
}
