/*
 * Lets a user choose which binary messages a Hemisphere receiver outputs, and keeps those choices
 * in step with the receiver. The constructor creates one checkbox parameter for each message type
 * except Handler. Refresh and Save both read the receiver's current output from the result of
 * InvalidateConfiguration, and GetEnabledSentences narrows it to the messages running at a
 * positive rate on this port. Refresh copies that set into the checkboxes. Save sends a rate
 * command for each checked message and a zero-rate command for each unchecked message that is
 * currently running.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SELVEREN.GIS.Devices.Configurations;

    public class BinaryMessagesConfiguration : ReceiverConfiguration
    {
        /// <summary>
        /// Holds every member of the enum, Handler included; GetEnabledSentences matches reported
        /// message numbers against this full set.
        /// </summary>
        readonly IEnumerable<HemisphereBinaryMessages> _values;

        public BinaryMessagesConfiguration()
            : base(HemisphereConfigurations.BinaryMessages)
        {
            DisplayName = "Binary Messages";
            Description = "Enable the output of the various binary messages—most notably the Bin95 and Bin96 messages—to be requested." +
                          " The Bin95 and Bin96 messages contain information required for post processing.";
            _values = EnumExtensions.GetValues<HemisphereBinaryMessages>();
            foreach (HemisphereBinaryMessages message in _values)
            {
                // Handler gets no checkbox, so it is never saved or refreshed. Every other member
                // needs a case in the HemisphereBinaryMessageParameter constructor, or that
                // constructor throws.
                if (message != HemisphereBinaryMessages.Handler)
                    Parameters.Add(new HemisphereBinaryMessageParameter(this, message));
            }
        }

        public override void Save(IGnssReceiver receiver)
        {
            HemisphereReceiver hemi = (HemisphereReceiver)receiver;
            // The current state is read first so that only messages the receiver reports as
            // running get disabled below.
            List<HemisphereBinaryMessages> enabledSentences = GetEnabledSentences(hemi.InvalidateConfiguration());

            foreach (HemisphereBinaryMessageParameter parameter in Parameters.OfType<HemisphereBinaryMessageParameter>())
            {
                var command = new JBinCommand(parameter.Value, hemi.TargetUpdateRate);
                if (parameter.IsChecked)
                {
                    // A None target rate is replaced by One on the receiver itself, so it stays
                    // set for the remaining parameters and for later callers.
                    if (hemi.TargetUpdateRate == ReceiverUpdateRates.Zero)
                        hemi.TargetUpdateRate = ReceiverUpdateRates.One;
                    // The rate sent is the target rate limited by GetMaxAllowedRate for this
                    // command id and receiver.
                    command.AtRate(UpdateRateConfiguration.GetMaxAllowedRate(command.CommandId, receiver, hemi.TargetUpdateRate));
                    receiver.Logger.InfoFormatted("Enabling {0} at {1}", parameter.Value, hemi.TargetUpdateRate);
                    receiver.SendCommand(command, true);
                }
                else if (enabledSentences.Contains(parameter.Value))
                {
                    // An unchecked message gets a command only when it is currently running, so
                    // messages that are already off are left alone.
                    receiver.Logger.DebugFormatted("Disabling {0}", parameter.Value);
                    command.AtRate(ReceiverUpdateRates.Zero);
                    receiver.SendCommand(command, true);
                }
            }
        }

        public override void Refresh(IGnssReceiver receiver)
        {
            HemisphereReceiver hemi = (HemisphereReceiver)receiver;
            List<HemisphereBinaryMessages> enabledSentences = GetEnabledSentences(hemi.InvalidateConfiguration());

            foreach (HemisphereBinaryMessageParameter parameter in Parameters.OfType<HemisphereBinaryMessageParameter>())
                parameter.IsChecked = enabledSentences.Contains(parameter.Value);
        }

        /// <summary>
        /// Returns an empty list when there is no response, so Refresh then clears every checkbox
        /// and Save sends no disable commands.
        /// </summary>
        List<HemisphereBinaryMessages> GetEnabledSentences(JshowCommand configCommand)
        {
            var messages = new List<HemisphereBinaryMessages>();

            var response = configCommand.Response;

            if (response == null)
                return new List<HemisphereBinaryMessages>();

            // Without a ThisPort entry the port stays empty, so only replies with no port field,
            // or an empty one, count as this port.
            string thisPort = string.Empty;
            if (response.ContainsKey(JshowCommand.JshowType.ThisPort))
            {
                thisPort = response[JshowCommand.JshowType.ThisPort].First().Data[0];
            }

            foreach (var binaries in response)
            {
                switch (binaries.Key)
                {
                    case JshowCommand.JshowType.Bin:
                        // Each Bin reply holds a message number, a rate and an optional port, and
                        // replies with fewer than two fields are skipped. For example, with
                        // thisPort "A", fields ["12", "1", "A"] pass, ["12", "0"] fail on rate and
                        // ["12", "1", "B"] fail on port. Surviving numbers are matched to the enum
                        // member with the same integer value.
                        var setting = binaries.Value
                            .Where(reply => reply.Data.Count >= 2)
                            .Select(reply => new
                            {
                                reply,
                                updateRate = reply.GetDouble(1)
                            })
                            .Select(a => new
                            {
                                a,
                                isThisPort = a.reply.Data.Count <= 2 || a.reply.Data[2] == thisPort
                            })
                            .Where(a => a.a.updateRate > 0 && a.isThisPort)
                            .Select(a => a.a.reply.Data[0])
                            .SelectMany(message => _values, (message, sentence) => new
                            {
                                message,
                                sentence
                            })
                            .Where(a => Convert.ToInt32(a.message) == (int)a.sentence)
                            .Select(a => Parameters.OfType<HemisphereBinaryMessageParameter>()
                                .FirstOrDefault(p => p.Value == a.sentence).Value);

                        messages.AddRange(setting);

                        break;
                }
            }

            return messages;
        }
    }

    /// <summary>
    /// Checkbox for one binary message type; its display name is the enum member's name.
    /// </summary>
    public class HemisphereBinaryMessageParameter : CheckboxConfigurationParameter
    {
        readonly HemisphereBinaryMessages _value;

        public HemisphereBinaryMessageParameter(BinaryMessagesConfiguration parent, HemisphereBinaryMessages value)
            : base(parent)
        {
            _value = value;
            DisplayName = _value.ToString();

            switch (value)
            {
                case HemisphereBinaryMessages.Handler:
                    break;
                case HemisphereBinaryMessages.Bin1:
                    Description = "GPS position message (position and velocity data)";
                    break;
                case HemisphereBinaryMessages.Bin65:
                    Description = "GLONASS ephemeris information";
                    break;
                case HemisphereBinaryMessages.Bin66:
                    Description = "GLONASS L1/L2 code and carrier phase information";
                    break;
                case HemisphereBinaryMessages.Bin76:
                    Description = "GPS L1/L2 code and carrier phase information";
                    break;
                case HemisphereBinaryMessages.Bin95:
                    Description = "GPS ephemeris information";
                    break;
                case HemisphereBinaryMessages.Bin96:
                    Description = "GPS L1 code and carrier phase information";
                    break;
                // A member with no case here, including one newly added to the enum, makes
                // construction throw.
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        public HemisphereBinaryMessages Value
        {
            get { return _value; }
        }
    }
}
