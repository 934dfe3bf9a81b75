/*
 * Where a new transform goes relative to a matrix; default(MatrixOrder) is Prepend.
 */
namespace System.Drawing.Drawing2D
{
    public enum MatrixOrder
    {
        Append = 1,
        Prepend = 0
    }
}
