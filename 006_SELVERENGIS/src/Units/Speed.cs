/*
 * Stores a speed as one double in meters per second and exposes other units by calling
 * UnitConverter on every get and set. Only MetersPerSecond is serialized, because the other unit
 * properties carry XmlIgnore and JsonIgnore, so a round trip carries just the base value. The
 * arithmetic and comparison operators, Equals and GetHashCode all work on that same stored value.
 */
using System;
using System.Xml.Serialization;
using SELVEREN.Common.Units;
using Newtonsoft.Json;

namespace SELVEREN.GIS.Units
{
    /// <summary>
    /// Wrap speed.  Units must be specified.
    /// </summary>
    public struct Speed
    {
        /// <summary>
        /// This is the only state. Every unit property reads or writes it, so setting Knots and
        /// then reading MetersPerSecond returns the converted figure.
        /// </summary>
        private double _ms;

        /// <summary>
        /// Copy construct
        /// </summary>
        /// <param name="src"></param>
        public Speed(Speed src)
        {
            _ms = src._ms;
        }

        /// <summary>
        /// Speed in m/s
        /// </summary>
        /// <param name="metersPerSecond"></param>
        public Speed(double? metersPerSecond)
        {
            // A null argument gives a speed of zero rather than an error.
            _ms = metersPerSecond.HasValue ? metersPerSecond.Value : 0;
        }

        /// <summary>
        /// Speed in kilometers per hour.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public double KilometersPerHour
        {
            get { return UnitConverter.ConvertValue(_ms, Unit.MetersPerSecond, Unit.KilometersPerHour); }
            // The setter converts into meters per second, so assigning 36 km/h stores 10 m/s.
            set { _ms = UnitConverter.ConvertValue(value, Unit.KilometersPerHour, Unit.MetersPerSecond); }
        }

        /// <summary>
        /// Speed in meters per second
        /// </summary>
        public double MetersPerSecond
        {
            get { return _ms; }
            set { _ms = value; }
        }

        /// <summary>
        /// Speed in feet per second
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public double FeetPerSecond
        {
            get { return UnitConverter.ConvertValue(_ms, Unit.MetersPerSecond, Unit.FeetPerSecond); }
            set { _ms = UnitConverter.ConvertValue(value, Unit.FeetPerSecond, Unit.MetersPerSecond); }
        }

        /// <summary>
        /// Speed in miles per hour
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public double MilesPerHour
        {
            get { return UnitConverter.ConvertValue(_ms, Unit.MetersPerSecond, Unit.MilesPerHour); }
            set { _ms = UnitConverter.ConvertValue(value, Unit.MilesPerHour, Unit.MetersPerSecond); }
        }

        /// <summary>
        /// Speed in knots (nautical miles per hour)
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public double Knots
        {
            get { return UnitConverter.ConvertValue(_ms, Unit.MetersPerSecond, Unit.Knots); }
            set { _ms = UnitConverter.ConvertValue(value, Unit.Knots, Unit.MetersPerSecond); }
        }

        #region " Operators "

        public static Speed operator +(Speed d1, Speed d2)
        {
            return new Speed(d1.MetersPerSecond + d2.MetersPerSecond);
        }

        public static Speed operator -(Speed d1, Speed d2)
        {
            return new Speed(d1.MetersPerSecond - d2.MetersPerSecond);
        }

        /// <summary>
        /// Multiplication and division also return a Speed built from the product or quotient of
        /// the raw meters-per-second values. For example, 2 m/s times 3 m/s gives a Speed of 6 m/s.
        /// </summary>
        public static Speed operator *(Speed d1, Speed d2)
        {
            return new Speed(d1.MetersPerSecond*d2.MetersPerSecond);
        }

        public static Speed operator /(Speed d1, Speed d2)
        {
            // Double arithmetic is used, so dividing by a zero speed gives infinity or NaN instead
            // of throwing.
            return new Speed(d1.MetersPerSecond/d2.MetersPerSecond);
        }

        public static bool operator <(Speed d1, Speed d2)
        {
            return d1._ms < d2._ms;
        }

        public static bool operator >(Speed d1, Speed d2)
        {
            return d1._ms > d2._ms;
        }

        public static bool operator <=(Speed d1, Speed d2)
        {
            return d1._ms <= d2._ms;
        }

        public static bool operator >=(Speed d1, Speed d2)
        {
            return d1._ms >= d2._ms;
        }

        public static bool operator ==(Speed d1, Speed d2)
        {
            // The comparison is an exact double comparison. Values that differ only by conversion
            // rounding compare unequal, and a NaN speed is unequal to itself.
            return d1._ms == d2._ms;
        }

        public static bool operator !=(Speed d1, Speed d2)
        {
            return d1._ms != d2._ms;
        }

        #endregion

        #region " Overrides "

        public override int GetHashCode()
        {
            // Hashing the raw field keeps the hash consistent with == and Equals, which both
            // compare that field.
            return _ms.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is Speed)
            {
                return _ms == ((Speed) obj)._ms;
            }
            // An argument that is not a Speed goes to the base value-type comparison, which
            // returns false for a different type or null.
            return base.Equals(obj);
        }

        public override string ToString()
        {
            // Speeds above 5 m/s are printed in km/h and the rest in m/s. For example, 10 m/s
            // prints as about 36 km/h, while 4 m/s prints as 4 m/s.
            if (_ms > 5)
            {
                return string.Format("{0} km/h", KilometersPerHour);
            }
            return string.Format("{0} m/s", MetersPerSecond);
        }

        /// <summary>
        /// Return the value in the unit specified.
        /// </summary>
        /// <returns></returns>
        public double ToUnit(Unit to)
        {
            // Checks the requested unit against each supported speed unit in turn and returns the
            // matching property. Any other unit throws InvalidOperationException.
            if (to.Equals(Unit.KilometersPerHour))
            {
                return KilometersPerHour;
            }
            if (to.Equals(Unit.MilesPerHour))
            {
                return MilesPerHour;
            }
            if (to.Equals(Unit.FeetPerSecond))
            {
                return FeetPerSecond;
            }
            if(to.Equals(Unit.MetersPerSecond))
            {
                return MetersPerSecond;
            }
            if (to.Equals(Unit.Knots))
            {
                return Knots;
            }
            throw new InvalidOperationException("Invalid unit for speed");
        }
        #endregion
    }
}
