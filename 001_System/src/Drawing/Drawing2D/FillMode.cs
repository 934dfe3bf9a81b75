namespace System.Drawing.Drawing2D
{
    public enum FillMode
    {
        FillModeAlternate = 0,
        FillModeWinding = 1
    }
}
