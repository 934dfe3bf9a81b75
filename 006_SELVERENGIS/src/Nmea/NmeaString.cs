/*
 * Turns one receiver sentence into a typed object. TryParseString cuts the sentence into talker,
 * message code, data and checksum with GetStringComponents. It then picks a subclass by the
 * three-letter code, records the raw text and hands the comma-split data to that subclass's
 * ParseData. The protected Get helpers are the shared field converters those overrides use, and
 * they map an empty or unknown field to null, default or an Unknown member. The static checks
 * (IsNmeaString, HasValidChecksum, GetMessage, CanProcessMessage, TryGetTimeStamp) work on the raw
 * string and can run before parsing to filter or timestamp sentences.
 */
using System;
using System.Globalization;
using System.Linq;

using SELVEREN.Gis.Properties;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GIS.Nmea
{
    /// <summary>
    /// Base for every parsed sentence; after construction only RawString can still change, and it
    /// is settable only inside the assembly, here by TryParseString.
    /// </summary>
    public abstract class NmeaString
    {
        /// <summary>
        /// Count of framing characters around the data: the '$', the five-character address, the
        /// comma after it, the '*' and the two checksum digits; GetStringComponents subtracts it
        /// from the length to get the data length.
        /// </summary>
        private const int CruftLength = 10;

        /// <summary>
        /// Stores the already split parts without checking them; ParseData is not called here, so
        /// typed properties in subclasses stay unset until TryParseString runs it.
        /// </summary>
        protected NmeaString(string talker, string message, string data, int checksum)
        {
            Talker = talker;
            Message = message;
            Data = data;
            Checksum = checksum;
        }

        /// <summary>
        /// Value read from the two hex digits at the end of the sentence, not recomputed; compare
        /// it with CalculateChecksum to check the sentence.
        /// </summary>
        public int Checksum { get; private set; }

        /// <summary>
        /// Text between the comma after the address and the '*', e.g. "1,2" for "$GPXXX,1,2*3F".
        /// </summary>
        public string Data { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// Full input sentence; stays null for GenericNmeaString results, because the factory
        /// returns those before assigning it.
        /// </summary>
        public string RawString { get; internal set; }

        public string Talker { get; private set; }

        /// <summary>
        /// For a standard "$GPGGA,..." the first comma is past index 5, so characters 3 to 5 give
        /// "GGA". Otherwise, when "$GP" and a comma are present, the prefix is removed and the text
        /// up to the first comma is returned. In all other cases only '$' is removed, and a string
        /// with no comma comes back whole. Null input gives null.
        /// </summary>
        public static string GetMessage(string nmeaString)
        {
            if (nmeaString is null) { return null; }

            int comma = nmeaString.IndexOf(",", StringComparison.Ordinal);
            if (nmeaString.Length > 5 && comma > 5)
            {
                string message = nmeaString.Substring(3, 3);
                return message;
            }

            if (nmeaString.Contains("$GP") && nmeaString.Contains(","))
            {
                return nmeaString.Replace("$GP", string.Empty).Split(',').FirstOrDefault();
            }

            return nmeaString.Replace("$", string.Empty).Split(',').FirstOrDefault();
        }

        /// <summary>
        /// Reads the last two characters as hexadecimal and compares them with CalculateChecksum
        /// over the same string. Null or a string shorter than two characters throws. So does a
        /// sentence whose last two characters are not hex, such as one ending in a line break: that
        /// throws ArgumentException rather than returning false.
        /// </summary>
        public static bool HasValidChecksum(string nmeaString)
        {
            int checksum;
            if (!SafeParse.TryParseInt32(
                $"{nmeaString.Substring(nmeaString.Length - 2, 2)}",
                NumberStyles.AllowHexSpecifier,
                CultureInfo.InvariantCulture,
                out checksum))
            {
                var exceptionMessage = Resources.NmeaString_ChecksumCannotBeParsed;
                throw new ArgumentException(exceptionMessage);
            }

            int calculatedChecksum = CalculateChecksum(nmeaString);

            if (calculatedChecksum != checksum)
                return false;
            return true;
        }

        /// <summary>
        /// A standard sentence must start with '$', have its first comma at index 6 (a
        /// five-character address such as "GPGGA") and its first '*' third from the end, leaving
        /// exactly two checksum characters. Sentences starting with "$P" only need the '*'
        /// position, so their address can be any length. The characters after '*' are not checked
        /// to be hex here.
        /// </summary>
        public static bool IsNmeaString(string nmeaString)
        {
            if (string.IsNullOrEmpty(nmeaString))
                return false;

            bool isNmeaString = nmeaString.StartsWith("$") && nmeaString.IndexOf(',') == 6 &&
                                nmeaString.IndexOf('*') == nmeaString.Length - 3;
            if (isNmeaString)
                return true;

            if (nmeaString.StartsWith("$P") && nmeaString.IndexOf('*') == nmeaString.Length - 3)
                return true;

            return false;
        }

        /// <summary>
        /// Index 0 and indexes past the end both give default(T) without calling converterFunc, so
        /// a missing trailing field reads as null for a nullable T; data itself must not be null.
        /// </summary>
        public T GetFieldValue<T>(string[] data, int index, Func<string, T> converterFunc)
        {
            if (index < 1 || index >= data.Length)
                return default;

            return converterFunc(data[index]);
        }

        /// <summary>
        /// Reads a ddmmyy field; any length other than six gives default(DateTime), while
        /// non-digits or an impossible day or month throw from int.Parse or the DateTime
        /// constructor.
        /// </summary>
        protected static DateTime GetDateTime(string dateString)
        {
            if (dateString.Length == 6)
            {
                int d = int.Parse(dateString.Substring(0, 2), CultureInfo.InvariantCulture);
                int m = int.Parse(dateString.Substring(2, 2), CultureInfo.InvariantCulture);
                int y = int.Parse(dateString.Substring(4, 2), CultureInfo.InvariantCulture);

                // Two-digit years use a fixed pivot: 41 to 99 go into the 1900s, 00 to 40 into the
                // 2000s.
                if (y > 40)
                    y += 1900;
                else
                    y += 2000;

                return new DateTime(y, m, d);
            }

            return default;
        }

        /// <summary>
        /// Whatever date the parsed value carries, if its day differs from today's UTC day, the
        /// time of day is kept and moved onto today's UTC date with Kind set to Utc; a failed parse
        /// stays null.
        /// </summary>
        protected static DateTime? GetUtcTime(string timeString)
        {
            DateTime? dateTime = InternalGetUtcTime(timeString);

            if (dateTime.HasValue && dateTime.Value.Day != DateTime.UtcNow.Day)
            {
                return new DateTime(
                    DateTime.UtcNow.Year,
                    DateTime.UtcNow.Month,
                    DateTime.UtcNow.Day,
                    dateTime.Value.Hour,
                    dateTime.Value.Minute,
                    dateTime.Value.Second,
                    dateTime.Value.Millisecond,
                    DateTimeKind.Utc);
            }

            return dateTime;
        }

        /// <summary>
        /// Matches exact upper-case single letters only; lower case, empty or null all give
        /// Direction.Unknown.
        /// </summary>
        protected Direction GetDirection(string directionString)
        {
            if ("N".Equals(directionString))
            {
                return Direction.North;
            }
            if ("E".Equals(directionString))
            {
                return Direction.East;
            }
            if ("S".Equals(directionString))
            {
                return Direction.South;
            }
            if ("W".Equals(directionString))
            {
                return Direction.West;
            }

            return Direction.Unknown;
        }

        /// <summary>
        /// Null, empty and whitespace-only fields give null, as does text that fails to parse.
        /// Signs and surrounding white space are allowed, but thousands separators and exponents
        /// are not. The invariant culture makes '.' the decimal separator, so "12.5" gives 12.5.
        /// </summary>
        protected double? GetDouble(string doubleString)
        {
            if (doubleString is null) { return null; }
            if (string.IsNullOrEmpty(doubleString.Trim()))
            {
                return null;
            }

            if (SafeParse.TryParseDouble(
                doubleString,
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                CultureInfo.InvariantCulture,
                out double result))
                return result;
            return null;
        }

        /// <summary>
        /// Null and blank fields give null; other text goes through an integer parse with the
        /// invariant culture.
        /// </summary>
        protected int? GetInt(string integerString)
        {
            if (integerString is null) { return null; }
            if (string.IsNullOrEmpty(integerString.Trim()))
            {
                return null;
            }

            SafeParse.TryParseInt32(
                integerString,
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                CultureInfo.InvariantCulture,
                out int result);
            return result;
        }

        /// <summary>
        /// Only an exact "M" means Manual; every other value, including an empty or null field, is
        /// treated as Automatic.
        /// </summary>
        protected SatelliteSelection GetMode1(string mode1String)
        {
            if ("M".Equals(mode1String))
            {
                return SatelliteSelection.Manual;
            }
            return SatelliteSelection.Automatic;
        }

        /// <summary>
        /// Maps "1", "2" and "3" to no fix, 2D and 3D; anything else, including an empty field, is
        /// FixType.Unknown.
        /// </summary>
        protected FixType GetMode2(string mode2String)
        {
            if ("1".Equals(mode2String))
            {
                return FixType.NotAvailable;
            }
            if ("2".Equals(mode2String))
            {
                return FixType.TwoDimensional;
            }
            if ("3".Equals(mode2String))
            {
                return FixType.ThreeDimensional;
            }

            return FixType.Unknown;
        }

        /// <summary>
        /// Casts the field's integer straight onto FixQuality, so the enum's numeric values must
        /// match the sentence's fix indicator codes; a number with no named member still yields
        /// that raw value, and an empty field (no fix yet) gives Invalid.
        /// </summary>
        protected FixQuality GetFixQuality(string fixIndicatorString)
        {
            return (FixQuality) Enum.ToObject(typeof(FixQuality), (object) (GetInt(fixIndicatorString) ?? 0));
        }

        /// <summary>
        /// Only exact "M" and "F" are recognised; anything else gives NmeaUnit.Unknown.
        /// </summary>
        protected NmeaUnit GetUnit(string unitString)
        {
            if ("M".Equals(unitString))
            {
                return NmeaUnit.Meters;
            }

            if ("F".Equals(unitString))
            {
                return NmeaUnit.Feet;
            }

            return NmeaUnit.Unknown;
        }

        #region Static Methods

        /// <summary>
        /// XORs the character codes between '$' and the first '*', skipping every '$' and stopping
        /// at '*'. For "$AB*" the result is 0x41 ^ 0x42 = 3. Without a '*', every character is
        /// folded in, trailing digits included, and a character above 255 makes Convert.ToByte
        /// throw.
        /// </summary>
        public static int CalculateChecksum(string nmeaString)
        {
            int calculatedChecksum = 0;

            foreach (char character in nmeaString)
            {
                if (character == '$')
                    continue;

                if (character == '*')
                    break;

                calculatedChecksum ^= Convert.ToByte(character);
            }

            return calculatedChecksum;
        }

        #endregion Static Methods

        #region Factory Methods

        /// <summary>
        ///     Converts an NMEA string such as $GPGLL to an object of the appropriate type.
        /// </summary>
        /// <param name="nmeaString">The string that represents a valid NMEA string command.</param>
        /// <param name="parsedNmeaString">The parsed output structure typed as <see cref="NmeaString" />.</param>
        /// <returns>
        ///     True if the string is a validly formed, false otherwise.
        ///     Output structure is of the appropriate derived type of NmeaString.
        /// </returns>
        public static bool TryParseString(string nmeaString, out NmeaString parsedNmeaString)
        {
            // Asking for the base type skips the message-type check, so any well-framed sentence
            // can succeed, with unknown codes returned as GenericNmeaString.
            return TryParseString<NmeaString>(nmeaString, out parsedNmeaString);
        }

        /// <summary>
        ///     Attempts to convert an NMEA string such as $GPGLL to an object of the requested type.
        /// </summary>
        /// <typeparam name="T">The type that you expect the parser to convert to.</typeparam>
        /// <param name="nmeaString">The string that represents a valid NMEA string command.</param>
        /// <param name="parsedString">The parsed output structure typed as <see cref="NmeaString" />.</param>
        /// <returns>
        ///     True if the string is a validly formed AND the parsed NMEA expectedString type is parsedString
        ///     as T. Output structure is of the appropriate derived type of given type <see cref="NmeaString" />.
        /// </returns>
        public static bool TryParseString<T>(string nmeaString, out T parsedString) where T : NmeaString
        {
            // Null, a string under ten characters or a checksum that is not hex fails the parse.
            Tuple<string, string, string, int> components;
            try
            {
                components = GetStringComponents(nmeaString);
            }
            catch
            {
                parsedString = null;
                return false;
            }
            string talker = components.Item1;
            string message = components.Item2;
            string data = components.Item3;
            int checksum = components.Item4;
    
            // A request for a specific subclass fails early when the code names another type, e.g.
            // asking for NmeaStringGll with a "GGA" sentence; the base type and GenericNmeaString
            // skip this check.
            if (!IsMatchingStringType<T>(message) && typeof(T) != typeof(NmeaString) &&
                typeof(T) != typeof(GenericNmeaString))
            {
                parsedString = null;
                return false;
            }

            NmeaString parsed;
            // Each known code builds its own subclass; the constructors only store the parts, and
            // the typed parsing happens in the try block below.
            switch (message)
            {
                case "GGA":
                    parsed = new NmeaStringGga(talker, message, data, checksum);
                    break;
                case "GLL":
                    parsed = new NmeaStringGll(talker, message, data, checksum);
                    break;
                case "VTG":
                    parsed = new NmeaStringVtg(talker, message, data, checksum);
                    break;
                case "RMC":
                    parsed = new NmeaStringRmc(talker, message, data, checksum);
                    break;
                case "GSA":
                    parsed = new NmeaStringGsa(talker, message, data, checksum);
                    break;
                case "GSV":
                    parsed = new NmeaStringGsv(talker, message, data, checksum);
                    break;
                case "GBS":
                    parsed = new NmeaStringGbs(talker, message, data, checksum);
                    break;
                case "GST":
                    parsed = new NmeaStringGst(talker, message, data, checksum);
                    break;
                case "RRE":
                    parsed = new NmeaStringRre(talker, message, data, checksum);
                    break;
                default:
                    // An unrecognised code becomes a GenericNmeaString only when the caller asked
                    // for the base type or GenericNmeaString itself; it returns at once, so
                    // RawString is not set and ParseData does not run for it.
                    if (typeof(T) == typeof(NmeaString) || typeof(T) == typeof(GenericNmeaString))
                    {
                        parsedString = new GenericNmeaString(talker, message, data, checksum) as T;
                        return true;
                    }

                    parsedString = null;
                    return false;
            }

            try
            {
                parsed.RawString = nmeaString;
                // The data is split on commas, so empty fields keep their positions as empty
                // strings, e.g. "a,,b" gives three entries.
                parsed.ParseData(data.Split(','));
                // A known code asked for as GenericNmeaString builds a subclass that is not one,
                // so the cast gives null and the parse fails.
                parsedString = parsed as T;
                return parsedString != null;
            }
            catch
            {
                // Any exception from a subclass's ParseData becomes a false result with a null
                // output.
                parsedString = null;
                return false;
            }
        }

        #endregion Factory Methods

        #region Parsing

        /// <summary>
        /// Tries the exact formats HHmmss.ff, HHmmss.f, HHmmss.fff and HHmmss in turn, each read as
        /// UTC and returned as UTC. Leading and trailing commas are stripped first, and a value of
        /// four characters or fewer is rejected.
        /// </summary>
        private static DateTime? InternalGetUtcTime(string timeString)
        {
            // Null is turned into an empty string so the checks below treat it like an empty
            // field.
            timeString ??= "";

            timeString = timeString.Trim(',');

            if (string.IsNullOrEmpty(timeString) || timeString.Length <= 4)
                return null;

            if (SafeParse.TryParseDateTimeExact(
                timeString, 
                "HHmmss.ff",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out DateTime dateTime))
            {
                return dateTime.ToUniversalTime();
            }

            if (SafeParse.TryParseDateTimeExact(
                timeString, 
                "HHmmss.f",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out dateTime))
            {
                return dateTime.ToUniversalTime();
            }

            if (SafeParse.TryParseDateTimeExact(
                timeString, 
                "HHmmss.fff",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out dateTime))
            {
                return dateTime.ToUniversalTime();
            }

            if (SafeParse.TryParseDateTimeExact(
                timeString, 
                "HHmmss",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out dateTime))
            {
                return dateTime.ToUniversalTime();
            }

            // Suppose a short time field is followed by the next field, as in "123519,49". The
            // inner comma makes every format fail, so the text is cut at the first comma and
            // parsed again, and "123519" then matches HHmmss.
            if (timeString.Contains(","))
            {
                timeString = timeString.Split(',').FirstOrDefault();
                return InternalGetUtcTime(timeString);
            }

            // The fallback takes the date from the local clock and the hours, minutes and seconds
            // from the first six characters before any '.'; fewer than six characters or
            // non-digits give null.
            var utcNow = DateTime.Now;

            string[] dateString = timeString.Split('.');

            int hours, minutes;

            var seconds = 0;
            if (dateString.Length >= 1)
            {
                if (dateString[0].Length >= 6)
                {
                    try
                    {
                        hours = int.Parse(dateString[0].Substring(0, 2));
                        minutes = int.Parse(dateString[0].Substring(2, 2));
                        seconds = int.Parse(dateString[0].Substring(4, 2));
                    }
                    catch (FormatException)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // When the text after '.' is not a number, milliseconds stay at zero.
            var milliseconds = 0;
            if (dateString.Length >= 2)
            {
                try
                {
                    milliseconds = int.Parse(dateString[1]);
                }
                catch (FormatException)
                {
                }
            }

            return new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, hours, minutes, seconds, milliseconds);
        }

        /// <summary>
        /// Cuts the sentence at fixed positions: talker at 1–2, code at 3–5, data from index 7 with
        /// CruftLength framing characters taken off, and checksum from the last two characters. For
        /// "$GPXXX,1,2*3F" (13 characters) this gives "GP", "XXX", "1,2" and 0x3F = 63. Trailing
        /// white space such as the CR/LF that receivers send is cut off first. The positions assume
        /// a five-character address, and a string under ten characters throws from Substring.
        /// </summary>
        private static Tuple<string, string, string, int> GetStringComponents(string nmeaString)
        {
            nmeaString = nmeaString.TrimEnd();
            string talker = nmeaString.Substring(1, 2);
            string message = nmeaString.Substring(3, 3);
            string data = nmeaString.Substring(7, nmeaString.Length - CruftLength);
          
            string dataChecksum = nmeaString.Substring(nmeaString.Length - 2, 2);
            if (!SafeParse.TryParseInt32(
                    $"{dataChecksum}",
                    NumberStyles.AllowHexSpecifier,
                    CultureInfo.InvariantCulture,
                    out int checksumValue))
            {
                // When the last two characters are not hex, ArgumentException is thrown.
                var exceptionMessage = Resources.NmeaString_ChecksumCannotBeParsed;
                throw new ArgumentException(exceptionMessage);
            }

            return Tuple.Create(talker, message, data, checksumValue);
        }

        /// <summary>
        /// True when the code names a known subclass and T is that subclass or a type it derives
        /// from, such as NmeaString itself; unknown codes give false.
        /// </summary>
        private static bool IsMatchingStringType<T>(
            string message)
            where T : NmeaString
        {
            var type = typeof(T);
            return message switch
            {
                "GGA" => type == typeof(NmeaStringGga) || type.IsAssignableFrom(typeof(NmeaStringGga)),
                "GLL" => type == typeof(NmeaStringGll) || type.IsAssignableFrom(typeof(NmeaStringGll)),
                "VTG" => type == typeof(NmeaStringVtg) || type.IsAssignableFrom(typeof(NmeaStringVtg)),
                "RMC" => type == typeof(NmeaStringRmc) || type.IsAssignableFrom(typeof(NmeaStringRmc)),
                "GSA" => type == typeof(NmeaStringGsa) || type.IsAssignableFrom(typeof(NmeaStringGsa)),
                "GSV" => type == typeof(NmeaStringGsv) || type.IsAssignableFrom(typeof(NmeaStringGsv)),
                "GBS" => type == typeof(NmeaStringGbs) || type.IsAssignableFrom(typeof(NmeaStringGbs)),
                "GST" => type == typeof(NmeaStringGst) || type.IsAssignableFrom(typeof(NmeaStringGst)),
                "RRE" => type == typeof(NmeaStringRre) || type.IsAssignableFrom(typeof(NmeaStringRre)),
                _ => false
            };
        }

        #endregion
        
        #region OneTimeUtc Time Parsing

        /// <summary>
        /// For codes whose first data field is a UTC time, reads nine characters from index 7,
        /// enough for "hhmmss.ss", through GetUtcTime. The date comes from GetUtcTime, not from the
        /// sentence. The code is taken from the message argument, so the caller must pass the
        /// sentence's own code. Null, a sentence under 17 characters, an unparsable time or any
        /// other code give false with a default timestamp.
        /// </summary>
        public static bool TryGetTimeStamp(string message, string nmeaString, out DateTime timeStamp)
        {
            DateTime? time;
            switch (message)
            {
                case "GGA":
                case "RMC":
                case "ZDA":
                case "GNS":
                case "GBS":
                {
                    if (nmeaString is null || 
                        nmeaString.Length < 17)
                    {
                        time = null;
                    }
                    else
                    {
                        time = GetUtcTime(nmeaString.Substring(7, 9));
                    }

                    if (time is null)
                    {
                        timeStamp = default;
                        return false;
                    }

                    timeStamp = time.Value;
                    return true;
                }
                default:
                    timeStamp = default;
                    return false;
            }
        }

        /// <summary>
        /// Fixed list of codes, kept apart from the switch in TryParseString: GNS and ZDA are
        /// listed here but have no subclass there, while GST and RRE have a subclass but are not
        /// listed.
        /// </summary>
        public static bool CanProcessMessage(string message)
        {
            return message == "GGA" ||
                   message == "GBS" ||
                   message == "GLL" ||
                   message == "GNS" ||
                   message == "GSA" ||
                   message == "GSV" ||
                   message == "RMC" ||
                   message == "VTG" ||
                   message == "ZDA";
        }

        #endregion

        #region ToString

        /// <summary>
        /// Rebuilds text from the stored parts with the checksum as two upper-case hex digits, e.g.
        /// 63 as "3F"; RawString is not used.
        /// </summary>
        public override string ToString()
        {
            return $"${Talker}{Message},{Data}*{Checksum:X2}";
        }

        #endregion ToString

        #region Parse

        /// <summary>
        /// Receives Data split on commas; overrides fill their typed properties and may throw,
        /// since TryParseString turns any exception into a failed parse.
        /// </summary>
        protected abstract void ParseData(string[] data);

        #endregion Parse
    }
}
