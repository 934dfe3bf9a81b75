/*
 * Fill rules for paths; each rule has two names with equal values.
 */
namespace System.Drawing.Drawing2D
{
    public enum FillMode
    {
        FillModeAlternate = 0,
        Alternate = 0,
        FillModeWinding = 1,
        Winding = 1
    }
}
