namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using SELVEREN.Common.Logging;
    using SELVEREN.GIS.Devices.Commands;

    /// <summary>
    /// Hemisphere JBin command for the binary message
    /// </summary>
#if PUBLIC
    public
#else
    internal
#endif
    class JBinCommand : HemisphereAsciiCommand
    {
        private const int MinDataLength = 16;

        private readonly HemisphereBinaryMessages _message;
        private readonly object _gate = new object();
        private ReceiverUpdateRates _rate;
        private HemisphereReceiver _receiver;
        private int _dataLength;
        /// <summary>
        /// Initializes a new instance of the <see cref="JBinCommand" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="rate">The rate.</param>
        public JBinCommand(HemisphereBinaryMessages message, ReceiverUpdateRates rate)
            : base($"JBIN{(int)message}", $"$JBIN,{(int)message},{rate.AsHemisphereString()}\r\n")
        {
            _rate = rate;
            _message = message;

            if (message == HemisphereBinaryMessages.Handler)
            {
                Timeout = TimeSpan.Zero;
            }
            else
            {
                FixedResponse = "$>\r\n";
            }
        }

        /// <summary>
        /// Gets the hemisphere binary message to write.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public HemisphereBinaryMessages Message => _message;

        /// <summary>
        /// Gets or sets the rate the receiver will write data at.
        /// </summary>
        /// <value>
        /// The rate.
        /// </value>
        public ReceiverUpdateRates Rate
        {
            get { return _rate; }
            set
            {
                _rate = value;
                UpdateCommand();
            }
        }

        /// <summary>
        /// Sets the rate and returns the command.
        /// </summary>
        /// <param name="rate">The rate.</param>
        /// <returns></returns>
        public JBinCommand AtRate(ReceiverUpdateRates rate)
        {
            Rate = rate;
            return this;
        }

        /// <summary>
        /// Updates the command with the current rate and message settings.
        /// </summary>
        public void UpdateCommand()
        {
            UpdateCommand($"$JBIN,{(int)_message},{Rate.AsHemisphereString()}\r\n");
        }

        /// <summary>
        /// Gets the state of the binary parsing.
        /// </summary>
        /// <value>
        /// The state of the receiver.
        /// </value>
        public BinaryParseState BinaryState { get; protected set; }

        /// <summary>
        /// Gets or sets the current data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        protected List<byte> Data { get; set; }

        /// <summary>
        /// Sends the hemisphere command to the receiver
        /// </summary>
        /// <param name="receiver">The receiver.</param>
        public override void Send(IGnssReceiver receiver)
        {
            if (_message == HemisphereBinaryMessages.Handler)
            {
                receiver.Logger.Info("Configured hemisphere binary handler");
                _receiver = (HemisphereReceiver)receiver;

                return;
            }

            base.Send(receiver);
        }

        /// <summary>
        /// Tries to parse the receiver reply
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public override ParseResult TryParse(ReceiverReplyArgs args)
        {
            if (_message != HemisphereBinaryMessages.Handler)
            {
                return base.TryParse(args);
            }

            var response = base.TryParse(args);

            switch (response)
            {
                case ParseResult.Complete:
                    response = ParseResult.Handled;
                    ResetState();
                    break;

                case ParseResult.CompleteWithRemainder:
                    response = ParseResult.PartiallyHandled;
                    ResetState();
                    break;

                case ParseResult.Failed:
                case ParseResult.FailedCommandId:
                    args.Logger.Warn("Failed parsing binary data");
                    response = ParseResult.Unhandled;
                    ResetState();
                    break;
            }

            return response;
        }

        private void ResetState()
        {
            ResetState(false);
        }

        private void ResetState(bool clearResponseData)
        {
            State = ParseState.None;
            if (clearResponseData)
            {
                ResponseData.Clear();
            }

            BinaryState = BinaryParseState.AwaitStartOfSequence;
        }

        /// <summary>
        /// Processes a single character.
        /// </summary>
        /// <param name="ch">The ch.</param>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        protected override ParseResult ProcessChar(char ch, ReceiverReplyArgs args)
        {
            if (_message != HemisphereBinaryMessages.Handler)
            {
                return base.ProcessChar(ch, args);
            }

            var watch = Stopwatch.StartNew();
            try
            {
                lock (_gate)
                {
                    return HandleBinaryData(ch, args);
                }
            }
            finally
            {
                if (watch.ElapsedMilliseconds > 10)
                {
                    args.Logger.WarnFormatted(
                        "It took {0} ms to process {1} at state {2}",
                        watch.ElapsedMilliseconds,
                        ch,
                        BinaryState);
                }
            }
        }

        private ParseResult HandleBinaryData(char ch, ReceiverReplyArgs args)
        {
            switch (BinaryState)
            {
                case BinaryParseState.AwaitStartOfSequence:
                    if (ch == '$')
                    {
                        ResponseData.Add(ch);
                        BinaryState = BinaryParseState.B;
                        return ParseResult.Handled;
                    }

                    return ParseResult.Unhandled;

                case BinaryParseState.B:
                    if (ch == 'B')
                    {
                        ResponseData.Add(ch);
                        BinaryState = BinaryParseState.I;
                        return ParseResult.Handled;
                    }

                    BinaryState = BinaryParseState.AwaitStartOfSequence;
                    return ParseResult.FailedCommandId;

                case BinaryParseState.I:
                    if (ch == 'I')
                    {
                        ResponseData.Add(ch);
                        BinaryState = BinaryParseState.N;
                        return ParseResult.Handled;
                    }

                    BinaryState = BinaryParseState.AwaitStartOfSequence;
                    return ParseResult.FailedCommandId;

                case BinaryParseState.N:
                    if (ch == 'N')
                    {
                        ResponseData.Clear();
                        BinaryState = BinaryParseState.Data;
                        Data = new List<byte>();

                        _dataLength = MinDataLength;
                        return ParseResult.Handled;
                    }

                    args.Logger.WarnFormatted("Failed parsing binary response on character '{0}'", ch);
                    BinaryState = BinaryParseState.AwaitStartOfSequence;
                    return ParseResult.FailedCommandId;

                case BinaryParseState.Data:
                    if (Data.Count == _dataLength)
                    {
                        var data = Data.ToArray();

                        if (ch != '\r')
                        {
                            args.Logger.WarnFormatted(
                                "Completed binary data at length {0} but the following byte was not a carriage return but was {1:X2} ({2}) ARGS: {3}",
                                _dataLength,
                                (byte)ch,
                                ch,
                                args);
                            BinaryState = BinaryParseState.AwaitStartOfSequence;
                        }
                        else
                        {
                            BinaryState = BinaryParseState.LineFeed;
                        }

                        Data.Clear();
                        System.Threading.Tasks.Task.Run(() => { HandleBinaryData(data, args.Logger); });
                        return ParseResult.Handled;
                    }

                    Data.Add((byte)ch);

                    if (Data.Count == 4)
                    {
                        var header = new BinaryMessageHeader
                        {
                            ID = BitConverter.ToUInt16(Data.ToArray(), 0),
                            DataLength = BitConverter.ToUInt16(Data.ToArray(), 2)
                        };

                        _dataLength = header.DataLength + 4 + 2;

                        // This is an approximate safety catch
                        if (_dataLength > 358)
                        {
                            args.Logger.WarnFormatted(
                                "Binary message ID {0} reported an invalid data length {1}",
                                header.ID,
                                header.DataLength);
                            ResetState();
                            return ParseResult.FailedCommandId;
                        }
                    }

                    return ParseResult.Handled;

                case BinaryParseState.LineFeed:
                    BinaryState = BinaryParseState.AwaitStartOfSequence;
                    if (ch != '\n')
                    {
                        args.Logger.WarnFormatted(
                            "Completed binary packet but the ending byte was not a line feed but was {1:X2} ({2}) ARGS: {3}",
                            _dataLength,
                            (byte)ch,
                            ch,
                            args);
                        return ParseResult.Unhandled;
                    }

                    return ParseResult.Handled;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Derivations should handle the completed binary data
        /// </summary>
        /// <param name="data">The binary data.</param>
        /// <param name="logger">The logger</param>
        protected void HandleBinaryData(byte[] data, ILogger logger)
        {
            var header = new BinaryMessageHeader
            {
                ID = BitConverter.ToUInt16(data, 0),
                DataLength = BitConverter.ToUInt16(data, 2)
            };

            var packetType = (HemisphereBinaryMessages)header.ID;
            if (data.Length != header.DataLength + 4 + 2)
            {
                logger.WarnFormatted(
                    "Expected data length {1} but received {2} bytes: [{0}]",
                    BitConverter.ToString(data),
                    header.DataLength,
                    data.Length - 4 - 2);
                return;
            }

            var messageData = data.SubArray(4, header.DataLength + 2);

            switch (packetType)
            {
                case HemisphereBinaryMessages.Bin1:
                    HandleBinary1MessageData(messageData, logger);
                    break;

                default:
                    _receiver?.OnUnhandledBinaryDataReceived(header, data);
                    break;
            }
        }

        private void HandleBinary1MessageData(byte[] messageData, ILogger logger)
        {
            if (messageData.Length < 54)
            {
                logger.WarnFormatted("Failed to parse binary 1 message data {0}", BitConverter.ToString(messageData));

                return;
            }
            var message = new Binary1Message
            {
                AgeOfDifferential = messageData[0],
                NumberOfSatellites = messageData[1],
                GpsWeek = BitConverter.ToUInt16(messageData, 2),
                GpsTimeOfWeek = BitConverter.ToDouble(messageData, 4),
                Latitude = BitConverter.ToDouble(messageData, 12),
                Longitude = BitConverter.ToDouble(messageData, 20),
                Height = BitConverter.ToSingle(messageData, 28),
                VelocityNorth = BitConverter.ToSingle(messageData, 32),
                VelocityEast = BitConverter.ToSingle(messageData, 36),
                VelocityUp = BitConverter.ToSingle(messageData, 40),
                StandardDeviationOfResiduals = BitConverter.ToSingle(messageData, 44),
                NavMode = BitConverter.ToUInt16(messageData, 48),
                LongAgeOfDifferential = BitConverter.ToUInt16(messageData, 50)
            };

            _receiver?.HandleBinaryPositionData(message,  GetCurrentElapsed());
        }

        /// <summary>
        /// Called when [field parsed].
        /// </summary>
        /// <param name="fieldData">The field data.</param>
        /// <param name="fieldIndex">Index of the field.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            logger.WarnFormatted("JBIN parsed a field {0}", fieldData);

            return true;
        }

        /// <summary>
        /// A list of the various states of the hemisphere binary response parser
        /// </summary>
        public enum BinaryParseState
        {
            /// <summary>
            /// Waiting for the first character
            /// </summary>
            AwaitStartOfSequence,

            /// <summary>
            /// Waiting to see if we have a B command
            /// </summary>
            B,

            /// <summary>
            /// Waiting to see if we have a I command
            /// </summary>
            I,

            /// <summary>
            /// Waiting to see if we have a N command
            /// </summary>
            N,

            /// <summary>
            /// Parsing the binary data
            /// </summary>
            Data,

            /// <summary>
            /// Last character should be a line feed
            /// </summary>
            LineFeed
        }
    }
}
