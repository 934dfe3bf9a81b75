/*
 * Polygon2D stores one or more rings of points, serializes them to WKT and WKB, and tests whether
 * a point lies inside. Contains runs one even-odd ray-crossing count across every ring together.
 * Because of that, a point inside an inner ring flips back to outside.
 */
namespace SELVEREN.GIS.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SELVEREN.GIS;

    /// <summary>
    /// Polygon2D
    /// </summary>
    public class Polygon2D : IGeometry
    {
        public Polygon2D(IList<Point2D> ring)
        {
            // The caller's list is kept by reference, not copied.
            Rings = new List<IList<Point2D>> { ring };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Polygon2D"/> class.
        /// </summary>
        public Polygon2D(IList<IList<Point2D>> rings)
        {
            // A null argument is stored as is, and Contains then returns false.
            Rings = rings;
        }

        /// <summary>
        /// Gets the rings.
        /// </summary>
        public IList<IList<Point2D>> Rings { get; private set; }

        #region Implementation of IGeometry
        /// <summary>
        /// Gets the type of the geometry.
        /// </summary>
        /// <value>The type of the geometry.</value>
        public GeometryType GeometryType
        {
            get
            {
                return GeometryType.Polygon2D;
            }
        }

        public virtual string ToWKt()
        {
            return "POLYGON " + Wkt.Rings(Rings);
        }

        public virtual byte[] ToWkb()
        {
            return WkbFactory.GetWkbFromPolygon2D(this);
        }

        #endregion

        public bool Contains(Point2D point)
        {
            if (Rings == null || (Rings.Count == 0))
            {
                return false;
            }
            var x = point.X;
            var y = point.Y;
            var result = false;
            var onBorder = 0;
            foreach (var ring in Rings)
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                // The strict comparisons keep a vertex lying exactly on y from being counted
                // twice. They also skip horizontal edges, which keeps the division below from
                // hitting zero.
                if (((ring[i].Y > y) != (ring[j].Y > y)))
                {
                    // For an edge from (0,0) to (4,8) and y=2: x0 = 4*2/8 + 0 = 1.
                    var x0 = (ring[j].X - ring[i].X) * (y - ring[i].Y) / (ring[j].Y - ring[i].Y) + ring[i].X;
                    if (Math.Abs(x0 - x) < 1e-10)
                    {
                        //точка на границе
                        onBorder++;
                        continue;
                    }
                    // Each crossing to the right of the point flips parity, so an odd total means
                    // inside.
                    if (x < x0)
                    {
                        result = !result;
                    }
                }
            }
            // A border hit counts as inside even when the parity says outside.
            if (!result && onBorder > 0)
            {
                return true;
            }
            return result;
        }
    }
}
