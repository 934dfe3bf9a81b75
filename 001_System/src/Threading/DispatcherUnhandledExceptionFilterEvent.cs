/*
 * Handler signature for events carrying a dispatcher exception filter argument.
 */
namespace System.Threading
{
    public delegate void DispatcherUnhandledExceptionFilterEventHandler(Object sender,
                                                                        DispatcherUnhandledExceptionFilterEventArgs e);
}
