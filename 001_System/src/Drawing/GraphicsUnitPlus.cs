/*
 * Measurement units for drawing coordinates; no member has the value 1.
 */
namespace System.Drawing
{
    public enum GraphicsUnitPlus
    {
        World = 0,
        Pixel = 2,
        Point = 3,
        Inch = 4,
        Document = 5,
        Millimeter = 6
    }
}
