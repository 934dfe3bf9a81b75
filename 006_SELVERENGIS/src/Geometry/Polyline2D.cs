/*
 * Holds a 2D line as an ordered list of points and renders it as WKT LINESTRING text or as WKB
 * bytes through shared helpers.
 */
using System.Collections.Generic;

namespace SELVEREN.GIS.Geometry
{
    public class Polyline2D : IGeometry
    {
        public Polyline2D(IEnumerable<Point2D> points)
        {
            // The points are copied, so later changes to the source sequence do not alter this
            // line.
            Points = new List<Point2D>(points);
        }

        public virtual GeometryType GeometryType
        {
            get { return GeometryType.Line2D; }
        }

        public IList<Point2D> Points { get; private set; }

        public virtual string ToWKt()
        {
            return "LINESTRING " + Wkt.Coordinates(Points);
        }

        public virtual byte[] ToWkb()
        {
            return WkbFactory.GetWkbFromLine2D(this);
        }
    }
}
