using System;
using System.Linq;
using System.Threading.Tasks;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Devices
{
    public interface IGnssDevice
    {
        event EventHandler<GnssDeviceErrorEventArgs> Error;
        event EventHandler<GnssFixQualityChangedEventArgs> GnssFixQualityChanged;
        event EventHandler<GnssPositionReceivedEventArgs> GnssPositionReceived;
        event EventHandler<GnssPositionStatusChangedEventArgs> GnssPositionStatusChanged;
        event EventHandler<GnssSatelliteInfoReceivedEventArgs> GnssSatelliteInfoReceived;

        /// <summary>
        /// Gets the reported fix quality.
        /// </summary>
        /// <value>The fix quality.</value>
        FixQuality FixQuality { get; }

        /// <summary>
        /// Gets the fix type.
        /// </summary>
        /// <value>The type of the fix.</value>
        FixType FixType { get; }

        GnssPosition Position { get; }
        GnssPositionStatus Status { get; }
        GnssSatelliteInfo SatelliteInfo { get; }

        /// <summary>
        /// Disables data retrieval from the gnss device.
        /// </summary>
        void Disable();

        /// <summary>
        /// Disables sending and receiving data from the gnss device in an asynchronous operation.
        /// </summary>
        Task DisableAsync();

        /// <summary>
        /// Enables data retrieval from the gnss device.
        /// </summary>
        void Enable();

        /// <summary>
        /// Enables sending and receiving data from the gnss device in an asynchronous operation.
        /// </summary>
        Task EnableAsync();

        bool IsEnabled { get; }
    }
}
