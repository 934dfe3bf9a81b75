/*
 * Message queue options laid out sequentially for interop, where ReadAccess marshals as a 4-byte
 * Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace SELVEREN.GIS
{
    internal struct MSGQUEUEOPTIONS
    {
        public uint Size;
        public MSGQUEUEOPTIONSFlags Flags;
        public uint MaxMessages;
        public uint MaxMessage;
        [MarshalAs(UnmanagedType.Bool)]
        public bool ReadAccess;
    }

    /// <summary>
    /// Option flags with the values 1 and 2; the enum has no Flags attribute, though the values do
    /// not overlap.
    /// </summary>
    internal enum MSGQUEUEOPTIONSFlags
    {
        MSGQUEUE_NOPRECOMMIT = 1,
        MSGQUEUE_ALLOW_BROKEN = 2
    }
}
