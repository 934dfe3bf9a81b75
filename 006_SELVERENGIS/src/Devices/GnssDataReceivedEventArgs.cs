/*
 * Carries one chunk of receiver output, either as raw bytes or as an already decoded string, with
 * timing that tells handlers how old it is. A stopwatch starts when the event args are built, and
 * an optional offset adds time spent before forwarding. AsciiData gives a text view of whichever
 * form was supplied.
 */
namespace SELVEREN.GIS.Devices
{
    using System;
    using System.Diagnostics;
    using System.Text;

    public class GnssDataReceivedEventArgs : EventArgs
    {
        readonly TimeSpan? _receiveTimeOffset;
        /// <summary>
        /// Started at construction, so elapsed time counts from when these event args were created.
        /// </summary>
        readonly Stopwatch _receiveStopwatch = Stopwatch.StartNew();

        string _nmea;

        public GnssDataReceivedEventArgs(byte[] data) : this(data, null)
        {
        }

        public GnssDataReceivedEventArgs(byte[] data, TimeSpan? receiveTimeOffset)
        {
            _receiveTimeOffset = receiveTimeOffset;
            Data = data;
        }

        public GnssDataReceivedEventArgs(String decodedString, TimeSpan? receiveTimeOffset)
        {
            _receiveTimeOffset = receiveTimeOffset;
            DecodedString = decodedString;
        }

        /// <summary>
        /// Returns the amount of time elapsed after receiving this packet. If
        /// this packet was forwarded, this will include the time from initial receive.
        /// </summary>
        /// <value>The receive time elapsed.</value>
        public TimeSpan ReceiveTimeElapsed
        {
            // Example: created with a 200 ms offset and read 50 ms later, this returns 250 ms;
            // without an offset it returns 50 ms.
            get
            {
                // We WANT to consider the receive time offset in this case.
                if (_receiveTimeOffset.HasValue)
                    return _receiveStopwatch.Elapsed.Add(_receiveTimeOffset.Value);
                return _receiveStopwatch.Elapsed;
            }
        }

        public GnssDataReceivedEventArgs(String decodedString)
        {
            DecodedString = decodedString;
        }

        public byte[] Data { get; private set; }

        public String DecodedString { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this data was not received
        /// sequentially.
        /// </summary>
        /// <value><c>true</c> to reset the sequential message order; otherwise, <c>false</c>.</value>
        public bool ResetMessageOrder { get; set; }

        public string AsciiData
        {
            get
            {
                // The text is worked out once and cached. A non-empty DecodedString wins over
                // Data, bytes are decoded as UTF-8, and null is returned when neither was given.
                if (_nmea != null)
                    return _nmea;
                if (!String.IsNullOrEmpty(DecodedString))
                {
                    _nmea = DecodedString;
                    return _nmea;
                }
                if (Data != null)
                {
                    _nmea = Encoding.UTF8.GetString(Data, 0, Data.Length);
                    return _nmea;
                }
                return null;
            }
        }
    }
}
