/*
 * A geographic point with an altitude Z in meters beside its longitude X and latitude Y.
 */
namespace SELVEREN.GIS.Geometry
{
    using SELVEREN.GIS.Units;

    public class Point3D : Point2D
    {
        public Point3D()
        {
        }

        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        /// <summary>
        /// Gets or sets the altitude in meters.
        /// </summary>
        public double Z { get; set; }

        public override GeometryType GeometryType
        {
            get { return GeometryType.Point3D; }
        }

        /// <summary>
        /// Gets the great-circle distance over the ground to another point; altitudes are ignored.
        /// </summary>
        public GeoDistance DistanceTo(Point3D other)
        {
            return GreatCircle.GetDistance(this, other);
        }

        public override string ToWKt()
        {
            return "POINT Z " + Wkt.Coordinates(new[] { this });
        }

        public override byte[] ToWkb()
        {
            return WkbFactory.GetWkbFromPoint3D(this);
        }

        protected bool Equals(Point3D other)
        {
            return base.Equals(other) && Z.Equals(other.Z);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && Z.Equals(((Point3D)obj).Z);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ Z.GetHashCode();
            }
        }
    }
}
