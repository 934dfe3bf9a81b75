/*
 * ISerialPort over System.IO.Ports.SerialPort. Enable opens the port and hands incoming bytes to the
 * callback from a reading thread of its own, since Mono never raises SerialPort.DataReceived. A
 * failed read ends that thread and raises ErrorReceived with ReadFail. With traditional events the
 * port's own ErrorReceived and PinChanged events are passed on as well. Disable stops the reading
 * and closes the port. Mono 6.8 cannot open a pty as a SerialPort (it sets DTR, which a pty lacks),
 * so a device that exists but fails to open that way is read and written as a plain file stream.
 */
using System;
using System.IO;
using System.Threading;

namespace SELVEREN.Common.IO.Ports
{
    public class SystemSerialPort : ISerialPort
    {
        private readonly System.IO.Ports.SerialPort _port;
        private Thread _readThread;
        private volatile bool _reading;
        private FileStream _device;

        public SystemSerialPort(string portName, int baudRate, bool useTraditionalEvents)
        {
            _port = new System.IO.Ports.SerialPort(portName, baudRate) { ReadTimeout = 500 };

            if (useTraditionalEvents)
            {
                _port.ErrorReceived += (sender, e) => RaiseErrorReceived((SerialError)e.EventType);
                _port.PinChanged += (sender, e) => PinChanged?.Invoke(this, new SerialPortPinChangedEventArgs(
                    (SerialPinChange)e.EventType, _port.CDHolding, _port.CtsHolding, _port.DsrHolding));
            }
        }

        public event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;

        public event EventHandler<SerialPortPinChangedEventArgs> PinChanged;

        public Stream BaseStream
        {
            get { return _device ?? _port.BaseStream; }
        }

        public string PortName
        {
            get { return _port.PortName; }
            set { _port.PortName = value; }
        }

        public int BaudRate
        {
            get { return _port.BaudRate; }
            set { _port.BaudRate = value; }
        }

        public bool IsOpen
        {
            get { return _port.IsOpen || _device != null; }
        }

        public bool CDHolding
        {
            get { return _device == null && _port.CDHolding; }
        }

        public bool BreakState
        {
            get { return _device == null && _port.BreakState; }
        }

        public void Enable(Action<byte[]> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            Disable();
            try
            {
                _port.Open();
            }
            catch (IOException) when (File.Exists(PortName))
            {
                _device = new FileStream(PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            }

            _reading = true;
            _readThread = new Thread(() => ReadLoop(callback)) { IsBackground = true, Name = "SerialPort " + PortName };
            _readThread.Start();
        }

        public void Disable()
        {
            _reading = false;

            if (_device != null)
            {
                _device.Dispose();
                _device = null;
            }

            // A read blocked on a pty wakes only with its next byte; it then drops that byte.
            if (_readThread != null && _readThread != Thread.CurrentThread)
            {
                _readThread.Join(_port.ReadTimeout * 2);
            }

            _readThread = null;

            if (_port.IsOpen)
            {
                _port.Close();
            }
        }

        public void WriteLine(string data)
        {
            Write(data + _port.NewLine);
        }

        public void Write(byte[] data)
        {
            BaseStream.Write(data, 0, data.Length);
            BaseStream.Flush();
        }

        public void Write(string text)
        {
            Write(_port.Encoding.GetBytes(text));
        }

        public void Dispose()
        {
            Disable();
            _port.Dispose();
        }

        private void ReadLoop(Action<byte[]> callback)
        {
            var buffer = new byte[4096];
            Stream stream = BaseStream;

            while (_reading)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                    if (count == 0 && stream is FileStream)
                    {
                        throw new EndOfStreamException();
                    }
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    if (_reading)
                    {
                        _reading = false;
                        RaiseErrorReceived(SerialError.ReadFail);
                    }

                    return;
                }

                if (count > 0 && _reading)
                {
                    var data = new byte[count];
                    Array.Copy(buffer, data, count);
                    callback(data);
                }
            }
        }

        private void RaiseErrorReceived(SerialError error)
        {
            ErrorReceived?.Invoke(this, new SerialPortErrorReceivedEventArgs(error));
        }
    }
}
