/*
 * Event arguments for a serial pin change, carrying the kind of change and, optionally, the CD,
 * CTS and DSR holding states.
 */
using System;

namespace SELVEREN.Common.IO.Ports
{
	public class SerialPortPinChangedEventArgs : EventArgs
	{
		private readonly bool? _cdHolding;
		private readonly bool? _ctsHolding;
		private readonly bool? _dsrHolding;

		public SerialPortPinChangedEventArgs(SerialPinChange eventCode) 
		{
            EventType = eventCode;
		}

		/// <summary>
		/// Only this overload fills the three states; the single-argument constructor leaves them
		/// null, so readers must allow for null.
		/// </summary>
		public SerialPortPinChangedEventArgs(SerialPinChange eventCode, bool cdHolding, bool ctsHolding, bool dsrHolding) : this(eventCode)
		{
			_cdHolding = cdHolding;
			_ctsHolding = ctsHolding;
			_dsrHolding = dsrHolding;
		}

	    public SerialPinChange EventType { get; private set; }

	    public bool? CdHolding
		{
			get { return _cdHolding; }
		}

		public bool? CtsHolding
		{
			get { return _ctsHolding; }
		}

		public bool? DsrHolding
		{
			get { return _dsrHolding; }
		}
	}
}
