/*
 * Represents a version as major, minor, patch, a build type and a build number. It converts to and
 * from a four-part Version by packing the type and number into the revision. Alpha, Beta and
 * Release each own a band of 10000 revision values starting at 20000, 30000 and 40000, and the
 * build number is the offset within that band. SemanticVersion formats the fields unless an
 * assembly informational version was found, in which case that text is returned as is. Equality
 * and hashing use only the five numeric fields, not the informational text.
 */
using SELVEREN.Common;
using System.Reflection;
using System.Linq;
namespace System
{
    public class VersionEx
    {
        private readonly string _informationalVersion;

        public VersionEx(int major, int minor, int patch, BuildType buildType, int buildNumber)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            BuildType = buildType;
            BuildNumber = buildNumber;
        }

        public VersionEx(Version version)
        {
            Major = version.Major;
            Minor = version.Minor;
            // Version.Build becomes Patch, and the revision is split into build type and build
            // number.
            Patch = version.Build;
            BuildType = GetBuildType(version.Revision);
            BuildNumber = GetBuildNumber(version.Revision);
        }

        /// <summary>
        /// Only FromAssembly supplies an informational version.
        /// </summary>
        private VersionEx(Version version, string informationalVersion)
            : this(version)
        {
            _informationalVersion = informationalVersion;
        }

        public int BuildNumber { get; private set; }
        public BuildType BuildType { get; private set; }
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Patch { get; private set; }

        public string SemanticVersion
        {
            get
            {
                // The informational text replaces the computed string entirely, even when it
                // disagrees with the numeric fields.
                if (!string.IsNullOrEmpty(_informationalVersion))
                {
                    return _informationalVersion;
                }
                string version = $"{Major}.{Minor}.{Patch}";

                // Example: 1.2.3 at build 7 gives 1.2.3-dev.7 for Development and 1.2.3-alpha.7
                // for Alpha, while Release drops the suffix.
                switch (BuildType)
                {
                    case BuildType.Development:
                        return version + $"-{"dev"}.{BuildNumber}";
                    case BuildType.Alpha:
                        return version + $"-{BuildType.Alpha.ToString().ToLower()}.{BuildNumber}";
                    case BuildType.Beta:
                        return version + $"-{BuildType.Beta.ToString().ToLower()}.{BuildNumber}";
                    case BuildType.Release:
                        return version;
                    default:
                        // Thrown for any BuildType value other than the four handled cases.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public Version Version
        {
            // Example: 2.0.1 Beta build 12 packs to revision 30012, which reads back as Beta 12. A
            // build number of 10000 or more spills into the next band, so Alpha 10000 becomes
            // 30000 and reads back as Beta 0.
            get { return new Version(Major, Minor, Patch, GetBuildTypeOffset(BuildType) + BuildNumber); }
        }

        private static int GetBuildTypeOffset(BuildType buildType)
        {
            switch (buildType)
            {
                case BuildType.Alpha:
                    return 20000;
                case BuildType.Beta:
                    return 30000;
                case BuildType.Release:
                    return 40000;
                default:
                    // Development and any other type get offset 0, so Development build 5 writes
                    // revision 5.
                    return 0;
            }
        }

        public static VersionEx FromAssembly(Assembly assembly)
        {
            Version version = assembly.GetName().Version;

            // Only the first informational attribute is used; without one, SemanticVersion is
            // computed from the numeric fields.
            var attribute = (AssemblyInformationalVersionAttribute) assembly
                .GetCustomAttributes(typeof (AssemblyInformationalVersionAttribute), false)
                .FirstOrDefault();
            if (attribute != null)
            {
                return new VersionEx(version, attribute.InformationalVersion);
            }

            return new VersionEx(version);
        }

        public static VersionEx FromCurrentAssembly()
        {
            // GetExecutingAssembly returns the assembly containing this code, not the caller's.
            return FromAssembly(Assembly.GetExecutingAssembly());
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // Requires an exact type match, so an instance of a subclass never equals a base
            // instance.
            if (obj.GetType() != GetType()) { return false; }
            return Equals((VersionEx)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XOR-ing mixes the five fields; unchecked lets overflow
                // wrap instead of throwing.
                var hashCode = BuildNumber;
                hashCode = (hashCode * 397) ^ (int)BuildType;
                hashCode = (hashCode * 397) ^ Major;
                hashCode = (hashCode * 397) ^ Minor;
                hashCode = (hashCode * 397) ^ Patch;
                return hashCode;
            }
        }

        protected bool Equals(VersionEx other)
        {
            return BuildNumber == other.BuildNumber && BuildType == other.BuildType && Major == other.Major && Minor == other.Minor && Patch == other.Patch;
        }

        private static int GetBuildNumber(int assemblyBuildNumber)
        {
            if (assemblyBuildNumber >= 20000 && assemblyBuildNumber < 30000)
            {
                return assemblyBuildNumber - 20000;
            }
            if (assemblyBuildNumber >= 30000 && assemblyBuildNumber < 40000)
            {
                return assemblyBuildNumber - 30000;
            }
            if (assemblyBuildNumber >= 40000 && assemblyBuildNumber < 50000)
            {
                return assemblyBuildNumber - 40000;
            }
            // Revisions below 10000 are kept as is, and those from 10000 to 19999 or of 50000 and
            // above lose 10000. So 10005 gives 5 and 50003 gives 40003, both typed Development.
            return assemblyBuildNumber >= 10000 ? assemblyBuildNumber - 10000 : assemblyBuildNumber;
        }

        private static BuildType GetBuildType(int assemblyBuildNumber)
        {
            if (assemblyBuildNumber >= 20000 && assemblyBuildNumber < 30000)
            {
                return BuildType.Alpha;
            }
            if (assemblyBuildNumber >= 30000 && assemblyBuildNumber < 40000)
            {
                return BuildType.Beta;
            }
            if (assemblyBuildNumber >= 40000 && assemblyBuildNumber < 50000)
            {
                return BuildType.Release;
            }

            // Anything outside 20000 to 49999, including the 10000 band, counts as Development.
            return BuildType.Development;
        }
    }
}
