/*
 * Wraps a control as a synchronization context: posts go through BeginInvoke and return at once,
 * while sends go through Invoke and block until the control's thread has run the callback.
 */
namespace System.Windows.Forms
{
    using System.Threading;

    /// <summary>
    /// Runs posted and sent callbacks on the thread that owns the form.
    /// </summary>
    public class ControlSynchronizationContext : SynchronizationContext
    {
        private readonly Control _control;

        public ControlSynchronizationContext(Control control)
        {
            // Checked here so a missing control fails at construction, not on the first post or
            // send.
            if (control == null) throw new ArgumentNullException("control");
            _control = control;
        }

        protected override void InternalPost(SendOrPostCallback callback, object state)
        {
            _control.BeginInvoke(callback, state);
        }

        protected override void InternalSend(SendOrPostCallback callback, object state)
        {
            _control.Invoke(callback, state);
        }
    }
}
