namespace SELVEREN.GIS.Positioning
{
    using System;

    /// <summary>
    /// Error related description of global navigate satellite system
    /// </summary>
    [Serializable]
    public class GnssErrorSourceSettings : IEquatable<GnssErrorSourceSettings>
    {
        private double _ephemerisErrors;
        private double _uere;
        private double _ionosphericEffect;
        private double _multipathDistortion;
        private double _receiverNoise;
        private double _satelliteClockErrors;
        private double _troposphericEffects;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GnssErrorSourceSettings"/> class.
        /// </summary>
        public GnssErrorSourceSettings()
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the ephemeris errors value in meters.
        /// </summary>
        public double EphemerisErrors
        {
            get
            {
                return _ephemerisErrors;
            }
            set
            {
                _ephemerisErrors = value;
                CalculateError();
            }
        }

        /// <summary>
        /// Gets the User Equivalent Range Error. Calculated by model.
        /// </summary>
        public double UERE
        {
            get { return _uere; }
        }

        /// <summary>
        /// Gets or sets the Ionospheric effect.
        /// </summary>
        public double IonosphericEffect
        {
            get
            {
                return _ionosphericEffect;

            }
            set
            {
                _ionosphericEffect = value;
                CalculateError();
            }
        }

        /// <summary>
        /// Gets or sets the Multipath distortion value in meters.
        /// </summary>
        public double MultipathDistortion
        {
            get
            {
                return _multipathDistortion;
            }
            set
            {
                _multipathDistortion = value;
                CalculateError();
            }
        }

        /// <summary>
        /// Gets or sets the receiver noise value in meters.
        /// </summary>
        public double ReceiverNoise
        {
            get { return _receiverNoise; }
            set
            {
                _receiverNoise = value;
                CalculateError();
            }
        }

        /// <summary>
        /// Gets or sets the satellite clock errors value in meters.
        /// </summary>
        public double SatelliteClockErrors
        {
            get
            {
                return _satelliteClockErrors;
            }
            set
            {
                _satelliteClockErrors = value;
                CalculateError();
            }
        }

        /// <summary>
        /// Gets or sets the tropospheric effects value in meters.
        /// </summary>
        public double TroposphericEffects
        {
            get { return _troposphericEffects; }
            set
            {
                _troposphericEffects = value;
                CalculateError();
            }
        }
        #endregion

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(GnssErrorSourceSettings other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return (_ephemerisErrors.Equals(other._ephemerisErrors)
                    && _uere.Equals(other._uere)
                    && _ionosphericEffect.Equals(other._ionosphericEffect)
                    && _multipathDistortion.Equals(other._multipathDistortion)
                    && _receiverNoise.Equals(other._receiverNoise)
                    && _satelliteClockErrors.Equals(other._satelliteClockErrors)
                    && _troposphericEffects.Equals(other._troposphericEffects));
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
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
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((GnssErrorSourceSettings)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _ephemerisErrors.GetHashCode();
                hashCode = (hashCode * 397) ^ _uere.GetHashCode();
                hashCode = (hashCode * 397) ^ _ionosphericEffect.GetHashCode();
                hashCode = (hashCode * 397) ^ _multipathDistortion.GetHashCode();
                hashCode = (hashCode * 397) ^ _receiverNoise.GetHashCode();
                hashCode = (hashCode * 397) ^ _satelliteClockErrors.GetHashCode();
                hashCode = (hashCode * 397) ^ _troposphericEffects.GetHashCode();

                return hashCode;
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(GnssErrorSourceSettings left, GnssErrorSourceSettings right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(GnssErrorSourceSettings left, GnssErrorSourceSettings right)
        {
            return !Equals(left, right);
        }


        private void CalculateError()
        {
            //  These are errors from different possible sources,
            //  that can occur while satellite positioning.
            double result;
            result = Math.Pow(_ionosphericEffect, 2);
            result = result + Math.Pow(_troposphericEffects, 2);
            result = result + Math.Pow(_ephemerisErrors, 2);
            result = result + Math.Pow(_satelliteClockErrors, 2);
            result = result + Math.Pow(_multipathDistortion, 2);
            result = result + Math.Pow(_receiverNoise, 2);
            //  Gets the root value of the sum
            _uere = Math.Sqrt(result);
        }
    }
}
