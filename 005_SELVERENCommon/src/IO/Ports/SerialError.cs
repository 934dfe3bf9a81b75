namespace SELVEREN.Common.IO.Ports
{
	/// <summary>
	/// Represents the method that will handle the SerialErrorReceived event of a
	/// System.IO.Ports.SerialPort object.
	/// <para>See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wceemb5/html/wce50lrfebi_p.asp for the list of flags that can be retrieved from a SerialError event.</para>
	/// <para>See WM_COMMNOTIFY message http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wce42/html/_winsock_wm_commnotify.asp</para>
	/// </summary>
	public enum SerialError : int
	{
		/// <summary>
		/// Read operation failed. The mask bit is unused.
		/// </summary>
		ReadFail = 0,
		/// <summary>
		/// Receive queue overran. A character was not saved.
		/// </summary>
		RXOver = 1,
		/// <summary>
		/// Receive hardware overrun. A new character was lost.
		/// </summary>
		Overrun = 2,
		/// <summary>
		/// Parity error.
		/// </summary>
		RXParity = 4,
		/// <summary>
		/// Framing error.
		/// </summary>
		Frame = 8,
		/// <summary>
		/// Transmit queue is full.
		/// </summary>
		TXFull = 256
	}
}
