/*
 * Carries an exception raised on a dispatcher, with a Handled flag that starts false and that
 * handlers can set.
 */
namespace System.Threading
{
    public class DispatcherUnhandledExceptionEventArgs : DispatcherEventArgs
    {
        public Exception Exception { get; private set; }
        public Boolean Handled { get; set; }

        public DispatcherUnhandledExceptionEventArgs(Dispatcher dispatcher, Exception exception) 
            : base(dispatcher)
        {
            Exception = exception;
        }
    }
}
