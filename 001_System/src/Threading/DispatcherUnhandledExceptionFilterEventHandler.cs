/*
 * Handler signature carrying the sender and dispatcher exception filter arguments.
 */
namespace System.Threading
{
    public delegate void DispatcherUnhandledExceptionFilterEventHandler(object sender, DispatcherUnhandledExceptionFilterEventArgs e);
}
