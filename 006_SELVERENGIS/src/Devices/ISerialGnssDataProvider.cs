/*
 * Serial-port data provider with settable port name, baud rate and pulse switch; the baud rate is
 * a plain Int32, not the BaudRate enum.
 */
using System;
using SELVEREN.Common.IO.Ports;

namespace SELVEREN.GIS.Devices
{
    public interface ISerialGnssDataProvider : IGnssDataProvider
    {
        ISerialPort SerialPort { get; }
        String PortName { get; set; }
        Int32 BaudRate { get; set; }
        Boolean PulseEnabled { get; set; }
    }
}
