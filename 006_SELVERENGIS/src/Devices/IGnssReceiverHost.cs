/*
 * Contract for a disposable host that registers GnssReceiver subclasses by type and detects which
 * receiver type is present, either on its own provider or on a given one, optionally leaving it
 * enabled. It exposes the current receiver and raises events when that receiver changes or reports
 * an error.
 */
using System;

namespace SELVEREN.GIS.Devices
{
    public interface IGnssReceiverHost : IDisposable
    {
        void RegisterReceiver<T>() where T : GnssReceiver;
        bool DetectReceiverType();
        IGnssReceiver DetectReceiverType(IGnssDataProvider provider);
        IGnssReceiver DetectReceiverType(IGnssDataProvider provider, bool leaveEnabled);
        IGnssReceiver Current { get; }
        void UpdateDataProvider(IGnssDataProvider dataProvider);
        event EventHandler CurrentGnssDeviceChanged;
        event EventHandler<GnssDeviceErrorEventArgs> ReceiverError;
    }
}
