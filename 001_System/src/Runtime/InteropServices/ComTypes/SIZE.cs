/*
 * Width and height as a pair of 32-bit signed integers.
 */
namespace System.Runtime.InteropServices.ComTypes
{
    public struct SIZE
    {
        public int cx;
        public int cy;
    }
}
