/*
 * Offers factory-reset buttons, and after a soft or hard reset returns the receiver to a known
 * default setup and saves it. Each reset action sends the reset command and then calls
 * ConfigureDefaults. ConfigureDefaults enables GLONASS output when allowed, restores default baud
 * rates from a refreshed configuration reply and enables the standard NMEA sentences on three
 * ports. It then selects the open-sky environment, adjusts SBAS and finally sends the save
 * command. Every command is sent one after another in that order, each with the same true flag.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SELVEREN.GIS.Devices.Configurations;

    public class ResetReceiverConfiguration : ReceiverConfiguration
    {
        public ResetReceiverConfiguration()
            : base(7)
        {
            DisplayName = "Factory Reset";
            Description = "Resets the receiver to its default operating parameters CAUTION: This cannot be undone!";
            // The order of the three actions matters: PerformSoftReset and PerformHardReset pick
            // them by position, 0 and 1.
            Parameters.Add(new ButtonConfigurationParameter(this, "Reset Receiver",
                ButtonConfigurationParameter.New(OnSoftReset, "Soft Reset"),
                ButtonConfigurationParameter.New(OnHardReset, "Hard Reset"),
                ButtonConfigurationParameter.New(OnCancel, "Cancel"))
            {
                ConfirmMessageCaption = "Factory Reset",
                ConfirmMessageText =
                    "CAUTION: This cannot be undone! If you are using settings other than the receiver " +
                    "defaults, you will have to manually enter them after a reset\n\nSOFT RESET: Resets " +
                    "receiver to default operating parameters\n\nHARD RESET: Resets receiver to default " +
                    "operating parameters, clears use of the real-time clock at startup, clears use of " +
                    "the backed-up ephemeris and almanac, and reboots the receiver"
            });
        }

        public ButtonConfigurationParameter ResetParameter
        {
            // Relies on the button parameter being the first entry, as added by the constructor;
            // the cast throws if anything else is placed first.
            get { return (ButtonConfigurationParameter)Parameters[0]; }
        }

        public void PerformSoftReset(IGnssReceiver receiver)
        {
            this.ResetParameter.Actions[0].Action(receiver);
        }

        public void PerformHardReset(IGnssReceiver receiver)
        {
            this.ResetParameter.Actions[1].Action(receiver);
        }

        /// <summary>
        /// Cancel sends nothing and leaves the receiver as it is.
        /// </summary>
        void OnCancel(IGnssReceiver receiver)
        {
        }

        void OnHardReset(IGnssReceiver receiver)
        {
            // The cast below requires a HemisphereReceiver; any other receiver throws
            // InvalidCastException after the reset command has already been sent.
            receiver.SendCommand(HemisphereCommands.JReset.AsHardReset(), true);
            ConfigureDefaults((HemisphereReceiver)receiver);
        }

        void OnSoftReset(IGnssReceiver receiver)
        {
            receiver.SendCommand(HemisphereCommands.JReset, true);
            ConfigureDefaults((HemisphereReceiver)receiver);
        }

        /// <summary>
        /// The reset runs only through the button actions; Save sends nothing here, and Refresh
        /// reads nothing back.
        /// </summary>
        public override void Save(IGnssReceiver receiver)
        {
        }

        public override void Refresh(IGnssReceiver receiver)
        {
        }

        public static void ConfigureDefaults(HemisphereReceiver receiver)
        {
            receiver.Logger.Info("Setting receiver to defaults");

            // GLONASS output is configured when no subscription is known, its code is empty, or it
            // includes the GLONASS feature; only a subscription without that feature skips it.
            if (receiver.ActiveSubscription == null || string.IsNullOrEmpty(receiver.ActiveSubscription.SubscriptionCode) ||
                receiver.ActiveSubscription.GetFeatureSubscriptions().HasFlag(SubscriptionFeatures.Glonass))
            {
                var command = new JNmeaGgaGlonassCommand(true);
                receiver.SendCommand(command, true);

                // GLONASS satellites-in-view output is enabled separately on PORTA and PORTB.
                var glonassGsv = new JascCommand("GL", "GSV");
                glonassGsv.ForPort("PORTA");
                receiver.SendCommand(glonassGsv, true);

                glonassGsv = new JascCommand("GL", "GSV");
                glonassGsv.ForPort("PORTB");
                receiver.SendCommand(glonassGsv, true);
            }

            //// setting default baud by looking at information from JShow
            var receiverConfiguration = receiver.InvalidateConfiguration();
            ConfigureDefaultBaudrate(receiver, receiverConfiguration);

            //// configure NMEA messages
            var nmeaSentences = new List<HemisphereNmeaSentences>()
            {
                HemisphereNmeaSentences.Gga,
                HemisphereNmeaSentences.Gsa,
                HemisphereNmeaSentences.Gsv,
                HemisphereNmeaSentences.Rmc,
                HemisphereNmeaSentences.Rre,
                HemisphereNmeaSentences.Vtg,
                HemisphereNmeaSentences.Gst,
                HemisphereNmeaSentences.Gns,
            };
            // Each of the eight sentences is enabled on PORTA, PORTB and PORTU, so 24 commands are
            // sent here.
            foreach (var nmeaGga in nmeaSentences)
            {
                var ggaCommand = new JascCommand(nmeaGga);
                ggaCommand.ForPort("PORTA");
                receiver.SendCommand(ggaCommand, true);

                ggaCommand = new JascCommand(nmeaGga);
                ggaCommand.ForPort("PORTB");
                receiver.SendCommand(ggaCommand, true);

                ggaCommand = new JascCommand(nmeaGga);
                ggaCommand.ForPort("PORTU");
                receiver.SendCommand(ggaCommand, true);
            }

            EnvironmentConfiguration.ConfigureEnvironment(receiver, ReceiverEnvironment.OpenSky);

            // SBAS is moved to Auto only if it is on in some mode; a receiver with SBAS off stays
            // off.
            if (receiver.SbasCorrectionMode != SBAS.None)
            {
                receiver.SbasCorrectionMode = SBAS.Auto;
            }

            receiver.Logger.Info("Saving receiver defaults after reset");
            // Save is sent last, after every change above has been sent.
            receiver.SendCommand(HemisphereCommands.JSave, true);
        }

        private static void ConfigureDefaultBaudrate(IGnssReceiver receiver, JshowCommand config)
        {
            // Without a configuration reply, no baud rate is changed.
            if (config != null && config.Response != null)
            {
                var portName = config.GetThisPortName();
                // Defaults are 115200 for PORTA and 19200 for PORTB; UpdateBaudRate skips
                // whichever of them is the connected port.
                UpdateBaudRate(receiver, config, portName, "PORTA", BaudRate.B115200);
                UpdateBaudRate(receiver, config, portName, "PORTB", BaudRate.B19200);
            }
        }

        private static void UpdateBaudRate(IGnssReceiver receiver, JshowCommand config, string portName, string targetPortName, BaudRate targetBaudRate)
        {
            if (portName != targetPortName)
            {
                var baudRateResponses = config.Response[JshowCommand.JshowType.Baud];

                //// we're looking for a baudrate that does to either the target port or OTHER
                var baudRate =
                    baudRateResponses.Where(baudConfiguration => baudConfiguration.Data.Last() == targetPortName || baudConfiguration.Data.Last() == "OTHER")
                        .Select(baudConfiguration => baudConfiguration.Data[0])
                        .FirstOrDefault();

                // Enum names carry a B prefix, so B115200 becomes "115200" for comparison with the
                // reported text.
                var targetBaudRateString = targetBaudRate.ToString().Replace("B", string.Empty);

                // Example: PORTB reports "9600 ", which trims to "9600" and differs from "19200",
                // so a baud command for 19200 on PORTB is sent.
                if (baudRate != null && baudRate.Trim() != targetBaudRateString)
                {
                    var baudCommand = new JBaudCommand();
                    baudCommand.AtRate(targetBaudRate).ForPort(targetPortName);

                    receiver.Logger.WarnFormatted("{1} baud rate is set to {0}.  Setting back to default of {2}", baudRate, targetPortName, targetBaudRateString);
                    receiver.SendCommand(baudCommand, true);
                }
            }
            else
            {
                receiver.Logger.InfoFormatted("Current port {0} cannot change baud rate while it's currently connected", portName);
            }
        }
    }
}
