namespace SELVEREN.GIS.Devices.Hemisphere
{
    using SELVEREN.GIS.Devices.Configurations;

    /// <summary>
    /// The baud rate parameter.
    /// </summary>
#if PUBLIC
    public
#else
    internal
#endif
    class BaudRateParameter : EnumPickListConfigurationParameter<BaudRate>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaudRateParameter" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public BaudRateParameter(ReceiverConfiguration parent) : base(parent)
        {
        }

        /// <summary>
        /// Determines whether the specified value is eligible for this parameter
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="enumValue">The enum value</param>
        /// <returns></returns>
        protected override bool IsEligible(PickListItem value, BaudRate enumValue)
        {
            if (enumValue == BaudRate.Unspecified)
            {
                return false;
            }

            if (enumValue == BaudRate.B4800)
            {
                return false;
            }

            return base.IsEligible(value, enumValue);
        }

        /// <summary>
        /// Gets the display value.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        protected override string GetDisplayValue(BaudRate type)
        {
            return ((int)type).ToString();
        }
    }
}
