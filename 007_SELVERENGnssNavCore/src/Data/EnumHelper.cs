/*
 * Converts between enum values and loosely formatted text, such as upper-case names with
 * underscores. TryParse first tries a case-insensitive parse. If that fails, it removes spaces and
 * underscores, capitalizes the first letter and each letter after an underscore, and parses again.
 * ToString goes the other way and produces upper-case names with underscores.
 */
using System;
using System.Linq;
using System.Text;

namespace SELVEREN.GnssNav.Core.Data
{
    public static class EnumHelper
    {
        public static bool TryParse<T>(string enumString, out T result) where T : struct
        {
            try
            {
                result = (T) Enum.Parse(typeof(T), enumString, true);
                return true;
            }
            catch (Exception e)
            {
                App.Logger.Warn(String.Format("Initial parse enum {0} from string {1} failed", typeof(T), enumString), e);
            }

            //clean the string
            enumString = (enumString ?? string.Empty).Trim().Replace(" ", string.Empty);

            int i = 0;
            var sb = new StringBuilder();

            var seperatorUsed = false;
            var isLower = false;
            foreach (var c in enumString)
            {
                // Once any lowercase letter appears, later letters keep their case; otherwise they
                // are lowered. For example, "TRACK_POINT" becomes "TrackPoint".
                if (Char.IsLower(c))
                    isLower = true;

                if (i == 0 || seperatorUsed)
                    sb.Append(Char.ToUpper(c));
                else if (c != '_')
                    sb.Append(isLower ? c :Char.ToLowerInvariant(c));

                seperatorUsed = (c == '_');

                ++i;
            }
 
            try
            {
                result = (T) Enum.Parse(typeof (T), sb.ToString(), true);
                return true;    
            }
            catch (Exception e)
            {
                App.Logger.Warn(String.Format("Failed to parse enum {0} from string {1}", typeof(T), enumString), e);
            }

            // Both failed attempts are only logged as warnings, so callers see false and
            // default(T) rather than an exception.
            result = default(T);
            return false;
        }

        public static string ToString(object enumValue)
        {
            //convert to an all upper case string
            var s = enumValue.ToString();

            // Names that are already upper case come back unchanged; "TrackPoint" becomes
            // "TRACK_POINT".
            if (s.IsAllUpper())
                return s;

            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i == 0)
                    sb.Append(char.ToUpper(s[i]));
                else
                {
                    if (char.IsUpper(s[i]))
                        sb.Append('_');

                    sb.Append(char.ToUpper(s[i]));
                }
            }

            return sb.ToString();
        }

        public static bool IsAllUpper(this string input)
        {
            // Digits and underscores do not count against the result, so "GPS_1" passes.
            return input.All(ch => !Char.IsLetter(ch) || Char.IsUpper(ch));
        }
    }
}
