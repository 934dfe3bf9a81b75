namespace System.Drawing.Drawing2D
{
    public enum SmoothingMode
    {
        AntiAlias = 0,
        Default = 1,
        HighQuality = 2,
        HighSpeed = 3,
        Invalid = 4,
        None = 5
    }
}
