/*
 * Handler signature for unhandled dispatcher exceptions, given sender and details.
 */
namespace System.Threading
{
    public delegate void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e);
}
