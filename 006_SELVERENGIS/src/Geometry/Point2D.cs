/*
 * A geographic point: X is the longitude and Y the latitude, in degrees. A point made with the
 * parameterless constructor has NaN coordinates, which callers read as "no position".
 */
namespace SELVEREN.GIS.Geometry
{
    using System;

    public class Point2D : IGeometry
    {
        public Point2D() : this(double.NaN, double.NaN)
        {
        }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Gets or sets the longitude in degrees.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the latitude in degrees.
        /// </summary>
        public double Y { get; set; }

        public virtual GeometryType GeometryType
        {
            get { return GeometryType.Point2D; }
        }

        public virtual string ToWKt()
        {
            return "POINT " + Wkt.Coordinates(new[] { this });
        }

        public virtual byte[] ToWkb()
        {
            return WkbFactory.GetWkbFromPoint2D(this);
        }

        protected bool Equals(Point2D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Point2D)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X.GetHashCode() * 397) ^ Y.GetHashCode();
            }
        }
    }
}
