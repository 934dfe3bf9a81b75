/*
 * A serial port abstraction that exposes its stream, port settings and line state, raises events
 * for errors and pin changes, and writes text or bytes.
 */
namespace SELVEREN.Common.IO.Ports
{
    using System;
    using System.IO;

    public interface ISerialPort : IDisposable
	{
		Stream BaseStream { get; }
		string PortName { get; set; }
		int BaudRate { get; set; }
		bool IsOpen { get; }
		bool CDHolding { get; }
		bool BreakState { get; }

		/// <summary>
		/// Occurs when an error that occurs during the reading or writing of serial port data.
		/// </summary>
		event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;

		/// <summary>
		/// Occurs when one of the pins on the serial port changes state.
		/// </summary>
		event EventHandler<SerialPortPinChangedEventArgs> PinChanged;

		void Disable();
		/// <summary>
		/// Enable takes a callback that receives incoming data as byte arrays; Disable is its
		/// counterpart.
		/// </summary>
		void Enable(Action<byte[]> callback);
		void WriteLine(string data);
		void Write(byte[] data);
		void Write(string text);
	}
}
