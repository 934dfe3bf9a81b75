/*
 * Reads numbers from bytes stored in a given byte order, whatever the order of this machine.
 */
using System;

namespace SELVEREN.Common
{
    public static class EndianAwareBitConverter
    {
        public static int ToInt32(byte[] value, int startIndex, Endianness endianness)
        {
            return BitConverter.ToInt32(Ordered(value, startIndex, 4, endianness), 0);
        }

        public static uint ToUInt32(byte[] value, int startIndex, Endianness endianness)
        {
            return BitConverter.ToUInt32(Ordered(value, startIndex, 4, endianness), 0);
        }

        public static double ToDouble(byte[] value, int startIndex, Endianness endianness)
        {
            return BitConverter.ToDouble(Ordered(value, startIndex, 8, endianness), 0);
        }

        /// <summary>
        /// Copies length bytes from startIndex into a new array and reverses them only when the
        /// requested order differs from this machine's, so BitConverter can read them natively; the
        /// caller's array is not changed.
        /// </summary>
        private static byte[] Ordered(byte[] value, int startIndex, int length, Endianness endianness)
        {
            var bytes = new byte[length];
            Array.Copy(value, startIndex, bytes, 0, length);
            // Example: bytes 00 00 00 01 read as BigEndian on a little-endian machine become 01 00
            // 00 00, which ToInt32 reads as 1.
            if ((endianness == Endianness.LittleEndian) != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
