namespace System.Drawing.Drawing2D
{
    public enum MatrixOrder
    {
        Append = 0,
        Prepend = 1
    }
}
