/*
 * Hands out SystemSerialPort instances for one port name and baud rate.
 */
namespace SELVEREN.Common.IO.Ports
{
    public class SystemSerialPortProvider : ISerialPortProvider
    {
        private readonly string _portName;
        private readonly int _baudRate;

        public SystemSerialPortProvider(string portName, int baudRate)
        {
            _portName = portName;
            _baudRate = baudRate;
        }

        /// <summary>
        /// Gives a port built without the wrapped SerialPort's own event handlers; read failures
        /// still arrive through ErrorReceived.
        /// </summary>
        public ISerialPort GetPort()
        {
            return GetPort(false);
        }

        public ISerialPort GetPort(bool useTraditionalEvents)
        {
            // Each call builds a new, unopened port, so repeated calls give separate instances for
            // the same port name.
            return new SystemSerialPort(_portName, _baudRate, useTraditionalEvents);
        }
    }
}
