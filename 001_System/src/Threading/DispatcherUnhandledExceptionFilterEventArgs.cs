/*
 * Carries a dispatcher exception to filter handlers. RequestCatch starts true, and only code in
 * this assembly can construct it.
 */
namespace System.Threading
{
    public sealed class DispatcherUnhandledExceptionFilterEventArgs : DispatcherEventArgs
    {
        internal DispatcherUnhandledExceptionFilterEventArgs(Dispatcher dispatcher, Exception exception)
            : base(dispatcher)
        {
            Exception = exception;
            RequestCatch = true;
        }

        public Exception Exception { get; private set; }
        public Boolean RequestCatch { get; set; }
    }
}
