namespace SELVEREN.GIS.Geometry
{
    using System.Collections.Generic;

    using SELVEREN.GIS;
    using SELVEREN.GIS.Geometry;
    using SELVEREN.GIS.Units;

    /// <summary>
    /// Polyline
    /// </summary>
    public class Polyline3D : IGeometry
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Polyline3D"/> class.
        /// </summary>
        /// <param name="points">The points.</param>
        public Polyline3D(IEnumerable<Point3D> points)
        {
            Points = (points != null ? new List<Point3D>(points) : new List<Point3D>());
        }

        #endregion

        /// <summary>
        /// Gets the type of the geometry.
        /// </summary>
        /// <value>The type of the geometry.</value>
        public virtual GeometryType GeometryType
        {
            get
            {
                return GeometryType.Line3D;
            }
        }

        /// <summary>
        /// Gets the length of the feature. 
        /// For polygon and multi polygon features the Length is the perimeter of the feature.
        /// For point and multi point features the Length is zero.
        /// For line and multi line features the Length is the length of all line segments.
        /// </summary>
        /// <value>The length of the geometry.</value>
        public GeoDistance Length
        {
            get
            {
                double length = 0;
                if (Points.Count > 1)
                {
                    //  Summarize the length between all the points
                    var current = Points[Points.Count - 1];
                    for (int i = Points.Count - 1; i > 0; i--)
                    {
                        length += current.DistanceTo(Points[i - 1]).Meters;
                        current = Points[i - 1];
                    }
                }
                return new GeoDistance(length);
            } 				
        }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <value>The points.</value>
        public IList<Point3D> Points { get; private set; }

        #region IGeometry Members

        public virtual string ToWKt()
        {
            return "LINESTRING Z " + Wkt.Coordinates(Points);
        }

        public virtual byte[] ToWkb()
        {
            return WkbFactory.GetWkbFromLine3D(this);
        }

        #endregion
    }
}
