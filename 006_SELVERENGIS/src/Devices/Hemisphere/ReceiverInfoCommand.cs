/*
 * Sends the fixed "$JI\r\n" query and turns the receiver's reply into typed properties.
 * OnFieldParsed takes each reply field with its zero-based position and stores it in the matching
 * property. It returns false when a field is empty, fails to parse, or has an index past seven.
 * Until its field is parsed, each property keeps its default: null, 0 or DateTime.MinValue.
 * FullResponse then joins all eight values into one line.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;
    using System.Globalization;

    using SELVEREN.Common;
    using SELVEREN.Common.Logging;

    /// <summary>
    /// Command object for $JI commands.
    /// </summary>
    public class ReceiverInfoCommand : HemisphereAsciiCommand
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverInfoCommand"/> class.
        /// </summary>
        protected internal ReceiverInfoCommand()
            : base("JI", "$JI\r\n")
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the hardware version.
        /// </summary>
        public string HardwareVersion { get; private set; }

        /// <summary>
        /// Gets the fleet number.
        /// </summary>
        public int FleetNumber { get; private set; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the date of manufacturing.
        /// </summary>
        public DateTime ProductionDateCode { get; private set; }

        /// <summary>
        /// Gets the first day of the subscription.
        /// </summary>
        public DateTime SubscriptionBeginDate { get; private set; }

        /// <summary>
        /// Gets the last day of the subscription.
        /// </summary>
        public DateTime SubscriptionExpireDate { get; private set; }

        /// <summary>
        /// Gets the software version.
        /// </summary>
        public string SoftwareVersionNumber { get; private set; }

        /// <summary>
        /// Gets the DSP version.
        /// </summary>
        public string DspVersion { get; private set; }

        /// <summary>
        /// Gets the full response string.
        /// </summary>
        public string FullResponse
        {
            // The text is rebuilt on every read, so it always reflects the latest parsed values.
            get
            {
                // The {n:D} items use the long date pattern of the current culture, because no
                // format provider is passed; a date that was never parsed prints as
                // DateTime.MinValue.
                return string.Format(
                    "SerialNumber: {0}, FleetNumber: {1}, HardwareVersion: {2}, ProductionDateCode: {3:D}, SubscriptionBeginDate: {4:D}, SubscriptionExpireDate: {5:D}, SoftwareVersionNumber: {6}, DspVersion: {7}",
                    SerialNumber,
                    FleetNumber,
                    HardwareVersion,
                    ProductionDateCode,
                    SubscriptionBeginDate,
                    SubscriptionExpireDate,
                    SoftwareVersionNumber,
                    DspVersion);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overridden. Parses fields by index.
        /// </summary>
        protected override bool OnFieldParsed(string fieldData, int fieldIndex, ILogger logger)
        {
            // These are declared before the switch because all switch sections share one scope.
            int fleetNumber;
            DateTime productionDate;
            DateTime beginDate;
            DateTime expireDate;

            // The field order is fixed: 0 serial, 1 fleet, 2 hardware, 3 production date, 4 and 5
            // subscription dates, 6 software, 7 DSP.
            switch (fieldIndex)
            {
                case 0:
                    // The value is stored before the check, so an empty field still overwrites any
                    // earlier serial number.
                    SerialNumber = fieldData;
                    return !string.IsNullOrEmpty(SerialNumber);

                case 1:
                    // FleetNumber is set only on success; a bad field leaves the previous number
                    // in place.
                    if (SafeParse.TryParseInt32(fieldData, out fleetNumber))
                    {
                        FleetNumber = fleetNumber;
                        return true;
                    }

                    return false;

                case 2:
                    HardwareVersion = fieldData;
                    return !string.IsNullOrEmpty(HardwareVersion);

                case 3:
                    // This date must be exactly eight digits, day then month then four-digit year,
                    // with no separators.
                    if (SafeParse.TryParseDateTimeExact(fieldData, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out productionDate))
                    {
                        this.ProductionDateCode = productionDate;
                        return true;
                    }

                    return false;

                case 4:
                    // Unlike the production date, this one is month first with slashes, so
                    // swapping the two formats would misread day and month.
                    if (SafeParse.TryParseDateTimeExact(fieldData, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out beginDate))
                    {
                        this.SubscriptionBeginDate = beginDate;
                        return true;
                    }

                    return false;

                case 5:
                    // Uses the same month-first format as the begin date.
                    if (SafeParse.TryParseDateTimeExact(fieldData, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out expireDate))
                    {
                        this.SubscriptionExpireDate = expireDate;
                        return true;
                    }

                    return false;

                case 6:
                    // As with the serial number, an empty value is stored before false is
                    // returned.
                    SoftwareVersionNumber = fieldData;
                    return !string.IsNullOrEmpty(SoftwareVersionNumber);

                case 7:
                    DspVersion = fieldData;
                    return !string.IsNullOrEmpty(DspVersion);

                default:
                    // A reply with more than eight fields fails at the ninth.
                    return false;
            }
        }

        #endregion
    }
}
