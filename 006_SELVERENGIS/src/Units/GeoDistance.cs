namespace SELVEREN.GIS.Units
{
    using System;

    using SELVEREN.Common.Units;
    using SELVEREN.GIS.Geometry;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents a raw distance value.
    /// </summary>
    public struct GeoDistance
    {
        #region Constants

        /// <summary>
        /// Kilometers per meter conversion factor.
        /// </summary>
        public const double KILOMETERS_PER_METER = 0.001;

        /// <summary>
        /// Yards per meter conversion factor.
        /// </summary>
        public const double YARDS_PER_METER = 1.093613298337;

        /// <summary>
        /// Feet per meter conversion factor.
        /// </summary>
        public const double FEET_PER_METER = 3.2808399;

        /// <summary>
        /// Miles per meter conversion factor.
        /// </summary>
        public const double MILES_PER_METER = 0.000621371192;

        /// <summary>
        /// Nautical miles per meter conversion factor.
        /// </summary>
        public const double NAUTICAL_MILES_PER_METER = 0.000539956803;

        #endregion

        #region Fields

        /// <summary>
        /// Distance in meters.
        /// </summary>
        private double _meters;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoDistance"/> struct.
        /// </summary>
        /// <param name="meters">
        /// The distance in meters.
        /// </param>
        public GeoDistance(double meters)
        {
            _meters = meters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoDistance"/> struct.
        /// </summary>
        /// <param name="src">
        /// The source.
        /// </param>
        public GeoDistance(GeoDistance src)
        {
            _meters = src.Meters;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the distance in meters.
        /// </summary>
        public double Meters
        {
            get
            {
                return _meters;
            }

            set
            {
                _meters = value;
            }
        }

        /// <summary>
        /// Gets or sets the value in Kilometers.
        /// </summary>
        [JsonIgnore]
        public double Kilometers
        {
            get
            {
                return UnitConverter.ConvertValue(_meters, Unit.Meter, Unit.Kilometer);
            }

            set
            {
                _meters = UnitConverter.ConvertValue(value, Unit.Kilometer, Unit.Meter);
            }
        }

        /// <summary>
        /// Gets or sets the value in Feet.
        /// </summary>
        [JsonIgnore]
        public double Feet
        {
            get
            {
                return UnitConverter.ConvertValue(_meters, Unit.Meter, Unit.Feet);
            }

            set
            {
                _meters = UnitConverter.ConvertValue(value, Unit.Feet, Unit.Meter);
            }
        }

        /// <summary>
        /// Gets or sets the value in Yards.
        /// </summary>
        [JsonIgnore]
        public double Yards
        {
            get
            {
                return UnitConverter.ConvertValue(_meters, Unit.Meter, Unit.Yard);
            }

            set
            {
                _meters = UnitConverter.ConvertValue(value, Unit.Yard, Unit.Meter);
            }
        }

        /// <summary>
        /// Gets or sets the value in Miles.
        /// </summary>
        [JsonIgnore]
        public double Miles
        {
            get
            {
                return UnitConverter.ConvertValue(_meters, Unit.Meter, Unit.Mile);
            }

            set
            {
                _meters = UnitConverter.ConvertValue(value, Unit.Mile, Unit.Meter);
            }
        }

        /// <summary>
        /// Gets or sets the value in nautical miles.
        /// </summary>
        [JsonIgnore]
        public double NauticalMiles
        {
            get
            {
                return UnitConverter.ConvertValue(_meters, Unit.Meter, Unit.NauticalMile);
            }

            set
            {
                _meters = UnitConverter.ConvertValue(value, Unit.NauticalMile, Unit.Meter);
            }
        }
        #endregion

        #region Operators

        /// <summary>
        /// Udes + on Measurement values.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A Measurement value that is the sum of Meters.
        /// </returns>
        public static GeoDistance operator +(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._meters + d2.Meters);
        }

        /// <summary>
        /// Udes - on Measurement values.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A Measurement value that is the difference of Meters.
        /// </returns>
        public static GeoDistance operator -(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._meters - d2.Meters);
        }

        /// <summary>
        /// Udes * on Measurement values.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A Measurement value that is the product of Meters.
        /// </returns>
        public static GeoDistance operator *(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._meters * d2.Meters);
        }

        /// <summary>
        /// Udes / on Measurement values.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A Measurement value that is the quotient of Meters.
        /// </returns>
        public static GeoDistance operator /(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._meters / d2.Meters);
        }

        /// <summary>
        /// Less-than comparison operator for measurements.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> indicating whether the meters value for the left
        ///     measurement is less than the right measurement.
        /// </returns>
        public static bool operator <(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters < d2.Meters;
        }

        /// <summary>
        /// More-than comparison operator for measurements.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> indicating whether the meters value for the left
        ///     measurement is greater than the right measurement.
        /// </returns>
        public static bool operator >(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters > d2.Meters;
        }

        /// <summary>
        /// Less-than or equals comparison operator for measurements.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> indicating whether the meters value for the left
        ///     measurement is less than or equal to the meters value for the right measurement.
        /// </returns>
        public static bool operator <=(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters <= d2.Meters;
        }

        /// <summary>
        /// Greater-than or equals comparison operator for measurements.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> indicating whether the meters value for the left
        ///     measurement is greater than or equal to the meters value for the right measurement.
        /// </returns>
        public static bool operator >=(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters >= d2.Meters;
        }

        /// <summary>
        /// Equals comparison operator for measurements.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> indicating whether the meters value for the left
        ///     measurement is equal to the meters value for the right measurement
        ///     withing double.Epsilon precision.
        /// </returns>
        public static bool operator ==(GeoDistance d1, GeoDistance d2)
        {
            return Math.Abs(d1.Meters - d2.Meters) < double.Epsilon;
        }

        /// <summary>
        /// Not equals comparison operator for measurements.
        /// </summary>
        /// <param name="d1">
        /// The left measurement.
        /// </param>
        /// <param name="d2">
        /// The right measurement.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> indicating whether the meters value for the left
        ///     measurement is not equal to the meters value for the right measurement
        ///     withing double.Epsilon precision.
        /// </returns>
        public static bool operator !=(GeoDistance d1, GeoDistance d2)
        {
            return Math.Abs(d1.Meters - d2.Meters) > double.Epsilon;
        }
        #endregion

        /// <summary>
        /// Gets the distance between two points.
        /// </summary>
        /// <param name="p1">
        /// The first measurement.
        /// </param>
        /// <param name="p2">
        /// The second measurement.
        /// </param>
        /// <returns>
        /// The great circle distance between the two points.
        /// </returns>
        public static GeoDistance PointDistance(Point2D p1, Point2D p2)
        {
            return new GeoDistance(GreatCircle.GetDistance(p1, p2));
        }

        /// <summary>
        /// Gets the hash code for this struct.
        /// </summary>
        /// <returns>
        /// The hascode for the Meters value.
        /// </returns>
        public override int GetHashCode()
        {
            return _meters.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current
        /// <see cref="GeoDistance"/>.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="object"/> to compare with the current <see cref="GeoDistance"/>.
        /// </param>
        /// <returns>
        /// true if the specified <see cref="object"/> is equal to the current
        /// <see cref="GeoDistance"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is GeoDistance)
            {
                return Math.Abs(Meters - ((GeoDistance)obj).Meters) < double.Epsilon;
            }

            return base.Equals(obj);
        }
        
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="GeoDistance"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="GeoDistance"/>.
        /// </returns>
        public override string ToString()
        {
            if (_meters < 1000)
            {
                return string.Format("{0} m", this.Meters);
            }

            return string.Format("{0} km", this.Kilometers);
        }
    }
}
