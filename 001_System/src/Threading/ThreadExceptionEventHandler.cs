/*
 * Handler signature for thread exception events, given sender and exception arguments.
 */
namespace System.Threading
{
    public delegate void ThreadExceptionEventHandler(object sender, ThreadExceptionEventArgs e);
}
