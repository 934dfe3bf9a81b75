/*
 * Writes points, polylines and polygons in 2D and 3D to WKB and WKT and reads them back. It checks
 * that the readers reject WKB of the wrong type, wrong dimension, short length or null input. It
 * also tests point-in-polygon, including boundary points and holes, and equality of points without
 * a position.
 */
extern alias lib;
using System;
using System.Linq;
using lib::SELVEREN.GIS.Geometry;
using Xunit;

namespace SELVEREN.Tests.Part006
{
    public class Geometry006
    {
        /// <summary>
        /// BitConverter uses host byte order, so reversing the bytes gives big-endian only on a
        /// little-endian host.
        /// </summary>
        static byte[] BigEndian(double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// A closed ring of five points, with the first corner repeated at the end.
        /// </summary>
        static Point2D[] Square(double side) => new[] { new Point2D(0, 0), new Point2D(side, 0), new Point2D(side, side), new Point2D(0, side), new Point2D(0, 0) };

        [Fact]
        public void WritesAndReadsWkbAndWkt()
        {
            var point = new Point3D(11.5166667, 48.1173, 545.4);
            byte[] wkb = point.ToWkb();
            // 29 bytes = 1 byte-order byte + 4 type bytes + 3 coordinates × 8 bytes.
            Assert.Equal(29, wkb.Length);
            // Byte-order byte 1 means little-endian. E9 03 00 00 is type 1001, Point Z.
            Assert.Equal(new byte[] { 1, 0xE9, 3, 0, 0 }, wkb.Take(5));
            Assert.Equal(point, WkbFactory.GetPoint3DFromWkb(wkb));
            Assert.Equal("POINT Z (11.5166667 48.1173 545.4)", point.ToWKt());

            // The same point written big-endian.
            var bigEndian = new byte[] { 0, 0, 0, 3, 0xE9 }.Concat(new[] { point.X, point.Y, point.Z }.SelectMany(BigEndian)).ToArray();
            Assert.Equal(point, WkbFactory.GetPoint3DFromWkb(bigEndian));

            // Take(3) keeps three corners, giving an open line rather than a ring.
            var line = new Polyline2D(Square(10).Take(3));
            Assert.Equal(new[] { 10.0, 10 }, WkbFactory.GetLine2DFromWkb(line.ToWkb()).Points.Last().AsXY());
            Assert.Equal("LINESTRING (0 0, 10 0, 10 10)", line.ToWKt());
            var line3D = new Polyline3D(new[] { new Point3D(0, 0, 1), new Point3D(1, 0, 2) });
            Assert.Equal(2, WkbFactory.GetLine3DFromWkb(line3D.ToWkb()).Points.Last().Z);
            // A one-degree step along the equator. The change of Z from 1 to 2 does not show at
            // this precision.
            Assert.Equal(111319.49, line3D.Length.Meters, 2);

            var polygon = new Polygon2D(Square(10));
            Assert.Equal(new[] { 10.0, 0 }, WkbFactory.GetPolygon2DFromWkb(polygon.ToWkb()).Rings[0][1].AsXY());
            Assert.Equal("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", polygon.ToWKt());

            var polygon3D = new Polygon3D(Square(10).Select(p => new Point3D(p.X, p.Y, 5)).ToList());
            byte[] polygon3DWkb = polygon3D.ToWkb();
            // The type integer sits after the single byte-order byte. 1003 is Polygon Z.
            Assert.Equal(1003, BitConverter.ToInt32(polygon3DWkb, 1));
            Assert.Equal(new Point3D(10, 0, 5), WkbFactory.GetPolygon3DFromWkb(polygon3DWkb).Rings[0][1]);
            Assert.StartsWith("POLYGON Z ((0 0 5, 10 0 5,", polygon3D.ToWKt());
        }

        [Fact]
        public void RejectsWkbOfAnotherTypeOrLength()
        {
            // The 2D polygon reader refuses 3D polygon WKB, and the next line checks the 3D reader
            // refusing 2D WKB. Both throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => WkbFactory.GetPolygon2DFromWkb(new Polygon3D(Square(1).Select(p => new Point3D(p.X, p.Y, 0)).ToList()).ToWkb()));
            Assert.Throws<InvalidOperationException>(() => WkbFactory.GetPolygon3DFromWkb(new Polygon2D(Square(1)).ToWkb()));
            // Type code 2 is a LineString, which the point reader refuses.
            Assert.Throws<InvalidOperationException>(() => WkbFactory.GetPoint2DFromWkb(new byte[] { 1, 2, 0, 0, 0 }.Concat(new byte[16]).ToArray()));
            Assert.Throws<ArgumentException>(() => WkbFactory.GetPoint3DFromWkb(new Point2D(1, 2).ToWkb()));
            // Cut to 20 bytes, so the line data is incomplete.
            byte[] shortLine = new Polyline2D(Square(1)).ToWkb().Take(20).ToArray();
            Assert.Throws<ArgumentException>(() => WkbFactory.GetLine2DFromWkb(shortLine));
            Assert.Throws<ArgumentNullException>(() => WkbFactory.GetLine3DFromWkb(null));
        }

        [Fact]
        public void TestsPointsInPolygons()
        {
            var polygon = new Polygon2D(Square(10));
            Assert.True(polygon.Contains(new Point2D(5, 5)));
            Assert.False(polygon.Contains(new Point2D(15, 5)));
            // Points on an edge count as inside, on the right edge here and on the left edge in
            // the next line.
            Assert.True(polygon.Contains(new Point2D(10, 5)));
            Assert.True(polygon.Contains(new Point2D(0, 5)));
            // A polygon without points contains nothing.
            Assert.False(new Polygon2D(new Point2D[0]).Contains(new Point2D(0, 0)));
            // The hole spans (3, 3) to (7, 7), so (5, 5) falls in it while (1, 1) stays in the
            // outer ring.
            var hole = Square(4).Select(p => new Point2D(p.X + 3, p.Y + 3)).ToArray();
            var holed = new Polygon2D(new System.Collections.Generic.List<System.Collections.Generic.IList<Point2D>> { Square(10), hole });
            Assert.False(holed.Contains(new Point2D(5, 5)));
            Assert.True(holed.Contains(new Point2D(1, 1)));
        }

        [Fact]
        public void PointsWithoutPositionAreNaN()
        {
            var point = new Point3D();
            Assert.True(double.IsNaN(point.X) && double.IsNaN(point.Y));
            // Two default points compare equal even though NaN never equals NaN in IEEE
            // arithmetic.
            Assert.Equal(new Point3D(), point);
            Assert.NotEqual(new Point3D(1, 2, 3), new Point3D(1, 2, 4));
            // Equal X and Y are not enough: a Point2D and a Point3D are never equal here.
            Assert.NotEqual<Point2D>(new Point2D(1, 2), new Point3D(1, 2, 0));
        }
    }

    /// <summary>
    /// Turns a point into an array so xUnit can compare both coordinates in one assertion.
    /// </summary>
    static class PointExtensions
    {
        public static double[] AsXY(this Point2D p) => new[] { p.X, p.Y };
    }
}
