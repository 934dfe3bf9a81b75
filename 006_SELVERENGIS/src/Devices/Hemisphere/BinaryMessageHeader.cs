/*
 * Four-byte header overlaid by explicit offsets: a 16-bit ID in bytes 0–1 and a 16-bit data length
 * in bytes 2–3.
 */
using System;
using System.Runtime.InteropServices;

namespace SELVEREN.GIS.Devices.Hemisphere
{
    [StructLayout(LayoutKind.Explicit)]
    public struct BinaryMessageHeader
    {
        [FieldOffset(0)]
        public UInt16 ID;
        [FieldOffset(2)]
        public UInt16 DataLength;
    }
}
