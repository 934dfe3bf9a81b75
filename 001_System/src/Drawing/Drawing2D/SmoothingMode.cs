/*
 * Anti-aliasing choices for drawing; Default is zero and Invalid is minus one.
 */
namespace System.Drawing.Drawing2D
{
    public enum SmoothingMode
    {
        AntiAlias = 4,
        Default = 0,
        HighQuality = 2,
        HighSpeed = 1,
        Invalid = -1,
        None = 3
    }
}
