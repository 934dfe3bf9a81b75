using System;
using System.Linq;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.Common.Logging;
using SELVEREN.GIS.Devices.Configurations;
using SELVEREN.GIS.Nmea;

namespace SELVEREN.GIS.Devices
{
    public interface IGnssReceiver : IGnssDevice, IConfigurationManager
    {
        /// <summary>
        /// Gets a logger for the receiver.
        /// </summary>
        /// <value>The logger.</value>
        ILogger Logger { get; }

        /// <summary>
        /// Gets the name of the GPS receiver.
        /// </summary>
        /// <value>The name of the GPS receiver.</value>
        string ReceiverName { get; }

        /// <summary>
        /// Gets a value indicating if auto detection was successful.
        /// </summary>
        /// <value><c>true</c> if [detection successful]; otherwise, <c>false</c>.</value>
        bool DetectionSuccessful { get; }

        /// <summary>
        /// Gets the data provider that the device will be receiving data from.
        /// </summary>
        /// <value>The data provider.</value>
        IGnssDataProvider DataProvider { get; }

        bool IsEnabled { get; }

        /// <summary>
        /// Gets the estimated update rate its receiving data at.
        /// </summary>
        /// <value>The estimated update rate.</value>
        ReceiverUpdateRates EstimatedUpdateRate { get; }

        event EventHandler<ReceiverCommand> CommandTimeout;
        DetectionResult Detect(IGnssDataProvider dataProvider);

        event EventHandler<NmeaEventArgs> NmeaChecksumFailed;
        event EventHandler<NmeaEventArgs> NmeaParseFailed;
        event EventHandler<NmeaEventArgs> NmeaReceived;

        DeviceCommandResult SendCommand(ReceiverCommand command, bool wait);
        DeviceCommandResult SendCommand(ReceiverCommand command);
        void SendCommand(string command);

        void UpdateBaudRate(BaudRate newRate);
        void Save(ISettingStore storage);
        event EventHandler<BuadRateChangedEventArgs> BaudRateChanged;
        void OnPreviewSave();
    }
}
