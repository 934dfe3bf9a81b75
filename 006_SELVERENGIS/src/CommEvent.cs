/*
 * Bit-flag event set; each member is a distinct power of two, so several combine with OR.
 */
using System;

namespace SELVEREN.GIS
{
    [Flags]
    internal enum CommEvent
    {
        RXCHAR = 1,
        RXFLAG = 2,
        TXEMPTY = 4,
        CTS = 8,
        DSR = 16,
        RLSD = 32,
        BREAK = 64,
        ERR = 128,
        RING = 256
    }
}
