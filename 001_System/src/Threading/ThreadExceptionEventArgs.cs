/*
 * Holds the exception that was raised on a thread, for passing to handlers.
 */
namespace System.Threading
{
	public class ThreadExceptionEventArgs
	{
		public ThreadExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}
		public Exception Exception { get; private set; }
	}
}
