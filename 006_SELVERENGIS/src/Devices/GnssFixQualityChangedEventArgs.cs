using System;

using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Devices
{
    /// <summary>
    /// Event arguments for the <see cref="GnssDevice.FixQualityChanged"/> event.
    /// </summary>
    public class GnssFixQualityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="GnssFixQualityChangedEventArgs"/> class.
        /// </summary>
        /// <param name="fixQuality">The new quality setting for the <see cref="GnssDevice"/>.</param>
        /// <param name="fixType">The new type setting for the <see cref="GnssDevice"/>.</param>
        public GnssFixQualityChangedEventArgs(FixQuality fixQuality, FixType fixType)
        {
            FixQuality = fixQuality;
            FixType = fixType;
        }

        /// <summary>
        /// Gets the new quality setting for the <see cref="GnssDevice"/>.
        /// </summary>
        public FixQuality FixQuality { get; private set; }

        /// <summary>
        /// Gets the new type setting for the <see cref="GnssDevice"/>.
        /// </summary>
        public FixType FixType { get; private set; }
    }
}
