/*
 * Stores four edge coordinates and converts them to a position-plus-size Rectangle.
 */
using System.Drawing;

namespace System.Runtime.InteropServices.ComTypes
{
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public Rectangle ToRectangle()
        {
            // Example: left 10 and right 30 give width 20.
            return new Rectangle(left, top, right - left, bottom - top);
        }
    }
}
