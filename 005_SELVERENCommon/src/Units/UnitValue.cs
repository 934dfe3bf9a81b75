using System;
using System.Text;

namespace SELVEREN.Common.Units
{
    /// <summary>
    /// Represents a value with a unit.
    /// </summary>
    public struct UnitValue : IEquatable<UnitValue>
    {
        /// <summary>
        /// The smallest allowable value.
        /// </summary>
        public static Decimal CloseEnough = .00000000000008M;

        private readonly Unit _units;
        private readonly Object _value;

        /// <summary>
        /// The smallest allowable value in double form.
        /// </summary>
        public static Double Epsilon
        {
            get { return Convert.ToDouble(CloseEnough); }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="UnitValue"/> struct.
        /// </summary>
        /// <param name="value">The value of the value.</param>
        /// <param name="units">The units of the value.</param>
        public UnitValue(Object value, Unit units)
            : this()
        {
            _value = value;
            _units = units;
        }

        /// <summary>
        /// Gets the units.
        /// </summary>
        public Unit Units
        {
            get { return _units; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public Object Value
        {
            get { return _value; }
        }

        #region IEquatable<UnitValue> Members

        /// <summary>
        /// Indicates whether the current object is equal to another object of 
        /// the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the other parameter; 
        /// otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(UnitValue other)
        {
            //test for structural equality
            bool areEqual = Equals(_value, other._value) && Equals(_units, other._units);
            if (areEqual)
            {
                return true;
            }

            //if the units are the same, it's a straight comparison
            if (other._units == _units)
            {
                return TryCompareSameType(this, other);
            }

            //if it CANNOT convert, don't equal.
            if (_units == null || other._units == null || false == _units.CanConvert(other._units))
            {
                return false;
            }

            //noew test for the converted values.
            try
            {
                UnitValue converted = other.ConvertTo(Units);
                if (converted.Value == null)
                {
                    return Value == null;
                }

                return TryCompareSameType(this, converted);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts the value to Double.
        /// </summary>
        public Double ToDouble()
        {
            return Convert.ToDouble(Value);
        }

        /// <summary>
        /// Converts the value to decimal.
        /// </summary>
        public Decimal ToDecimal()
        {
            return Convert.ToDecimal(Value);
        }

        private static Boolean TryCompareSameType(UnitValue first, UnitValue other)
        {
            Object firstValue = first._value;
            Object otherValue = other._value;

            if (firstValue != null && otherValue != null)
            {
                Type firstType = firstValue.GetType();
                Type otherType = otherValue.GetType();

                //don't return true if they are the same type, because we do a close enough below
                if (firstType != otherType)
                {
                  try
                  {
                    Decimal d1 = Convert.ToDecimal(firstValue);
                    Decimal d2 = Convert.ToDecimal(otherValue);
                    if (d1 == d2)
                    {
                      return true;
                    }

                    if (Math.Abs(d1 - d2) < CloseEnough)
                    {
                      return true;
                    }

                    return false;
                  }
                  catch
                  {
                    return false;
                  }
                }

                //same types now
                if (firstValue.Equals(otherValue))
                {
                    return true;
                }

                if (firstValue is Double)
                {
                    return Math.Abs((Double) firstValue - (Double) otherValue) < Epsilon;
                }
                if (firstValue is Decimal)
                {
                    return Math.Abs((Decimal) firstValue - (Decimal) otherValue) < CloseEnough;
                }
            }
            else if (firstValue == null && otherValue == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns if the value can be converted into the specified units.
        /// </summary>
        /// <param name="units">The desired units</param>
        /// <returns>Returns true if the units can be converted into the 
        /// specified units, otherwise false.</returns>
        public Boolean CanConvertTo(Unit units)
        {
            return units.CanConvert(Units);
        }

        /// <summary>
        /// Converts the value to the specified unit.
        /// </summary>
        /// <param name="units">The desired units.</param>
        /// <returns>Returns the new unit value.</returns>
        public UnitValue ConvertTo(Unit units)
        {
            Object converted = units.Convert(_value, _units);

            return new UnitValue(converted, units);
        }

        #region Overriden Methods

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <returns>
        /// true if <paramref name="obj"/> and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        /// <param name="obj">Another object to compare to. </param><filterpriority>2</filterpriority>
        public override Boolean Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is UnitValue && Equals((UnitValue) obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override Int32 GetHashCode()
        {
            unchecked
            {
                return ((_units != null ? _units.GetHashCode() : 0)*397) ^ (_value != null ? _value.GetHashCode() : 0);
            }
        }

        #endregion

        #region Static Equality Override Operators

        public static Boolean operator ==(UnitValue left, UnitValue right)
        {
            return left.Equals(right);
        }

        public static Boolean operator !=(UnitValue left, UnitValue right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Overridden.  Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override String ToString()
        {
            return String.Format("{0}{1}", _value, _units != null ? _units.ToShortString() : String.Empty);
        }


        #endregion

        #endregion
    }
}
