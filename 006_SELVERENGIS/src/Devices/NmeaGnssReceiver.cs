using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELVEREN.Common.Core;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices
{
    /// <summary>
    /// Generic NMEA receiver.
    /// </summary>
    public class NmeaGnssReceiver : GnssReceiver
    {
        // Detection data
        private StringBuilder _dataDetectBuffer = new StringBuilder();
        private readonly List<GnssDataReceivedEventArgs> _detectionDataReceived = new List<GnssDataReceivedEventArgs>();

        /// <summary>
        /// Construct the receiver
        /// </summary>
        /// <param name="logger"></param>
        public NmeaGnssReceiver(ILogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// Return then name of this receiver.
        /// </summary>
        public override string ReceiverName
        {
            get { return "Generic NMEA"; }
        }


        /// <summary>
        /// This device does not support baud rate changes.
        /// </summary>
        /// <param name="newRate"></param>
        public override void UpdateBaudRate(BaudRate newRate)
        {
            RaiseError(new GnssDeviceErrorEventArgs(new InvalidOperationException("Cannot change baud rate on this device"), false));
        }

        /// <summary>
        /// Clean up after detection.
        /// </summary>
        /// <returns></returns>
        protected override bool OnDetectionCompleted()
        {
            _dataDetectBuffer = new StringBuilder();
            return DetectionSuccessful;
        }

        /// <summary>
        /// Process the data received during detection.
        /// </summary>
        /// <returns></returns>
        protected override DetectionResult OnDetectionSuccessful()
        {
            base.OnDetectionSuccessful();
            lock (_detectionDataReceived)
            {
                foreach (var e in _detectionDataReceived)
                {
                    ProcessRawNmeaData(e);
                }
            }
            return DetectionResult.Success;
        }

        /// <summary>
        /// Event handler for starting detection.
        /// </summary>
        /// <param name="dataProvider"></param>
        protected override void OnDetectionStart(IGnssDataProvider dataProvider)
        {  
            _dataDetectBuffer = new StringBuilder();
            lock (_detectionDataReceived)
            {
                _detectionDataReceived.Clear();
            }
        }

        #region " Data Processing "

        /// <summary>
        /// Handle receipt of data 
        /// </summary>
        /// <param name="e"></param>
        protected override bool OnPreviewDataReceived(GnssDataReceivedEventArgs e)
        {
            if (IsDetecting)
            {
                HandleDetectionData(e);
                return true;
            }
            ProcessRawNmeaData(e);
            return true;
        }

        /// <summary>
        /// Look for NMEA messages within a chunk of data. 
        /// </summary>
        /// <param name="args"></param>
        /// <param name="data"></param>
        protected bool CheckForNmeaData(GnssDataReceivedEventArgs args, string data)
        {
            if (data.Contains("$GP") || (data.Contains("$") && data.Contains("\n")))
            {
                // Found an NMEA message
                return true;
            }
            
            if (data.Contains("\n"))
            {
                // Found readable data. Recycle the buffer. We don't have a strong "NOT NMEA MESSAGE"
                // to look for.  Build this for other receivers off of this base class. This will allow
                // their data detection algorithms to complete.  The NMEA detection algorithm that is 
                // active in the base receiver class will ignore this message.
                Logger.InfoFormatted("Found data on {0}. NMEA not yet determined.  Data [{1}]", ReceiverName, data);
                _dataDetectBuffer = new StringBuilder();
            }
            return false;
        }

        /// <summary>
        /// Check data for NMEA messages
        /// </summary>
        private void HandleDetectionData(GnssDataReceivedEventArgs e)
        {
            lock (_detectionDataReceived)
            {
                if (!IsDetecting || DetectionSuccessful)
                {
                    Logger.Debug("Received data in the process of completing the detection. Processing data immediately");
                    ProcessRawNmeaData(e);
                    return;
                }
                // Record this call.
                _detectionDataReceived.Add(e);
            }

            // Check for too many errors
            if (ErrorCount > MaxDetectionErrorCount)
            {
                Logger.WarnFormatted("Error count {0}", ErrorCount);
                DetectionSuccessful = false; // Failed to detect a GPS.
                SignalDetectionResponseReceived();
                return;
            }

            var data = e.AsciiData;
            _dataDetectBuffer.Append(data);

            Logger.DebugFormatted("Data received {0}: [{1}]", ReceiverName, data);
            var buffer = _dataDetectBuffer.ToString();

            // Check for NMEA data
            if (CheckForNmeaData(e, buffer))
            {
                DetectionSuccessful = true;
                SignalDetectionResponseReceived();
            }
            else if (buffer.Length > 1500)
            {
                // No NMEA data and we found a lot of bytes.  Quit looking
                Logger.DebugFormatted("Found a lot of data, but does not appear to be NMEA data.  Assuming this is not an NMEA device");
                DetectionSuccessful = false; // Failed to detect a GPS.
                SignalDetectionResponseReceived();
            }
        }
        #endregion
    }
}
