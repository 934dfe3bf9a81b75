namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System.Linq;
    using SELVEREN.GIS.Devices.Configurations;

    /// <summary>
    /// The baud rate configuration.
    /// </summary>
#if PUBLIC
    public
#else
    internal
#endif
    class BuadRateConfiguration : ReceiverConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BuadRateConfiguration" /> class.
        /// </summary>
        public BuadRateConfiguration()
            : base(3)
        {
            DisplayName = "Baud Rate";
            Parameters.Add(new BaudRateParameter(this));
        }

        /// <summary>
        /// Refreshes this instance for a specified receiver.
        /// </summary>
        /// <param name="receiver">The receiver.</param>
        public override void Refresh(IGnssReceiver receiver)
        {
            var hemisphere = (HemisphereReceiver)receiver;

            if (hemisphere.ActiveConfiguration == null || hemisphere.ActiveConfiguration.Expired)
            {
                receiver.SendCommand(HemisphereCommands.Jshow, true);
            }

            if (hemisphere.ActiveConfiguration == null || hemisphere.ActiveConfiguration.Expired)
            {
                receiver.Logger.Error("Failed to refresh baud rate");
                return;
            }

            var baud = GetCurrentRate(hemisphere);
            var param = (BaudRateParameter)Parameters.First();

            foreach (var value in param.AvailableItems)
            {
                if ((BaudRate)value.Item == baud)
                {
                    param.SelectedItem = value;
                    break;
                }
            }
        }

        private static BaudRate GetCurrentRate(HemisphereReceiver hemisphere)
        {
            if (hemisphere.ActiveConfiguration == null || hemisphere.ActiveConfiguration.Expired)
            {
                hemisphere.SendCommand(HemisphereCommands.Jshow, true);

                if (hemisphere.ActiveConfiguration == null || hemisphere.ActiveConfiguration.Expired)
                {
                    return BaudRate.Unspecified;
                }
            }

            var response = hemisphere.ActiveConfiguration.Response;
            var port = response.GetThisPortName();
            var baud = JshowCommand.GetBaudRate(response, port);
            return baud;
        }

        /// <summary>
        /// Saves changes for a specified receiver.
        /// </summary>
        /// <param name="receiver">The receiver.</param>
        public override void Save(IGnssReceiver receiver)
        {
            var baud = GetCurrentRate((HemisphereReceiver) receiver);

            var param = (BaudRateParameter)Parameters.First();
            var desired = (BaudRate)param.SelectedItem.Item;

            if (baud != desired)
            {
                receiver.UpdateBaudRate(desired);
            }
            else
            {
                receiver.Logger.DebugFormatted("The baud rate is already set at {0}", baud);
            }
        }
    }
}
