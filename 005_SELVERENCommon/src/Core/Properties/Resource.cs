/*
 * The unit labels that Units.Unit shows, read from the embedded resource
 * SELVEREN.Common.Core.Properties.Resource.resources (Resource.resx beside this file).
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace SELVEREN.Common.Core.Properties
{
    /// <summary>
    /// Typed access to the unit label strings: each property forwards to Get, which looks the
    /// string up using the property's own name as the key.
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// The base name must match the embedded resource's name; if it does not, the first lookup
        /// throws MissingManifestResourceException. Created once and shared by every property.
        /// </summary>
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("SELVEREN.Common.Core.Properties.Resource", typeof(Resource).Assembly);

        /// <summary>
        /// The compiler passes the calling member name to Get, so this property reads the key
        /// ExtensionMethods_ToLongString_bushels_per_acre; renaming the property changes the key it
        /// asks for.
        /// </summary>
        internal static string ExtensionMethods_ToLongString_bushels_per_acre { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_bytes { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_count { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_cubic_centimeters { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_cubic_inches { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_degrees_Fahrenheit { get { return Get(); } }
        /// <summary>
        /// Spelled celcius in the key; the resource entry must use the same spelling.
        /// </summary>
        internal static string ExtensionMethods_ToLongString_degrees_celcius { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_feet { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_grams { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_grams_per_hectoliter { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_hectoliters_per_hectare { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_kilograms { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_kilograms_per_hectare { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_kilograms_per_hectoliter { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_megahertz { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_meters { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_microseconds { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_microvolts { get { return Get(); } }
        /// <summary>
        /// Each access runs a fresh lookup; this class keeps no copy, so a change of UI culture
        /// takes effect on the next read.
        /// </summary>
        internal static string ExtensionMethods_ToLongString_milliseconds { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_millivolts { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_packets { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_percent { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_pounds { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_pounds_per_acre { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_pounds_per_bushel { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_tons_per_acre { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_tons_per_hectare { get { return Get(); } }
        internal static string ExtensionMethods_ToLongString_volts { get { return Get(); } }
        /// <summary>
        /// The short labels follow the same rule: each property name, such as
        /// ExtensionMethods_ToShortString_Mhz, is the resource key, so it must match a
        /// Resource.resx entry exactly, case included.
        /// </summary>
        internal static string ExtensionMethods_ToShortString_Inch { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_Mhz { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_V { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_bu_ac { get { return Get(); } }
        /// <summary>
        /// Reads the key ExtensionMethods_ToShortString_cnt, built the same way as every other
        /// property here.
        /// </summary>
        internal static string ExtensionMethods_ToShortString_cnt { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_ft { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_hL_ha { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_kg_hL { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_kg_ha { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_lb { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_lb_bu { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_lbs_ac { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_m { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_mV { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_ms { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_t_ac { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_t_ha { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_uV { get { return Get(); } }
        internal static string ExtensionMethods_ToShortString_us { get { return Get(); } }
        /// <summary>
        /// Keys without the ExtensionMethods prefix are looked up the same way; the prefix is part
        /// of the key, not something Get adds.
        /// </summary>
        internal static string ToLongString_Centimeters { get { return Get(); } }
        internal static string ToLongString_FeetPerSecond { get { return Get(); } }
        internal static string ToLongString_Hertz { get { return Get(); } }
        internal static string ToLongString_Inches { get { return Get(); } }
        internal static string ToLongString_Kilometers { get { return Get(); } }
        internal static string ToLongString_KilometersPerHour { get { return Get(); } }
        internal static string ToLongString_Knots { get { return Get(); } }
        internal static string ToLongString_MetersPerSecond { get { return Get(); } }
        internal static string ToLongString_Miles { get { return Get(); } }
        internal static string ToLongString_MilesPerHour { get { return Get(); } }
        internal static string ToLongString_Millimeters { get { return Get(); } }
        internal static string ToLongString_NauticalMiles { get { return Get(); } }
        internal static string ToLongString_Yards { get { return Get(); } }
        /// <summary>
        /// Each short label is a separate resource entry from its long counterpart, as with
        /// ToLongString_Knots and ToShortString_Knots.
        /// </summary>
        internal static string ToShortString_Centimeters { get { return Get(); } }
        internal static string ToShortString_FeetPerSecond { get { return Get(); } }
        internal static string ToShortString_Hertz { get { return Get(); } }
        internal static string ToShortString_Kilometers { get { return Get(); } }
        internal static string ToShortString_KilometersPerHour { get { return Get(); } }
        internal static string ToShortString_Knots { get { return Get(); } }
        internal static string ToShortString_MetersPerSecond { get { return Get(); } }
        internal static string ToShortString_Miles { get { return Get(); } }
        internal static string ToShortString_MilesPerHour { get { return Get(); } }
        internal static string ToShortString_Millimeters { get { return Get(); } }
        internal static string ToShortString_NauticalMiles { get { return Get(); } }
        internal static string ToShortString_Yards { get { return Get(); } }
        /// <summary>
        /// A leading underscore is part of the key too: this property reads the entry named _g.
        /// </summary>
        internal static string _g { get { return Get(); } }
        internal static string _g_hL { get { return Get(); } }
        internal static string _kg { get { return Get(); } }
        internal static string _percent { get { return Get(); } }
        /// <summary>
        /// Names such as cmCubic and degreeFerenheit are used as keys exactly as spelled, so the
        /// resx entries must carry the same spelling.
        /// </summary>
        internal static string cmCubic { get { return Get(); } }
        internal static string degreeCelsius { get { return Get(); } }
        internal static string degreeFerenheit { get { return Get(); } }
        /// <summary>
        /// Like every property here, this getter takes no argument and depends only on its own name
        /// and the current UI culture.
        /// </summary>
        internal static string inchCubic { get { return Get(); } }

        /// <summary>
        /// CallerMemberName fills name at compile time with the calling property's name, so callers
        /// pass nothing; inside a getter the name is the property name without a get_ prefix.
        /// </summary>
        private static string Get([CallerMemberName] string name = null)
        {
            // GetString uses the current UI culture and falls back to the neutral resources; a key
            // found nowhere yields null rather than an exception.
            return ResourceManager.GetString(name);
        }
    }
}
