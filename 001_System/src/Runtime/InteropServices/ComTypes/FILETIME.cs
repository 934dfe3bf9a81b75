/*
 * Holds a 64-bit value as two 32-bit halves: (high << 32) | low.
 */
namespace System.Runtime.InteropServices.ComTypes
{
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
}
