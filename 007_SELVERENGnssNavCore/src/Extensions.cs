/*
 * Helpers that the core code calls in extension form and that no part declares: the whitespace test on
 * strings, the KML SimpleField type names and MobilePath's random file name.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.GnssNav.Core
{
    public static class StringExtensions
    {
        private static readonly Dictionary<string, Type> SimpleTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "string", typeof(string) }, { "int", typeof(int) }, { "uint", typeof(uint) }, { "short", typeof(short) },
            { "ushort", typeof(ushort) }, { "float", typeof(float) }, { "double", typeof(double) }, { "bool", typeof(bool) },
            { "datetime", typeof(DateTime) }, { "timespan", typeof(TimeSpan) }
        };

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// The type named by a KML SimpleField type; a name that is no known type (such as "note") is text.
        /// </summary>
        public static Type GetTypeFromSimpleName(this string name)
        {
            Type type;
            return name != null && SimpleTypes.TryGetValue(name, out type) ? type : typeof(string);
        }
    }
}

namespace System.IO
{
    public static class MobilePath
    {
        public static string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }
    }
}
