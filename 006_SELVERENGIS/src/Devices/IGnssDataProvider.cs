/*
 * Contract for a data source that can be switched on and off, raises events for received data,
 * pulses, errors and enable-state changes, and sends outgoing commands as text or raw bytes.
 */
using System;

namespace SELVEREN.GIS.Devices
{
    public interface IGnssDataProvider
    {
        event EventHandler<GnssDataReceivedEventArgs> DataReceived;
        event EventHandler PulseReceived;
        event EventHandler<GnssDeviceErrorEventArgs> Error;

        void Disable();
        void Enable();

        bool IsEnabled { get; }
        event EventHandler<IsEnabledChangedEventArgs> IsEnabledChanged;

        void SendCommand(string text);
        void SendCommand(byte[] data);
    }
}
