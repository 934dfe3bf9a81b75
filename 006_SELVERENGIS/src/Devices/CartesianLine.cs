/*
 * A line between two points of a flat x/y plane, and the bit test used on receiver status bytes.
 */
namespace SELVEREN.GIS.Location
{
    using System;
    using SELVEREN.GIS.Geometry;

    public class CartesianLine
    {
        public CartesianLine(Point2D from, Point2D to)
        {
            From = from;
            To = to;
        }

        public Point2D From { get; private set; }

        public Point2D To { get; private set; }

        /// <summary>
        /// The direction from From to To in degrees, counter-clockwise from the +x axis (-180 to 180).
        /// </summary>
        public double AngleInDegrees
        {
            get { return Math.Atan2(To.Y - From.Y, To.X - From.X) * 180.0 / Math.PI; }
        }
    }

    public static class ByteExtensions
    {
        public static bool IsBitSet(this byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }
    }
}
