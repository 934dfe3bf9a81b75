/*
 * Converts a Drawing rectangle to the ComTypes RECT edge form, where right and bottom are edges,
 * not sizes: Rectangle(10, 20, 30, 40) gives left 10, top 20, right 40, bottom 60.
 */
using System.Runtime.InteropServices.ComTypes;

namespace System.Drawing
{
    public static class RectangleExtensions
    {
        public static RECT ToRECT(this Rectangle rectangle)
        {
            return new RECT
                       {
                           bottom = rectangle.Bottom,
                           left = rectangle.Left,
                           right = rectangle.Right,
                           top = rectangle.Top
                       };
        }
    }
}
