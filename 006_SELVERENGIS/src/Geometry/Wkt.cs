/*
 * Writes the coordinate lists of well-known text: "(x y, x y)" or, for 3D points, "(x y z, ...)",
 * with the invariant culture.
 */
namespace SELVEREN.GIS.Geometry
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal static class Wkt
    {
        public static string Coordinates(IEnumerable<Point2D> points)
        {
            return "(" + string.Join(", ", points.Select(p => p is Point3D p3
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.X, p.Y, p3.Z)
                : string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.X, p.Y))) + ")";
        }

        public static string Rings(IEnumerable<IEnumerable<Point2D>> rings)
        {
            return "(" + string.Join(", ", rings.Select(Coordinates)) + ")";
        }
    }
}
