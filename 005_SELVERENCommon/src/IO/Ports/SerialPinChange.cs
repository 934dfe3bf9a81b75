namespace SELVEREN.Common.IO.Ports
{
    /// <summary>
    /// Represents the method that will handle the SerialPinChanged event of a System.IO.Ports.SerialPort object.
    /// <para>See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wceemb5/html/wce50lrfebi_p.asp for
    /// the list of flags that can be retrieved from a SerialError event.</para>
    /// </summary>
	public enum SerialPinChange: int
	{
		/// <summary>
		/// Status of the CTS circuit changed.
		/// </summary>
		CtsChanged = 0x8,
		/// <summary>
		/// Status of the DSR circuit changed.
		/// </summary>
		DsrChanged = 0x10,
		/// <summary>
		/// Status of the RING circuit changed.
		/// </summary>
		Ring = 0x100,
		/// <summary>
		/// Status of the Data Carrier Detect circuit changed.
		/// </summary>
		CDChanged = 0x20,
		/// <summary>
		/// Break signal was received.
		/// </summary>
		Break = 0x40
	}
}
