/*
 * Exposes the receiver's message output rate as one pick-list parameter, read from and written to
 * the receiver's JSHOW output-message configuration. Refresh and Save both call
 * InvalidateConfiguration on the HemisphereReceiver and take the highest rate among qualifying
 * NMEA ("G"-prefixed) or binary entries; a result of 0 means nothing is being logged. Save records
 * the selection as TargetUpdateRate, then walks each ascii and binary output message on the active
 * port and sends a JascCommand or JBinCommand whose rate is limited per message type and by the
 * subscription maximum. Refresh copies that subscription maximum into MaximumRate, which the
 * nested parameter uses to hide higher rates.
 */
using System;
using System.Globalization;
using System.Linq;
using SELVEREN.GIS.Devices.Commands;
using SELVEREN.GIS.Devices.Configurations;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    /// <summary>
    /// Sets the receivers message output rate through its current communication channel.
    /// </summary>
    public class UpdateRateConfiguration : ReceiverConfiguration
    {
        /// <summary>
        /// Gets the update rate last read from the receiver configuration
        /// </summary>
        public int UpdateRate { get; private set; }

        /// <summary>
        /// Sets the message output rate through the active connection/port
        /// </summary>
        public UpdateRateConfiguration()
            : base(2)
        {
            DisplayName = "Update Rate";
            Description = "Sets the message output rate through the active connection/port";
            // The parameter is handed this instance so IsEligible can read MaximumRate.
            // SetSelectedUpdateRate, SelectedUpdateRate, Save and Refresh all take
            // Parameters.First() and cast it, so this must stay the first entry.
            Parameters.Add(new ReceiverUpdateRateParameter(this));
        }

        /// <summary>
        /// Maps a whole-number Hz value onto a pick-list entry: 0, 1, 2, 5 and 10 map directly, and
        /// any other value, for example 4 or 20, falls back to One. Only the selection changes
        /// here; nothing reaches the receiver until Save. Exceptions from the cast or from Select
        /// are logged on the receiver instead of being thrown.
        /// </summary>
        public void SetSelectedUpdateRate(IGnssReceiver receiver, int updateRate)
        {
            try
            {
                var ui = (ReceiverUpdateRateParameter)Parameters.First();
                
                switch (updateRate)
                {
                    case 0:
                        ui.Select(ReceiverUpdateRates.Zero);
                        break;
                    case 1:
                        ui.Select(ReceiverUpdateRates.One);
                        break;
                    case 2:
                        ui.Select(ReceiverUpdateRates.Two);
                        break;
                    case 5:
                        ui.Select(ReceiverUpdateRates.Five);
                        break;
                    case 10:
                        ui.Select(ReceiverUpdateRates.Ten);
                        break;
                    default:
                        ui.Select(ReceiverUpdateRates.One);
                        break;
                }
            }
            catch (Exception ex)
            {
                receiver.Logger.ErrorFormatted("Failed to set update rate: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Determines the current update rate
        /// </summary>
        /// <returns></returns>
        public PickListItem SelectedUpdateRate()
        {
            var ui = (ReceiverUpdateRateParameter)Parameters.First();
            // Null when nothing is selected, for example after Refresh read a rate of 0 or above
            // 20.
            return ui.SelectedItem;
        }

        /// <summary>
        /// Commits changes associated with this configuration to the receiver.
        ///             The intent of the Save method is to persist the configuration data to the receiver.
        ///             This parameter is required by all configuration classes.
        /// </summary>
        /// <param name="receiver">The receiver instance.</param>
        public override void Save(IGnssReceiver receiver)
        {
            // Save needs a HemisphereReceiver; any other IGnssReceiver makes this cast throw.
            var rec = (HemisphereReceiver)receiver;
            var ui = (ReceiverUpdateRateParameter)Parameters.First();

            if (ui.SelectedItem == null)
            {
                receiver.Logger.Warn("No update rate selected to save");
                return; // nothing to save
            }

            double configUpdateRate = 0.0;
            
            // If no configuration or response comes back, configUpdateRate stays 0 and the check
            // below throws.
            var config = rec.InvalidateConfiguration();
            if (config != null && config.Response != null)
            {
                configUpdateRate = GetUpdateRateFromConfiguration(config);
            }

            // A maximum of 0 means no NMEA or binary message is being output, so there is no
            // message whose rate could be changed.
            if (configUpdateRate <= 0)
            {
                throw new ConfigurationWarningException("Update rate cannot be set when no NMEA or Binary messages are present.  First enable NMEA or Binary messages before configurating the update rate.", "No Logging Enabled");
            }

            var updateRate = (ReceiverUpdateRates) ui.SelectedItem.Item;
            // The target is stored before the active-configuration check, so it is kept even when
            // no message is re-sent below.
            rec.TargetUpdateRate = updateRate;

            // Without a current, unexpired active configuration there is no message list to walk,
            // so only the target rate is recorded.
            if (rec.ActiveConfiguration == null || rec.ActiveConfiguration.Expired)
            {
                return;
            }

            var response = rec.ActiveConfiguration.Response;
            // The port name of this connection, compared with the port field of each output
            // message entry.
            string thisPort = response.GetThisPortName();

            // go thru output messages:
            foreach (var type in response)
            {
                // Only the ascii and binary sections hold rate-bearing output messages; other
                // JSHOW sections are skipped.
                if (type.Key == JshowCommand.JshowType.Asc || type.Key == JshowCommand.JshowType.Bin)
                {
                    // output messages
                    foreach (var msg in type.Value)
                    {
                        ChangeConfigurationUpdateRate(receiver, type.Key, msg, thisPort, updateRate);
                    }
                }
            }
        }

        /// <summary>
        /// For each entry, Data[0] is the message id, Data[1] its current rate in Hz and the
        /// optional Data[2] its output port. An entry with only two fields is treated as going to
        /// this port. Any error for one message is logged with the entry and swallowed, so the
        /// remaining messages in Save's loop are still processed.
        /// </summary>
        private static void ChangeConfigurationUpdateRate(IGnssReceiver receiver, JshowCommand.JshowType type, JshowResponse response, string thisPort, ReceiverUpdateRates updateRate)
        {
            try
            {
                string commandId;
                bool eventualPortMatch;

                if (type == JshowCommand.JshowType.Asc || type == JshowCommand.JshowType.Bin)
                {
                    commandId = response.Data[0];
                    if (response.Data.Count > 2)
                    {
                        // The literal port value "THIS" also counts as the active connection.
                        eventualPortMatch = (thisPort == response.Data[2] || response.Data[2] == "THIS");
                    }
                    else
                    {
                        eventualPortMatch = true;
                    }
                }
                else
                {
                    return;
                }

                if (!eventualPortMatch)
                {
                    return; // output is to a port other than the active connection
                }

                // The current rate of this message, compared with the request in SendCommand.
                double existingUpdateRate = response.GetDouble(1);

                SendCommand(commandId, receiver, updateRate, existingUpdateRate, type);
            }
            catch (Exception ex)
            {
                receiver.Logger.ErrorFormatted("Failed to change update rate for {0}", response);
                receiver.Logger.Error(ex.Message, ex);
            }
        }

        private static void SendCommand(string commandId, IGnssReceiver receiver, ReceiverUpdateRates updateRate, double existingUpdateRate, JshowCommand.JshowType type)
        {
            // The existing Hz value is converted to the enum before comparing, so a message whose
            // converted rate equals the request gets no command. The comparison uses the requested
            // rate; the limits below are applied only after it.
            if (updateRate != existingUpdateRate.ToUpdateRate())
            {
                // The rate is narrowed for each message separately, so one Save can leave
                // different messages at different rates.
                updateRate = GetMaxAllowedRate(commandId, receiver, updateRate);

                ReceiverCommand logCommand;
                if (type == JshowCommand.JshowType.Bin)
                {
                    // Binary ids are numeric strings cast to HemisphereBinaryMessages; a
                    // non-numeric id throws here, and ChangeConfigurationUpdateRate catches and
                    // logs it.
                    var nmeaType = (HemisphereBinaryMessages) Convert.ToInt32(commandId);
                    logCommand = new JBinCommand(nmeaType, updateRate);
                }
                else
                {
                    logCommand = new JascCommand(commandId, updateRate);
                }

                receiver.Logger.Debug("Changing update rate");
                receiver.SendCommand(logCommand, true);
            }
        }

        /// <summary>
        /// Compares an individual HemispherePOS message type with a given update rate and return its maximum update rate
        /// </summary>
        /// <param name="commandId">The message type</param>
        /// <param name="receiver">The target receiver</param>
        /// <param name="updateRate">The target update rate</param>
        /// <returns>The maximum allowed update rate with respect to a given commandId and target update rate</returns>
        protected internal static ReceiverUpdateRates GetMaxAllowedRate(string commandId, IGnssReceiver receiver,
                                                                       ReceiverUpdateRates updateRate)
        {
            // The per-message limit is applied first; a result of One or lower needs no
            // subscription lookup.
            ReceiverUpdateRates maxRate = GetMaximumAllowedMessageRate(commandId, updateRate);

            if (maxRate <= ReceiverUpdateRates.One) return maxRate;

            var rec = (HemisphereReceiver)receiver;
            // find out if we have a subscription:
            if (rec.ActiveSubscription == null)
            {
                // When no subscription is cached, the JK query is sent and the command object is
                // kept as ActiveSubscription, so later calls and Refresh reuse it instead of
                // querying again.
                var cmd = HemisphereCommands.JkCommand;
                receiver.SendCommand(cmd, true);
                rec.ActiveSubscription = cmd;
            }

            // The parameter is overwritten with the subscription maximum, and the return picks the
            // lower of that and the per-message limit. Example: a request of Ten for an RMC
            // message gives maxRate Ten; a subscription maximum of Five returns Five. A request of
            // Two with a subscription maximum of Ten returns Two.
            updateRate = rec.ActiveSubscription.GetMaxUpdateRate();

            // want: most desirable rate with least constraint
            return updateRate < maxRate ? updateRate : maxRate;
        }

        /// <summary>
        /// Finds the maximum allowed receiver update rate for a specific commandId. Message output is constrained at
        /// three different levels:  normal, 10hz limit, and 1hz limit
        /// </summary>
        /// <param name="commandId">The message type</param>
        /// <param name="updateRate">The target update rate</param>
        /// <returns>The maximum rate for the given commandId and target update rate</returns>
        private static ReceiverUpdateRates GetMaximumAllowedMessageRate(string commandId, ReceiverUpdateRates updateRate)
        {
            // Matching uses Contains, so any id containing one of these names is limited to 1 Hz,
            // and so is any id containing BIN together with one of the listed numbers; the "2"
            // test alone matches any BIN id containing that digit. A requested rate at or below
            // One is returned unchanged.
            if (commandId.Contains("ALM") || commandId.Contains("DTM") || commandId.Contains("GBS") ||
                commandId.Contains("GSA") || commandId.Contains("GST") || commandId.Contains("GSV") ||
                commandId.Contains("RRE") || commandId.Contains("INTLT") || commandId.Contains("GRS") ||
                (commandId.Contains("BIN") && commandId.Contains("2")) ||
                (commandId.Contains("BIN") && commandId.Contains("35")) ||
                (commandId.Contains("BIN") && commandId.Contains("36")) ||
                (commandId.Contains("BIN") && commandId.Contains("62")) ||
                (commandId.Contains("BIN") && commandId.Contains("65")) ||
                (commandId.Contains("BIN") && commandId.Contains("69")) ||
                (commandId.Contains("BIN") && commandId.Contains("80")) ||
                (commandId.Contains("BIN") && commandId.Contains("89")) ||
                (commandId.Contains("BIN") && commandId.Contains("92")) ||
                (commandId.Contains("BIN") && commandId.Contains("94")) ||
                (commandId.Contains("BIN") && commandId.Contains("95")) ||
                (commandId.Contains("BIN") && commandId.Contains("98")) ||
                (commandId.Contains("BIN") && commandId.Contains("99")) ||
                (commandId.Contains("BIN") && commandId.Contains("100")))
            {
                if (updateRate > ReceiverUpdateRates.One)
                    return ReceiverUpdateRates.One;
                return updateRate;
            }

            // RMC messages are limited to 10 Hz; any other id keeps the requested rate.
            if (commandId.Contains("RMC"))
            {
                if (updateRate > ReceiverUpdateRates.Ten)
                    updateRate = ReceiverUpdateRates.Ten;
                return updateRate;
            }
            return updateRate;
        }

        /// <summary>
        /// Gets or Sets the maximum allowed receiver update rate
        /// </summary>
        public ReceiverUpdateRates? MaximumRate { get; set; }

        public override void Refresh(IGnssReceiver receiver)
        {
            // Like Save, Refresh casts to HemisphereReceiver and throws for any other receiver
            // type.
            var rec = (HemisphereReceiver) receiver;
            double updateRate = 0.0;
            
            var config = rec.InvalidateConfiguration();
            try
            {
                if (config != null && config.Response != null)
                {
                    updateRate = GetUpdateRateFromConfiguration(config);
                    // The highest rate is truncated for the public property, for example 2.5 Hz
                    // becomes 2. The local double keeps the fraction for the matching below.
                    UpdateRate = (int)updateRate;
                }
                else
                {
                    // When no configuration is available, the method returns before MaximumRate or
                    // the selection are touched.
                    receiver.Logger.Error("Failed to refresh update rate");
                    return;
                }
            }
            catch (Exception ex)
            {
                // suppress and move on
                receiver.Logger.ErrorFormatted("Failed to refresh update rate. Exception: {0}", ex.Message);
            }

            var ui = (ReceiverUpdateRateParameter)Parameters.First();

            // want to make sure that update rates above 10Hz show up in list:
            if (rec.ActiveSubscription != null)
            {
                // MaximumRate feeds IsEligible. The available-items event is raised only when the
                // maximum is below Ten, so the list is rebuilt without the higher entries.
                var maxUpdateRateAvailable = rec.ActiveSubscription.GetMaxUpdateRate();
                MaximumRate = maxUpdateRateAvailable;
                if (maxUpdateRateAvailable < ReceiverUpdateRates.Ten)
                {
                    ui.RaiseAvailableItemsChanged();
                }
            }

            // Rates outside the range above 0 up to 20 clear the selection, so a later Save logs a
            // warning and sends nothing. If the read above threw, updateRate is still 0 and lands
            // here.
            if (updateRate <= 0 || updateRate > 20)
            {
                ui.SelectedItem = null;
                return;
            }

            // Items are checked in list order, and the first range that contains the rate is
            // selected and also stored as TargetUpdateRate: above 0 up to 1 gives One, above 1 up
            // to 2 gives Two, above 2 up to 5 gives Five, and 10 or more gives Ten. A rate between
            // 5 and 10, for example 8, matches nothing and leaves the previous selection in place,
            // and so does a rate of 10 or more when Ten is not in the list.
            foreach (var item in ui.AvailableItems)
            {
                var selectableUpdateRate = (ReceiverUpdateRates)item.Item;
                switch (selectableUpdateRate)
                {
                    case ReceiverUpdateRates.Zero:
                        if (updateRate <= 0)
                        {
                            ui.SelectedItem = item;
                            rec.TargetUpdateRate = selectableUpdateRate;
                            return;
                        }
                        break;
                    case ReceiverUpdateRates.One:
                        if (updateRate <= 1 && updateRate > 0)
                        {
                            ui.SelectedItem= item;
                            rec.TargetUpdateRate = selectableUpdateRate;
                            return;
                        }
                        break;
                    case ReceiverUpdateRates.Two:
                        if (updateRate <= 2 && updateRate > 1)
                        {
                            ui.SelectedItem= item;
                            rec.TargetUpdateRate = selectableUpdateRate;
                            return;
                        }
                        break;
                    case ReceiverUpdateRates.Five:
                        if (updateRate <= 5 && updateRate > 2)
                        {
                            ui.SelectedItem = item;
                            rec.TargetUpdateRate = selectableUpdateRate;
                            return;
                        }
                        break;
                    case ReceiverUpdateRates.Ten:
                        if (updateRate >= 10)
                        {
                            ui.SelectedItem = item;
                            rec.TargetUpdateRate = selectableUpdateRate;
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the update rate from the jshow configuration
        /// </summary>
        /// <param name="configuration">The receiver configuration</param>
        /// <returns>the maximum receiver update rate</returns>
        private static double GetUpdateRateFromConfiguration(JshowCommand configuration)
        {
            // Max runs over the qualifying entries plus a seeded 0.0, so an empty set yields 0
            // instead of throwing. Only entries with exactly two data fields count, so entries
            // that name an output port are left out. Ascii ids must start with "G" in any case,
            // while any non-empty binary id qualifies. Example: GGA at 5 and GSV at 1 give 5.
            double updateRate = 0.0;
            updateRate = configuration.Response
                .Where(item => item.Key == JshowCommand.JshowType.Asc || item.Key == JshowCommand.JshowType.Bin) // only care about output messages
                .SelectMany(item => item.Value, (item, response) => new {item, response}) // flatten
                .Where(a => a.response.Data.Count == 2) // spec assures that configuration options have self and this port
                .Select(a => new { message = a.response.Data[0], a }) // message-type is first
                .Where(a => !string.IsNullOrEmpty(a.message) && (a.message.ToUpper(CultureInfo.InvariantCulture).StartsWith("G") || a.a.item.Key == JshowCommand.JshowType.Bin)) // NMEA messages begin with "G" & we only want NMEA or BIN messages
                .Select(a => a.a.response.GetDouble(1)) // update rate is [1] containing Hz value
                .Concat(new[] { updateRate })
                .Max();

            return updateRate;
        }

        public class ReceiverUpdateRateParameter : EnumPickListConfigurationParameter<ReceiverUpdateRates>
        {
            private readonly UpdateRateConfiguration _updateRateConfig;

            public ReceiverUpdateRateParameter(UpdateRateConfiguration parent)
                : base(parent)
            {
                _updateRateConfig = parent;
            }

            protected override bool IsEligible(PickListItem value, ReceiverUpdateRates enumValue)
            {
                // When MaximumRate is null there is no cap. Otherwise any value above the cap is
                // hidden, for example Ten when the subscription allows only Five.
                if (_updateRateConfig.MaximumRate.HasValue && enumValue > _updateRateConfig.MaximumRate.Value)
                {
                    return false;
                }

                // Only One, Two, Five and Ten are ever offered, so Zero, Four, Twenty and
                // FiveSeconds never appear in the list even though GetDisplayValue has labels for
                // them.
                switch (enumValue)
                {
                    case ReceiverUpdateRates.One:
                    case ReceiverUpdateRates.Two:
                    case ReceiverUpdateRates.Five:
                    case ReceiverUpdateRates.Ten:
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Convert values in the enumeration to required output format.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            protected override string GetDisplayValue(ReceiverUpdateRates type)
            {
                // Maps each enum value to its label; a value not listed here throws
                // ArgumentOutOfRangeException.
                switch (type)
                {
                    case ReceiverUpdateRates.Zero:
                        return "OFF";
                    case ReceiverUpdateRates.One:
                        return "1 hz";
                    case ReceiverUpdateRates.Two:
                        return "2 hz";
                    case ReceiverUpdateRates.Four:
                        return "4 hz";
                    case ReceiverUpdateRates.Five:
                        return "5 hz";
                    case ReceiverUpdateRates.Ten:
                        return "10 hz";
                    case ReceiverUpdateRates.Twenty:
                        return "20 hz";
                    case ReceiverUpdateRates.FiveSeconds:
                        return "5 sec";
                    default:
                        throw new ArgumentOutOfRangeException("type");
                }
            }

        }
    }
}
