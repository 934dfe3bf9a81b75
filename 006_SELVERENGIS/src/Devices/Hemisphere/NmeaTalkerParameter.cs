namespace SELVEREN.GIS.Devices.Hemisphere
{
    using System;

    using SELVEREN.GIS.Devices.Configurations;
    using SELVEREN.GIS.Nmea;

    /// <summary>
    /// Represents a NMEA Talker Id parameter.
    /// </summary>
    public class NmeaTalkerParameter : CheckboxConfigurationParameter
    {
        #region Fields

        /// <summary>
        /// The value for the talker.
        /// </summary>
        private readonly NmeaTalker _value;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NmeaTalkerParameter"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent configuration that handles the configuration request.
        /// </param>
        /// <param name="value">
        /// The value of the talker parameter.
        /// </param>
        public NmeaTalkerParameter(ReceiverConfiguration parent, NmeaTalker value)
            : base(parent)
        {
            this._value = value;

            switch (this._value)
            {
                case NmeaTalker.Gp:
                    DisplayName = "GPS";
                    Description = "Sets the “GP” Talker ID prefix in any enabled NMEA strings";
                    break;
                case NmeaTalker.Gn:
                    DisplayName = "GNSS";
                    break;
                case NmeaTalker.Gl:
                    DisplayName = "GLONASS";
                    Description =
                        "Selecting this ensures the GLONASS constellation is active.  Sets the “GL” or “GN” Talker ID prefix in any enabled and compatible NMEA strings for GLONASS-enabled receivers";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the talker value.
        /// </summary>
        public NmeaTalker Value
        {
            get
            {
                return this._value;
            }
        }

        #endregion
    }
}
