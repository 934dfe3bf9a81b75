/*
 * Gives Try-style parsing for the built-in numeric, char and date types by calling each type's own
 * Parse inside try and catching any exception. Each method assigns the out value on both paths:
 * the parsed value on success, and zero, '\0' or new DateTime() on failure. It then returns
 * whether parsing succeeded. Overloads without style or provider use Parse's defaults, which
 * follow the current culture. Every failed input costs one thrown exception.
 */
using System.Globalization;

namespace System
{
    /// <summary>
    ///     Contains a set of static extension methods
    ///     that compensate for the lack of TryParse methods
    ///     on the Windows CE platform.
    /// </summary>
    public static class SafeParse
    {
        /// <summary>
        ///     Reference implementation of "Static TryParse" methods
        ///     to work around CF lacking this kind of functionality on 
        ///     Windows CE - .net type system.
        /// </summary>

        #region Declarative TryParse methods

        public static bool TryParseByte(string s, out byte result)
        {
            // Any exception falls into the bare catch and yields 0 and false, including
            // ArgumentNullException for null and OverflowException for "256".
            try
            {
                result = Byte.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// style and provider go straight to Byte.Parse. With NumberStyles.HexNumber, "FF" gives
        /// 255, while "1FF" overflows and returns false.
        /// </summary>
        public static bool TryParseByte(string s, NumberStyles style, IFormatProvider provider, out byte result)
        {
            try
            {
                result = Byte.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        public static bool TryParseChar(string s, out char result)
        {
            // Null and empty both fail with '\0'.
            if (String.IsNullOrEmpty(s))
            {
                result = '\0';
                return false;
            }
            // Two or more characters fail, so "ab" returns false with '\0', while "x" returns true
            // with 'x'.
            if (s.Length > 1)
            {
                result = '\0';
                return false;
            }

            result = s[0];
            return true;
        }

        /// <summary>
        /// Parses with the given culture and style. On failure, result is new DateTime(), which
        /// equals DateTime.MinValue.
        /// </summary>
        public static bool TryParseDateTime(string s, IFormatProvider provider, DateTimeStyles style, out DateTime result)
        {
            try
            {
                result = DateTime.Parse(s, provider, style);
                return true;
            }
            catch
            {
                result = new DateTime();
                return false;
            }
        }

        /// <summary>
        /// Uses the current culture, so a day-month string may be read as month-day on a device
        /// with other regional settings.
        /// </summary>
        public static bool TryParseDateTime(string s, out DateTime result)
        {
            try
            {
                result = DateTime.Parse(s);
                return true;
            }
            catch
            {
                result = new DateTime();
                return false;
            }
        }

        /// <summary>
        /// Any mismatch between s and format, or a null argument, lands in the catch and gives new
        /// DateTime() with false.
        /// </summary>
        public static bool TryParseDateTimeExact(string s, string format, IFormatProvider provider, DateTimeStyles style, out DateTime result)
        {
            try
            {
                result = DateTime.ParseExact(s, format, provider, style);
                return true;
            }
            catch
            {
                result = new DateTime();
                return false;
            }
        }

        /// <summary>
        /// Succeeds if s matches any one of the formats. A null formats array throws inside
        /// ParseExact and so returns false.
        /// </summary>
        public static bool TryParseDateTimeExact(string s, string[] formats, IFormatProvider provider, DateTimeStyles style, out DateTime result)
        {
            try
            {
                result = DateTime.ParseExact(s, formats, provider, style);
                return true;
            }
            catch
            {
                result = new DateTime();
                return false;
            }
        }

        /// <summary>
        /// Uses the current culture's separators, so the same text can give different values on
        /// devices with different regional settings.
        /// </summary>
        public static bool TryParseDecimal(string s, out decimal result)
        {
            try
            {
                result = Decimal.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Passing CultureInfo.InvariantCulture as provider makes "1.5" parse the same on every
        /// device.
        /// </summary>
        public static bool TryParseDecimal(string s, NumberStyles style, IFormatProvider provider, out decimal result)
        {
            try
            {
                result = Decimal.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Non-numeric text such as "abc" throws FormatException, which is caught here and returned
        /// as false with 0.
        /// </summary>
        public static bool TryParseDouble(string s, out double result)
        {
            try
            {
                result = Double.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// style limits what Double.Parse accepts: NumberStyles.Integer rejects "1.5", so this
        /// returns false.
        /// </summary>
        public static bool TryParseDouble(string s, NumberStyles style, IFormatProvider provider, out double result)
        {
            try
            {
                result = Double.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Same scheme as the double overloads, through Single.Parse, with 0 as the failure value.
        /// </summary>
        public static bool TryParseFloat(string s, out float result)
        {
            try
            {
                result = float.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// style and provider pass through unchanged. A null s fails by exception, like the other
        /// overloads.
        /// </summary>
        public static bool TryParseFloat(string s, NumberStyles style, IFormatProvider provider, out float result)
        {
            try
            {
                result = float.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }

        }

        /// <summary>
        /// The range is -32768 to 32767, so "40000" overflows and returns false with 0.
        /// </summary>
        public static bool TryParseInt16(string s, out short result)
        {
            try
            {
                result = Int16.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// With NumberStyles.AllowLeadingWhite, " 12" parses to 12; a style without that flag makes
        /// leading spaces fail.
        /// </summary>
        public static bool TryParseInt16(string s, NumberStyles style, IFormatProvider provider, out short result)
        {
            try
            {
                result = Int16.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }

        }

        /// <summary>
        /// The plain overload uses NumberStyles.Integer with the current culture, so " 42 " and
        /// "-42" succeed but "4,200" fails.
        /// </summary>
        public static bool TryParseInt32(string s, out int result)
        {
            try
            {
                result = Int32.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// With NumberStyles.HexNumber, "FF" yields 255 and "FFFFFFFF" yields -1, since hex text
        /// fills the 32 bits directly.
        /// </summary>
        public static bool TryParseInt32(string s, NumberStyles style, IFormatProvider provider, out int result)
        {
            try
            {
                result = Int32.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Covers the full 64-bit range; text beyond it overflows into the catch and returns false.
        /// </summary>
        public static bool TryParseInt64(string s, out long result)
        {
            try
            {
                result = Int64.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }

        }

        /// <summary>
        /// AllowThousands with the invariant culture lets "1,000,000" parse to 1000000.
        /// </summary>
        public static bool TryParseInt64(string s, NumberStyles style, IFormatProvider provider, out long result)
        {
            try
            {
                result = Int64.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }

        }

        /// <summary>
        /// The range is -128 to 127: "-128" succeeds, while "-129" or "128" overflow and return
        /// false.
        /// </summary>
        public static bool TryParseSByte(string s, out sbyte result)
        {
            try
            {
                result = SByte.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Hex input reads the raw eight bits, so "FF" with NumberStyles.HexNumber gives -1.
        /// </summary>
        public static bool TryParseSByte(string s, NumberStyles style, IFormatProvider provider, out sbyte result)
        {
            try
            {
                result = SByte.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// The type is unsigned, so "-1" overflows and returns false with 0, while "65535" is the
        /// largest accepted value.
        /// </summary>
        public static bool TryParseUInt16(string s, out ushort result)
        {
            try
            {
                result = UInt16.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// style and provider go to UInt16.Parse unchanged. A negative value still fails even when
        /// style allows a leading sign.
        /// </summary>
        public static bool TryParseUInt16(string s, NumberStyles style, IFormatProvider provider, out ushort result)
        {
            try
            {
                result = UInt16.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }

        }

        /// <summary>
        /// "4294967295" is the largest value; one more overflows and returns false.
        /// </summary>
        public static bool TryParseUInt32(string s, out uint result)
        {
            try
            {
                result = UInt32.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// With NumberStyles.HexNumber, "FFFFFFFF" parses to uint.MaxValue.
        /// </summary>
        public static bool TryParseUInt32(string s, NumberStyles style, IFormatProvider provider, out uint result)
        {
            try
            {
                result = UInt32.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Accepts up to 18446744073709551615. A negative sign or larger text ends in the catch
        /// with 0.
        /// </summary>
        public static bool TryParseUInt64(string s, out ulong result)
        {
            try
            {
                result = UInt64.Parse(s);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern: Parse with the given style and provider, and 0 and false on
        /// any exception.
        /// </summary>
        public static bool TryParseUInt64(string s, NumberStyles style, IFormatProvider provider, out ulong result)
        {
            try
            {
                result = UInt64.Parse(s, style, provider);
                return true;
            }
            catch
            {
                result = 0;
                return false;
            }

        }

        #endregion Declarative TryParse methods
    }
}
