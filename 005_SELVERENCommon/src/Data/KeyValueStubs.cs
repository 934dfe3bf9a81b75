using System;
using System.Globalization;
using System.Linq;

namespace SELVEREN.Common.Data
{
    /// <summary>
    /// Helper class for dealing with the KeyValueRepository.
    /// </summary>
    public static class KeyValueStubs
    {
        #region Static String

        /// <summary>
        /// Stub method for generating a string without converting it.
        /// </summary>
        public static readonly Func<String, String> StringIn = value => value;

        /// <summary>
        /// Stub method for retriving the value and converting back to a
        /// string.
        /// </summary>
        public static readonly Func<String, String> StringOut = value => value;

        #endregion

        #region Static Integer

        /// <summary>
        /// Stub method for generating an integer.
        /// </summary>
        public static readonly Func<Int32, String> IntIn =
            value => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Stub method for generating a nullable integer.
        /// </summary>
        public static readonly Func<Int32?, String> NullableIntIn =
            value => value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : String.Empty;

        /// <summary>
        /// Stub method for retrieving an integer as a string;
        /// </summary>
        public static readonly Func<String, Int32> IntOut =
            value => String.IsNullOrEmpty(value) ? 0 : Int32.Parse(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Stub method for retrieving a nullable integer as a string.
        /// </summary>
        public static readonly Func<String, Int32?> NullableIntOut =
            value => String.IsNullOrEmpty(value) ? null : (Int32?)Int32.Parse(value, CultureInfo.InvariantCulture);

        #endregion

        #region Static Double

        /// <summary>
        /// Stub methdod for generating a double.
        /// </summary>
        public static readonly Func<Double, String> DoubleIn =
            value => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Stub method for generating a nullable double.
        /// </summary>
        public static readonly Func<Double?, String> NullableDoubleIn =
            value => value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : String.Empty;

        /// <summary>
        /// Stub method for retrieving a double from a string;
        /// </summary>
        public static readonly Func<String, Double> DoubleOut =
            value => String.IsNullOrEmpty(value) ? 0d : Double.Parse(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Stub method for retrieving a nullable double from a string.
        /// </summary>
        public static readonly Func<String, Double?> NullableDoubleOut =
            value => String.IsNullOrEmpty(value) ? null : (Double?)Double.Parse(value, CultureInfo.InvariantCulture);

        #endregion

        #region Static DateTime

        /// <summary>
        /// Stub method for generating a string from a DateTime.
        /// </summary>
        public static readonly Func<DateTime, String> DateTimeIn =
            value => value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);

        /// <summary>
        /// Stub method for retrieving a DateTime from a string.
        /// </summary>
        public static readonly Func<String, DateTime> DateTimeOut =
            value => DateTime.ParseExact(value, "o", CultureInfo.InvariantCulture);

        #endregion

        #region Static TimeSpan

        /// <summary>
        /// Stub method for generating a string from a TimeSpan.
        /// </summary>
        public static readonly Func<TimeSpan, String> TimeSpanIn =
            value => value.ToString();

        /// <summary>
        /// Stub method for generating a string from a nullable TimeSpan.
        /// </summary>
        public static readonly Func<TimeSpan?, String> NullableTimeSpanIn =
            value => value.HasValue ? value.Value.ToString() : String.Empty;

        /// <summary>
        /// Stub method for retrieving a TimeSpan from a string.
        /// </summary>
        public static readonly Func<String, TimeSpan> TimeSpanOut =
            value => String.IsNullOrEmpty(value) ? default(TimeSpan) : TimeSpan.Parse(value);

        /// <summary>
        /// Stub method for retrieving a nullable TimeSpan from a string.
        /// </summary>
        public static readonly Func<String, TimeSpan?> NullableTimeSpanOut =
            value => String.IsNullOrEmpty(value) ? null : (TimeSpan?) TimeSpan.Parse(value);

        #endregion
    }
}
