/*
 * Reads a receiver over a serial port (005's ISerialPort): Enable opens the port with the
 * configured name and baud rate and raises every chunk it reads as bytes; commands are written to
 * the port as they are. Serial errors become non-fatal device errors, and a carrier-detect change
 * is the receiver's pulse (PPS) when PulseEnabled.
 */
namespace SELVEREN.GIS.Devices
{
    using System;
    using System.IO;
    using SELVEREN.Common.IO.Ports;

    public class SerialPortGnssDataProvider : ISerialGnssDataProvider
    {
        private readonly ISerialPort _serialPort;
        private bool _isEnabled;

        public SerialPortGnssDataProvider(ISerialPort serialPort, string portName, int baudRate)
        {
            _serialPort = serialPort;
            PortName = portName;
            BaudRate = baudRate;
        }

        public event EventHandler<GnssDataReceivedEventArgs> DataReceived;
        public event EventHandler PulseReceived;
        public event EventHandler<GnssDeviceErrorEventArgs> Error;
        public event EventHandler<IsEnabledChangedEventArgs> IsEnabledChanged;

        public ISerialPort SerialPort { get { return _serialPort; } }

        public string PortName { get; set; }

        public int BaudRate { get; set; }

        public bool PulseEnabled { get; set; }

        /// <summary>
        /// Whether the port is a Bluetooth serial link, whose baud rate the receiver cannot change.
        /// </summary>
        public bool IsBlueTooth { get; set; }

        public bool IsEnabled { get { return _isEnabled; } }

        public void Enable()
        {
            if (_isEnabled)
                return;
            _serialPort.PortName = PortName;
            _serialPort.BaudRate = BaudRate;
            _serialPort.ErrorReceived += WhenSerialErrorReceived;
            _serialPort.PinChanged += WhenPinChanged;
            try
            {
                _serialPort.Enable(WhenDataRead);
            }
            catch
            {
                _serialPort.ErrorReceived -= WhenSerialErrorReceived;
                _serialPort.PinChanged -= WhenPinChanged;
                throw;
            }
            SetEnabled(true);
        }

        public void Disable()
        {
            if (!_isEnabled)
                return;
            _serialPort.ErrorReceived -= WhenSerialErrorReceived;
            _serialPort.PinChanged -= WhenPinChanged;
            _serialPort.Disable();
            SetEnabled(false);
        }

        public void SendCommand(string text)
        {
            _serialPort.Write(text);
        }

        public void SendCommand(byte[] data)
        {
            _serialPort.Write(data);
        }

        private void SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
            var handler = IsEnabledChanged;
            if (handler != null)
                handler(this, new IsEnabledChangedEventArgs(enabled));
        }

        private void WhenDataRead(byte[] data)
        {
            var handler = DataReceived;
            if (handler != null && data != null && data.Length > 0)
                handler(this, new GnssDataReceivedEventArgs(data));
        }

        private void WhenSerialErrorReceived(object sender, SerialPortErrorReceivedEventArgs e)
        {
            var handler = Error;
            if (handler != null)
                handler(this, new GnssDeviceErrorEventArgs(new IOException(String.Format("Serial port {0} error {1}", PortName, e.EventType)), false));
        }

        private void WhenPinChanged(object sender, SerialPortPinChangedEventArgs e)
        {
            var handler = PulseReceived;
            if (PulseEnabled && e.EventType == SerialPinChange.CDChanged && handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
