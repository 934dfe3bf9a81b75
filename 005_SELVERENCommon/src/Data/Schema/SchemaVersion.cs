/*
 * A schema version of a major and a minor number. Two versions are equal when both numbers are,
 * which SchemaUpdateList relies on to find the next step of an upgrade path.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace SELVEREN.Common.Data.Schema
{
    [Serializable]
    [XmlType(Namespace = "http://www.vendor.example/sahara/schemaversion")]
    public class SchemaVersion : IEquatable<SchemaVersion>
    {
        [Flags]
        public enum FormatPartFlags
        {
            Major = 1,
            Minor = 2
        }

        public SchemaVersion()
        {
        }

        public SchemaVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; set; }

        public int Minor { get; set; }

        public static bool operator ==(SchemaVersion left, SchemaVersion right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SchemaVersion left, SchemaVersion right)
        {
            return !Equals(left, right);
        }

        public bool Equals(SchemaVersion other)
        {
            return !ReferenceEquals(null, other) && other.Major == Major && other.Minor == Minor;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SchemaVersion);
        }

        public override int GetHashCode()
        {
            return (Major * 397) ^ Minor;
        }

        /// <summary>
        /// The chosen parts joined by a dot: Major gives "2", Major | Minor gives "2.1".
        /// </summary>
        public string ToString(FormatPartFlags parts)
        {
            if (parts == FormatPartFlags.Major)
            {
                return Major.ToString(CultureInfo.InvariantCulture);
            }

            if (parts == FormatPartFlags.Minor)
            {
                return Minor.ToString(CultureInfo.InvariantCulture);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Major, Minor);
        }

        public override string ToString()
        {
            return ToString(FormatPartFlags.Major | FormatPartFlags.Minor);
        }
    }
}
