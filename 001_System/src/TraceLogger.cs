namespace System
{
	using System.Diagnostics;

	/// <summary>
	/// Writes diagnostic lines to the trace listeners.
	/// </summary>
	public static class TraceLogger
	{
		public static void WriteLine(string message)
		{
			Trace.WriteLine(message);
		}

		public static void WriteLine(Exception exception)
		{
			Trace.WriteLine(exception);
		}
	}
}
