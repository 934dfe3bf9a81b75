/*
 * An angle in degrees, as GlobalCoordinates and GreatCircle use it for latitudes, longitudes and
 * bearings.
 */
using System;
using System.Globalization;

namespace SELVEREN.GIS.Geometry.Geodesy
{
    /// <summary>
    /// Holds degrees exactly as given, with no wrapping or clamping, so 370 and 10 are different
    /// angles that compare, test equal and hash as different values.
    /// </summary>
    [Serializable]
    public struct Angle : IComparable<Angle>
    {
        public static readonly Angle Zero = new Angle(0);

        private readonly double _degrees;

        public Angle(double degrees)
        {
            _degrees = degrees;
        }

        public double Degrees
        {
            get { return _degrees; }
        }

        /// <summary>
        /// Worked out on every read; 180 degrees gives Math.PI.
        /// </summary>
        public double Radians
        {
            get { return _degrees * Math.PI / 180; }
        }

        public Angle Abs()
        {
            return new Angle(Math.Abs(_degrees));
        }

        /// <summary>
        /// Orders by raw degrees, so 359 sorts after 1 even though the two are 2 degrees apart on
        /// the circle.
        /// </summary>
        public int CompareTo(Angle other)
        {
            return _degrees.CompareTo(other._degrees);
        }

        /// <summary>
        /// double.Equals treats NaN as equal to NaN, but the == operator below never does, because
        /// IEEE comparison makes NaN unequal to itself; both treat 0 and -0 as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Angle && ((Angle)obj)._degrees.Equals(_degrees);
        }

        public override int GetHashCode()
        {
            return _degrees.GetHashCode();
        }

        public override string ToString()
        {
            return _degrees.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With a NaN operand every operator here returns false except !=.
        /// </summary>
        public static bool operator ==(Angle left, Angle right) { return left._degrees == right._degrees; }
        public static bool operator !=(Angle left, Angle right) { return left._degrees != right._degrees; }
        public static bool operator <(Angle left, Angle right) { return left._degrees < right._degrees; }
        public static bool operator >(Angle left, Angle right) { return left._degrees > right._degrees; }
        public static bool operator <=(Angle left, Angle right) { return left._degrees <= right._degrees; }
        public static bool operator >=(Angle left, Angle right) { return left._degrees >= right._degrees; }
    }
}
