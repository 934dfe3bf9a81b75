/*
 * Adds receiver-specific behaviour on top of GnssReceiver. Detection sends a JT query with one
 * possible retry; on success it registers the configuration items and asks for subscription info
 * with JK. Commands passed through the single-argument SendCommand override mark the cached JSHOW
 * configuration as expired and drop the cached SBAS mode, so InvalidateConfiguration and
 * SbasCorrectionMode go back to the receiver after a change. A BIN line in a failed NMEA parse
 * installs a JBinCommand handler, and binary position messages are then turned into text echoes
 * and GnssPosition events. Serial timeouts are lengthened at low baud rates, and
 * NmeaPrecisionConfiguration reads and writes the NMEA decimal count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SELVEREN.Common.Logging;
using SELVEREN.GIS.Devices;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.GIS.Devices.Configurations;
using SELVEREN.GIS.Devices.Hemisphere;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Location;
using SELVEREN.GIS.Nmea;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    public class HemisphereReceiver : GnssReceiver
    {
        /// <summary>
        /// Detection retry counter: OnDetectionStart retries only while it is 0, and
        /// OnDetectionCompleted sets it back to 0 so the next detection again gets one retry.
        /// </summary>
        private int _attempt;
        /// <summary>
        /// Set the first time RaiseNmeaParseFailed installs a binary handler; later BIN lines then
        /// go to the base handling instead of adding more handlers.
        /// </summary>
        private bool _binaryHandlerRegistered;
        /// <summary>
        /// Cached SBAS mode, where null means unknown and makes the getter query the receiver.
        /// </summary>
        private SBAS? _sbasCorrectionMode;
        /// <summary>
        /// Default name, replaced during detection when the engine string matches.
        /// </summary>
        private string _receiverName = "Hemisphere";

        public HemisphereReceiver(ILogger logger)
            : base(logger)
        {
            TargetUpdateRate = ReceiverUpdateRates.One;
        }

        public override string ReceiverName
        {
            get { return _receiverName; }
        }

        /// <summary>
        /// Holds the last successful JSHOW reply, which is stored by OnCommandCompleted or
        /// InvalidateConfiguration and flagged Expired when other commands are sent.
        /// </summary>
        public JshowCommand ActiveConfiguration { get; private set; }

        /// <summary>
        /// The desired update rate. This is only used when configuring the receiver.
        /// Note that not all products support all output rates.
        /// Please see the product manual to determine what output rates are supported.
        /// </summary>
        public ReceiverUpdateRates TargetUpdateRate { get; protected internal set; }

        /// <summary>
        /// Get or set the SBAS differential correction mode. 
        /// This allows the user to specify if the WAAS, EGNOS or other SBAS mode will be used. 
        /// </summary>
        public SBAS SbasCorrectionMode
        {
            get
            {
                // The receiver is queried only when nothing is cached. If the query fails the
                // cache stays empty, so this call returns SBAS.None and the next read tries again.
                if (!_sbasCorrectionMode.HasValue)
                {
                    var jWaas = HemisphereCommands.JWaasPrn;
                    DeviceCommandResult result = SendCommand(jWaas, true);
                    if (result.CompletedSuccessfully)
                         _sbasCorrectionMode = jWaas.Mode;
                }
                return _sbasCorrectionMode.HasValue ? _sbasCorrectionMode.Value : SBAS.None;
            }
            set
            {
                // A null cache never equals a value, so the first set always sends the command,
                // even if the receiver is already in that mode.
                if (_sbasCorrectionMode != value)
                {
                    var jWaas = HemisphereCommands.JWaasPrn;
                    jWaas.Mode = value;
                    DeviceCommandResult result = SendCommand(jWaas, true);
                    // The cache changes only when the receiver accepts the command; after a
                    // failure the previous cached value is kept.
                    if (result.CompletedSuccessfully)
                        _sbasCorrectionMode = jWaas.Mode;
                }
            }
        }

        /// <summary>
        /// On the first run, when no configurations exist, registers the two groups, the
        /// configuration items and the reset item; items are filed under group 1 or 2 to match the
        /// groups registered above. The baud rate item is added on any run where
        /// HasConfiguration(3) is false and the link is not a bluetooth serial port, so calling
        /// this method again does not duplicate it.
        /// </summary>
        private void RegisterConfigurations()
        {
            var refreshConfigs = false;
            if (Configurations == null || TotalConfigurations == 0)
            {
                refreshConfigs = true;
                this.RegisterGroup(1, "NMEA/Logging");
                this.RegisterGroup(2, "Advanced");
                this.Register(new EnvironmentConfiguration(), -1);
                this.Register(new NmeaStringsConfiguration(), 1);
                this.Register(new NmeaTalkerConfiguration(), 1);
                this.Register(new NmeaPrecisionConfiguration(), 1);
                this.Register(new UpdateRateConfiguration(), -1);
                this.Register(new MaskAngleConfiguration(), 2);
                this.Register(new SbasConfiguration(), 2);
                this.Register(new ModeConfiguration(), 2);
                this.Register(new BinaryMessagesConfiguration(),1);
            }
            
            var serialDataProvider = DataProvider as SerialPortGnssDataProvider;
            if (serialDataProvider == null || !serialDataProvider.IsBlueTooth)
            {
                if (!HasConfiguration(3))
                {
                    this.Register(new BuadRateConfiguration(), 2);
                }
            }
            else
            {
                Logger.Debug("Not registering baud rate because the connection is via bluetooth");
            }

            if (refreshConfigs)
            {
                // On the first run the reset item is registered after the baud rate item.
                this.Register(new ResetReceiverConfiguration(),2);
            }
        }

        /// <summary>
        /// Successful JSHOW replies become ActiveConfiguration and successful JK replies become
        /// ActiveSubscription. A JK reply with a null DateCode leaves the subscription unchanged,
        /// and repeated replies with the same DateCode are logged only once.
        /// </summary>
        protected override void OnCommandCompleted(ReceiverCommand command, ReceiverReplyArgs args,
                                                   DeviceCommandResult result)
        {
            base.OnCommandCompleted(command, args, result);
            if (command.CommandId == "JSHOW" && result.CompletedSuccessfully)
            {
                ActiveConfiguration = (JshowCommand) command;
            }

            if (command.CommandId == "JK" && result.CompletedSuccessfully)
            {
                var jCmd = (HemisphereSubscriptionCommand) command;
                if (jCmd.DateCode != null)
                {
                    //Only log if we don't have a subscription or its different to the last log
                    if (ActiveSubscription == null || ActiveSubscription.DateCode != jCmd.DateCode)
                        Logger.InfoFormatted("Hemisphere subscription info: {0} {1} {2} {3}", jCmd.DateCode,
                                             jCmd.SubscriptionCode, jCmd.DowngradeCode, jCmd.GetFeatureSubscriptions());
                    //Set the subscription for reference
                    ActiveSubscription = jCmd;
                }
            }
        }

        /// <summary>
        /// The last Hemisphere subscription info requested from the receiver
        /// </summary>
        public HemisphereSubscriptionCommand ActiveSubscription { get; set; }

        public override DeviceCommandResult SendCommand(ReceiverCommand command)
        {
            // The base send runs first, so invalidation happens after the command is sent, whether
            // or not it succeeded.
            var result = base.SendCommand(command);

            //Invalidate configuration after sending any command
            if (ActiveConfiguration != null && command.CommandId != "JSHOW")
            {
                ActiveConfiguration.Expired = true;
            }

            // JWAASPRN is exempt because it is the command that sets this cache; any other command
            // may have changed the SBAS mode.
            if (_sbasCorrectionMode.HasValue && command.CommandId != "JWAASPRN")
            {
                //Invalidate cache
                _sbasCorrectionMode = null;
            }

            return result;
        }

        /// <summary>
        /// Raw strings cannot be identified by command id, so they always expire the configuration,
        /// while the SBAS cache is left alone.
        /// </summary>
        public override void SendCommand(string command)
        {
            base.SendCommand(command);

            if (ActiveConfiguration != null)
                ActiveConfiguration.Expired = true;
        }

        /// <summary>Updates the receivers baud rate via the JBAUD command</summary>
        /// <param name="newRate">The new baud rate</param>
        public override void UpdateBaudRate(BaudRate newRate)
        {
            // JBAUD is sent at the current rate. NMEA is then disabled and the provider
            // unsubscribed so nothing is read at the old rate, and after a 200 ms pause listeners
            // are told the new rate.
            SendCommand(HemisphereCommands.JBaud.AtRate(newRate), true);

            //The hemisphere disables NMEA for ~150-200ms so
            //its reccomended to wait until its enabled again
            Disable();
            //Stop listening in current port
            if (DataProvider != null)
                UnsubscribeDataProvider(DataProvider);

            Task.Delay(200).Wait();
            RaiseBaudRateChanged((int) newRate);
        }

        protected override bool OnDetectionCompleted()
        {
            if (DetectionSuccessful)
            {
                RegisterConfigurations();
                // The JK reply is captured by OnCommandCompleted as ActiveSubscription.
                SendCommand(HemisphereCommands.JkCommand);
            }

            //Reset attempts
            _attempt = 0;

            return DetectionSuccessful;
        }

        protected override void InternalEnable()
        {
            base.InternalEnable();

            // For a provider that was set manually, configurations are registered here; on the
            // detection path OnDetectionCompleted registers them instead.
            if (DataProviderManuallySet)
            {
                RegisterConfigurations();
            }
        }

        protected override void OnDetectionStart(IGnssDataProvider dataProvider)
        {
            var cmd = HemisphereCommands.JtCommand;
            // A short 250 ms timeout keeps each detection probe quick.
            cmd.Timeout = TimeSpan.FromMilliseconds(250);
            DeviceCommandResult result = SendCommand(cmd, true);
            if (result.CompletedSuccessfully)
            {
                DetectionSuccessful = true;
                // An engine string containing "DF4r" switches ReceiverName to the alternate name.
                if (cmd.GpsEngine != null && cmd.GpsEngine.Contains("DF4r"))
                {
                    _receiverName = "Geode";
                }
                Logger.InfoFormatted("Detected hemisphere receiver: {0}:{1}", cmd.GpsEngine, cmd.GpsMode);
                SignalDetectionResponseReceived();
            }
            else
            {
                //Try one more time before giving up
                if (_attempt == 0)
                {
                    // The counter goes up before the retry, so the recursive call below makes at
                    // most one extra attempt.
                    _attempt++;
                    //If we are using a serial port give up if no data received in 1st attempt
                    if (dataProvider is SerialPortGnssDataProvider && TotalDetectionDataReceived == 0 && GetTimeoutOffset() > TimeSpan.Zero)
                    {
                        // GetTimeoutOffset is above zero only for serial links at 9600 baud or
                        // less, so the retry is skipped only on such slow serial ports that
                        // received nothing.
                        Logger.Warn("No data was received on the serial port so a 2nd attempt will be skipped to speed up detection");
                    }
                    else
                    {
                        Logger.Warn("First attempt failed in detecting hemisphere data");
                        // Retries recursively with the same provider; since _attempt is now 1, a
                        // second failure ends detection.
                        OnDetectionStart(dataProvider);
                    }
                    
                }
            }
        }

        protected override bool OnPreviewDataReceived(GnssDataReceivedEventArgs e)
        {
            // Returns false for every preview.
            return false;
        }

        /// <summary>
        /// Requests a new version of the <see cref="JshowCommand"/> if the current one has since expired.
        /// </summary>
        /// <returns>The current <see cref="JshowCommand"/></returns>
        public JshowCommand InvalidateConfiguration()
        {
            // Queries JSHOW only when no configuration is held or the held one has expired;
            // otherwise the cached reply is returned without any traffic.
            if (ActiveConfiguration == null || ActiveConfiguration.Expired)
            {
                var jshow = HemisphereCommands.Jshow;
                DeviceCommandResult result = SendCommand(jshow, true);
                if (jshow.Response != null && result.CompletedSuccessfully)
                {
                    //Replace active configuration with fresh response
                    ActiveConfiguration = jshow;
                }
                else
                {
                    Logger.Warn("Failed to invalidate JSHOW command to refresh configurations");
                }
                // Returns the new command even when it failed, so it may have no Response; in that
                // case ActiveConfiguration is not replaced here.
                return jshow;
            }
            return ActiveConfiguration;
        }

        /// <summary>
        /// Removes the binary command handler when multiple binary commands exist in <see cref="GnssReceiver.CommandHandlers"/>
        /// </summary>
        /// <param name="jBinCommand">The <see cref="JBinCommand"/> to remove</param>
        /// <returns>True if the <see cref="JBinCommand"/> was removed else returns false</returns>
        internal bool RemoveHandlerIfMultipleExist(JBinCommand jBinCommand)
        {
            var totalBinaryCommands = 0;
            Tuple<ReceiverCommand, EventHandler<ReceiverReplyArgs>, DeviceCommandResult> match = null;
            // Counts the JBinCommand handlers and finds the entry for this command in one pass
            // under the CommandHandlers lock. For example, two binary handlers with a match
            // completes the match's result, removes it and returns true, while a single handler
            // returns false, so the last binary handler is always kept.
            lock (CommandHandlers)
            {
                foreach (var handler in CommandHandlers)
                {
                    if (handler.Item1 is JBinCommand)
                        totalBinaryCommands++;

                    if (handler.Item1 == jBinCommand)
                        match = handler;
                }

                if (totalBinaryCommands > 1)
                {
                    if (match != null)
                    {
                        // The handler's result is completed before the handler is removed from the
                        // list.
                        match.Item3.Complete(true);
                        RemoveHandler(match);
                        return true;
                    }
                    Logger.ErrorFormatted("Multiple binary handlers ({0}) exist but failed to find one matching {1}",
                                          totalBinaryCommands, jBinCommand);
                }
            }
            return false;
        }

        protected override bool RaiseNmeaParseFailed(NmeaEventArgs args)
        {
            //Check for unexpected binary data
            if (!_binaryHandlerRegistered && args.NmeaStrings != null && args.NmeaStrings.Count > 0)
            {
                var firstLine = args.NmeaStrings.First();
                // Only the first line of a non-empty batch is checked for "BIN", and only until a
                // binary handler has been installed.
                if (firstLine.Contains("BIN"))
                {
                    Logger.InfoFormatted("Detected binary data, adding binary data handler");
                    _binaryHandlerRegistered = true;
                    var cmd = new JBinCommand(HemisphereBinaryMessages.Handler, ReceiverUpdateRates.Zero);
                    // The handler is registered first so that the line fed to TryParse below is
                    // not lost.
                    SendCommand(cmd); //Register handler
                    // TrimEnd followed by CRLF makes the line end in exactly one CRLF; for
                    // example, "...\n" becomes "...\r\n".
                    cmd.TryParse(new ReceiverReplyArgs(firstLine.TrimEnd() + "\r\n",
                                                       TimeSpan.Zero, Logger));
                    return true; //Handled
                }
            }
            return base.RaiseNmeaParseFailed(args);
        }

        public override void Save(ISettingStore storage)
        {
            base.Save(storage);
            //Do not save if no commands were sent because this would be a waste of time
            if (SaveCommandsSent > 0)
            {
                var saveCmd = HemisphereCommands.JSave;
                var result = SendCommand(saveCmd, true);
                Logger.InfoFormatted("Saved complete on Hemisphere Receiver with result:{0}",
                                     result.CompletedSuccessfully);
            }
            else
            {
                Logger.Info("Save called on hemisphere but no commands were sent so JSave command will not be sent.");
            }
        }

        /// <summary>
        /// Called when the binary parser parses a position data message
        /// </summary>
        /// <param name="msg">The <see cref="Binary1Message"/> message containing data</param>
        /// <param name="elapsed">The time elapsed since the data was received</param>
        public void HandleBinaryPositionData(Binary1Message msg, TimeSpan elapsed)
        {
            // NoFix covers an unknown code and any NavMode above 255. For NoFix only a text line
            // with NavMode as two hex digits is raised, and no position event follows.
            var navMode = ConvertToNavMode(msg);
            if (navMode == HemisphereNavMode.NoFix)
            {
                RaiseNmeaReceived(new NmeaEventArgs(null, new List<string>()) {Message = String.Format("BIN1-NO FIX {0:X2}\r\n", msg.NavMode)});
                return;
            }
            // Reuses the current Position object when there is one, so its fields are updated in
            // place and the same object is raised.
            var position = Position ?? new GnssPosition();

            position.Latitude = msg.Latitude;
            position.Longitude = msg.Longitude;
            position.SatellitesInFix = msg.NumberOfSatellites;
            position.SeaLevelAltitude = msg.Height;
            var vector = new CartesianLine(new Point2D(0, 0), new Point2D(msg.VelocityEast, msg.VelocityNorth));
            // Turns the line angle into a heading in the range 0 to 360 with a single wrap. For
            // example, an angle of 135 gives -45, which wraps to 315, and an angle of -300 gives
            // 390, which reduces to 30.
            var angle = 90 - vector.AngleInDegrees;
            if (angle < 0)
                angle = 360 + angle;
            if (angle > 360)
                angle -= 360;

            position.TrueHeading = angle;
            // Receive time is moved back by the time elapsed since the data arrived.
            position.ReceiveTime = DateTime.UtcNow.Subtract(elapsed);

            // Manual matches no case here, so FixType and FixQuality keep whatever the reused
            // Position already held.
            switch (navMode)
            {
                case HemisphereNavMode.Fix2DNoDiff:
                    position.FixType = FixType.TwoDimensional;
                    position.FixQuality = FixQuality.GPS;
                    break;
                case HemisphereNavMode.Fix3DNoDiff:
                    position.FixType = FixType.ThreeDimensional;
                    position.FixQuality = FixQuality.GPS;
                    break;
                case HemisphereNavMode.Fix2DDiff:
                    position.FixType = FixType.TwoDimensional;
                    position.FixQuality = FixQuality.DGPS;
                    break;
                case HemisphereNavMode.Fix3DDiff:
                    position.FixType = FixType.ThreeDimensional;
                    position.FixQuality = FixQuality.DGPS;
                    break;
                case HemisphereNavMode.RtkFloat:
                    position.FixQuality = FixQuality.RTKFloat;
                    position.FixType = FixType.ThreeDimensional;
                    break;
                case HemisphereNavMode.RtkFixed:
                    position.FixType = FixType.ThreeDimensional;
                    position.FixQuality = FixQuality.RTK;
                    break;
            }

            // The text echo is raised before the position event; latitude and longitude use N7
            // formatting, for example "BIN1-51.5000000, -0.1200000".
            RaiseNmeaReceived(new NmeaEventArgs(null, new List<string>())
            {
                Message = String.Format("BIN1-{0:N7}, {1:N7}\r\n", position.Latitude, position.Longitude)
            });
            RaiseGnssPositionReceived(new GnssPositionReceivedEventArgs(position));
        }

        /// <summary>
        /// Converts the hardware <see cref="Binary1Message.NavMode"/> to a <see cref="HemisphereNavMode"/>
        /// </summary>
        /// <param name="msg">The binary 1 message</param>
        /// <returns>A well typed nav mode</returns>
        private static HemisphereNavMode ConvertToNavMode(Binary1Message msg)
        {
            // A value above 255 cannot fit in a byte, so it is treated as no fix before
            // Convert.ToByte runs.
            if (msg.NavMode > 255) return HemisphereNavMode.NoFix;

            var navByte = Convert.ToByte(msg.NavMode);
            // If bit 7 is set the result is Manual whatever the low bits are, so 0x85 gives Manual
            // rather than RtkFloat.
            if (navByte.IsBitSet(7))
            {
                return HemisphereNavMode.Manual;
            }

            // Codes 1 to 6 map to the fix modes; 0 and any other code without bit 7 fall through
            // to NoFix.
            switch (navByte)
            {
                case 1:
                    return HemisphereNavMode.Fix2DNoDiff;
                case 2:
                    return HemisphereNavMode.Fix3DNoDiff;
                case 3:
                    return HemisphereNavMode.Fix2DDiff;
                case 4:
                    return HemisphereNavMode.Fix3DDiff;
                case 5:
                    return HemisphereNavMode.RtkFloat;
                case 6:
                    return HemisphereNavMode.RtkFixed;
                default:
                    return HemisphereNavMode.NoFix;
            }
        }

        /// <summary>
        /// Formats the passed message as an NMEA alike string and raises as an NMEA received event.
        /// </summary>
        /// <param name="header">The header of the message</param>
        /// <param name="data">The binary data to output</param>
        public void OnUnhandledBinaryDataReceived(BinaryMessageHeader header, byte[] data)
        {
            // The payload is printed as hex with no separators; for example, bytes 0x01 and 0xAB
            // give "BIN<id>-01AB".
            RaiseNmeaReceived(new NmeaEventArgs(null, new List<string>()) {Message = String.Format("BIN{0}-{1}\r\n", header.ID, BitConverter.ToString(data).Replace("-", String.Empty))});
        }

        /// <summary>
        /// Gives extra time only for serial links. At 4800 baud or less it is 4 s while detecting,
        /// 12 s once more than one detection datum has arrived, and 25 s otherwise. At 9600 or less
        /// it is 2.5 s, 6 s and 10 s, and faster or non-serial links get zero.
        /// </summary>
        protected override TimeSpan GetTimeoutOffset()
        {
            var serialDataProvider = DataProvider as SerialPortGnssDataProvider;
            if (serialDataProvider != null)
            {
                if (serialDataProvider.BaudRate <= 4800)
                {
                    if (IsDetecting)
                    {
                        if (TotalDetectionDataReceived > 1)
                        {
                            //Give a bit more time if we get binary data
                            return TimeSpan.FromSeconds(12);
                        }
                        return TimeSpan.FromSeconds(4);
                    }
                    return TimeSpan.FromSeconds(25);
                }
                if (serialDataProvider.BaudRate <= 9600)
                {
                    if (IsDetecting)
                    {
                        if (TotalDetectionDataReceived > 1)
                        {
                            return TimeSpan.FromSeconds(6);
                        }
                        return TimeSpan.FromSeconds(2.5);
                    }
                    return TimeSpan.FromSeconds(10);
                }
            }
            return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Configuration parameter for <see cref="NmeaPrecisionCommand"/>.
    /// </summary>
    public class NmeaPrecisionConfiguration : ReceiverConfiguration
    {

        public NmeaPrecisionConfiguration()
            : base(10)
        {
            DisplayName = "NMEA Precision";
            Description = "Specify the number of decimal places to output in the GGA, GLL, and GNS messages";

            // Decimal places are limited to 1 through 8, with 5 until Refresh reads the receiver's
            // setting.
            Parameters.Add(new NumericConfigurationParameter(this){MinValue = 1,MaxValue = 8,Value = 5});

        }

        public NumericConfigurationParameter PrecisionParameter
        {
            // Assumes the single numeric parameter added in the constructor is first in
            // Parameters.
            get { return (NumericConfigurationParameter)Parameters.First(); }
        }

        public override void Save(IGnssReceiver receiver)
        {
            var precisionPrm = Parameters.OfType<NumericConfigurationParameter>().First();
            var precisionCmd = new NmeaPrecisionCommand(precisionPrm.Value);
            // Sends the parameter's current value as a precision command and waits for the reply.
            receiver.SendCommand(precisionCmd, true);
        }

        public override void Refresh(IGnssReceiver receiver)
        {
            var precisionCmd = HemisphereCommands.NmeaPrecisionQuery;
            // Queries the receiver's current decimals; on failure the parameter keeps its old
            // value and the exception is logged.
            var result = receiver.SendCommand(precisionCmd, true);

            if (result.CompletedSuccessfully)
            {
                var precisionPrm = Parameters.OfType<NumericConfigurationParameter>().First();
                //Assign parameter value
                precisionPrm.Value = precisionCmd.Decimals;
            }
            else
            {
                receiver.Logger.WarnFormatted("Failed to refresh NMEA precision. {0}", result.Exception);
            }
        }
    }
}
