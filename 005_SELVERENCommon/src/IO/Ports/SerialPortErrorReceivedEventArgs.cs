/*
 * Carries the serial-port error code from an error event; it is set once at construction and
 * read-only afterwards.
 */
using System;

namespace SELVEREN.Common.IO.Ports
{
    public class SerialPortErrorReceivedEventArgs : EventArgs
    {
        public SerialPortErrorReceivedEventArgs(SerialError eventCode)
        {
            EventType = eventCode;
        }

        public SerialError EventType { get; private set; }
    }
}
