/*
 * Wraps one reply read from a receiver, as raw bytes or as text, together with its age and a
 * logger, for the handlers that parse it. A handler that consumes only part of the data can put
 * leftover bytes in UnhandledData and then call UpdateToUnhandledData. That call makes those bytes
 * the new binary payload and clears Handled, so the rest can be offered again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices.Commands
{
    public class ReceiverReplyArgs : EventArgs
    {
        public ReceiverReplyArgs(byte[] binaryData, TimeSpan receiveTime, ILogger logger)
            : this(receiveTime, logger)
        {
            BinaryData = binaryData;
        }

        public ReceiverReplyArgs(string asciiData, TimeSpan receiveTime, ILogger logger)
            : this(receiveTime, logger)
        {
            AsciiData = asciiData;
            IsAsciiData = true;
        }

        /// <summary>
        /// Starts at construction; Elapsed adds the offset to it, so the age keeps growing from
        /// when the data arrived.
        /// </summary>
        private readonly Stopwatch _timer = Stopwatch.StartNew();
        private TimeSpan _receiveTimeOffset;
        private string _decodedData;
        private readonly List<byte> _unhandledData = new List<byte>();

        private ReceiverReplyArgs(TimeSpan receiveTime, ILogger logger)
        {
            Logger = logger;

            _receiveTimeOffset = receiveTime;
            // receiveTime is how long ago the data arrived, so 2 seconds gives a UTC time 2
            // seconds before now.
            ReceiveTime = DateTime.UtcNow.Subtract(receiveTime);
        }

        public ILogger Logger { get; private set; }

        public bool IsAsciiData { get; private set; }

        public byte[] BinaryData { get; private set; }

        public string AsciiData { get; private set; }

        public bool Handled { get; set; }

        public DateTime ReceiveTime { get; private set; }

        public TimeSpan Elapsed { get { return _timer.Elapsed.Add(_receiveTimeOffset); } }

        public List<byte> UnhandledData { get { return _unhandledData; } }

        public string GetDecodedData()
        {
            if (_decodedData == null)
            {
                // Bytes win over text; the result is cached, and the cache is reset only by
                // UpdateToUnhandledData.
                _decodedData = BinaryData != null ? Encoding.UTF8.GetString(BinaryData, 0, BinaryData.Length) : AsciiData;
            }
            return _decodedData;
        }

        public override string ToString()
        {
            if (_decodedData != null)
            {
                return _decodedData;
            }
            if (IsAsciiData && AsciiData != null)
            {
                return AsciiData.Trim();
            }
            if (BinaryData != null)
            {
                // Hex pairs joined by dashes, for example bytes 0x0D and 0x0A give "0D-0A".
                return BitConverter.ToString(BinaryData);
            }
            return string.Empty;
        }

        public void UpdateToUnhandledData()
        {
            BinaryData = UnhandledData.ToArray();
            IsAsciiData = false;
            AsciiData = null;
            UnhandledData.Clear();
            Handled = false;
            _decodedData = null;
        }

        public void UpdateToUnhandledData(TimeSpan timeSpan)
        {
            // Only raises the offset, so Elapsed never moves backward.
            if (timeSpan > _receiveTimeOffset)
            {
                _receiveTimeOffset = timeSpan;
            }
            UpdateToUnhandledData();
        }
    }
}
