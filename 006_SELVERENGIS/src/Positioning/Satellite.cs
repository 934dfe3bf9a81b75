namespace SELVEREN.GIS.Positioning
{
    using System;
    using System.Text;

    /// <summary>
    /// Defines the <see cref="Satellite"/> class.
    /// </summary>
    public sealed class Satellite
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Satellite"/> class.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="elevation">
        /// The elevation.
        /// </param>
        /// <param name="azimuth">
        /// The azimuth.
        /// </param>
        /// <param name="snr">
        /// The snr.
        /// </param>
        public Satellite(int id, int elevation, int azimuth, int snr)
        {
            Id = id;
            Elevation = elevation;
            Azimuth = azimuth;
            SignalToNoiseRatio = snr;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the azimuth.
        /// </summary>
        public int Azimuth { get; private set; }

        /// <summary>
        /// Gets the elevation.
        /// </summary>
        public int Elevation { get; private set; }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the signal to noise ratio.
        /// </summary>
        public int SignalToNoiseRatio { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [used in fix].
        /// </summary>
        public bool? UsedInFix { get; internal set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        private bool Equals(Satellite other)
        {
            return Id == other.Id;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Satellite && Equals((Satellite)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return Id;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="Satellite"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="Satellite"/>.
        /// </returns>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append("ID: " + Id).Append(Environment.NewLine);
            builder.Append(" Elevation: " + Elevation).Append(Environment.NewLine);
            builder.Append(" Azimuth: " + Azimuth).Append(Environment.NewLine);
            builder.Append(" SNR: " + SignalToNoiseRatio).Append(Environment.NewLine);
            builder.Append(" Is In Use: " + UsedInFix).Append(Environment.NewLine);

            return builder.ToString();
        }

        public int GetPlotXOffset(double radiusMultiplier)
        {
            var offset = (90 - this.Elevation) * radiusMultiplier;

            return (int)(offset * Math.Sin(this.Azimuth * (Math.PI / 180)));
        }

        public int GetPlotYOffset(double radiusMultiplier)
        {
            var offset = (90 - this.Elevation) * radiusMultiplier;

            var value = (int)(offset * Math.Cos(this.Azimuth * (Math.PI / 180)));

            value = -value;
            return value;
        }
        #endregion
    }
}
