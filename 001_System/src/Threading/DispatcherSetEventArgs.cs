/*
 * Event data pairing a thread id with its Dispatcher. Handlers can replace the Dispatcher, but
 * ThreadId is fixed.
 */
namespace System.Threading
{
	public class DispatcherSetEventArgs : EventArgs
	{
		public DispatcherSetEventArgs(int threadId, Dispatcher dispatcher)
		{
			ThreadId = threadId;
			Dispatcher = dispatcher;
		}
		public Dispatcher Dispatcher { get; set; }
		public int ThreadId { get; private set; }
	}
}
