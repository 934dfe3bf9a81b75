/*
 * Describes a geographic feature source on disk, either a single file or a directory, whose path
 * must exist when the proxy is built. Its last write time is recorded at that moment. Identity
 * rests on the path, the directory flag and that timestamp. Subclasses open the source, expose its
 * features, build navigation and convert themselves to KML. The static helpers merge several
 * proxies into one KML document and write it to disk.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SELVEREN.GIS.Positioning;
    using SharpKml.Base;
    using SharpKml.Dom;

    public abstract class GeoFeatureFileProxy : IEquatable<GeoFeatureFileProxy>
    {
        private readonly bool _isDirectory;
        
        /// <summary>
        /// This is read once in the constructor and never refreshed, including by UpdateFilepath.
        /// </summary>
        private readonly DateTime _lastUpdated;

        private string _originalFilepath;

        /// <summary>
        /// Throws InvalidOperationException if the directory or file is missing.
        /// </summary>
        protected GeoFeatureFileProxy(string filepath, bool isDirectory)
        {
            _originalFilepath = filepath;
            _isDirectory = isDirectory;
            if (isDirectory)
            {
                if (!Directory.Exists(filepath))
                {
                    throw new InvalidOperationException(string.Format("Proxy must point to a valid directory path.  {0} does not exist", filepath));
                }
            }
            else if (!File.Exists(_originalFilepath))
            {
                throw new InvalidOperationException(string.Format("Proxy must point to a valid file path.  {0} does not exist", filepath));
            }

            _lastUpdated = isDirectory ? Directory.GetLastWriteTime(_originalFilepath) : File.GetLastWriteTime(_originalFilepath);
        }

        /// <summary>
        /// The path feeds Equals and GetHashCode, so changing it changes the proxy's identity while
        /// LastUpdated keeps the old file's time. A proxy already stored in a hashed collection
        /// will then no longer be found there.
        /// </summary>
        public void UpdateFilepath(string filepath)
        {
            _originalFilepath = filepath;
        }
        
        public abstract INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint);

        public DateTime LastUpdated
        {
            get { return _lastUpdated; }
        }

        public Exception Error { get; protected set; }

        public abstract GnssPosition GetFirstOrDefault();
        
        public string OriginalFilepath
        {
            get { return _originalFilepath; }
        }

        public bool IsDirectory
        {
            get { return _isDirectory; }
        }

        /// <summary>
        /// For "C:\maps\route.kml" this gives "route".
        /// </summary>
        public string Filename
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_originalFilepath);
            }
        }

        public bool Extracted { get; protected set; }

        public string ExtractionDirectory { get; protected set; }

        public FeatureFileType? Type { get; protected set; }

        public abstract IEnumerable<IGeoFeature> Features { get; }

        public abstract void Open();

        public bool Equals(GeoFeatureFileProxy other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // string.Equals here is ordinal and case-sensitive, so paths that differ only in
            // letter case are not equal. This typed overload does not compare runtime types.
            return string.Equals(_originalFilepath, other._originalFilepath) && _isDirectory.Equals(other._isDirectory)
                   && _lastUpdated.Equals(other._lastUpdated);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so two different subclasses with the same
            // path, flag and timestamp are unequal through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((GeoFeatureFileProxy)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The fields are combined with the same three values that Equals compares. The
                // multiplier 397 spreads the bits, and unchecked lets the products wrap on
                // overflow instead of throwing.
                int hashCode = _originalFilepath != null ? _originalFilepath.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ _isDirectory.GetHashCode();
                hashCode = (hashCode * 397) ^ _lastUpdated.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(GeoFeatureFileProxy left, GeoFeatureFileProxy right)
        {
            // object.Equals returns true when both sides are null, false when only one is, and
            // otherwise calls the virtual Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(GeoFeatureFileProxy left, GeoFeatureFileProxy right)
        {
            return !Equals(left, right);
        }

        public abstract string ExtractFeatures();

        public abstract string ExtractFeatures(string extractToPath);

        public abstract void Close();

        public static void ExportToFile(string filepath, List<GeoFeatureFileProxy> featureProxies)
        {
            App.Logger.Info(string.Format("Exporting {0} items to {1}", featureProxies.Count, filepath));
            // The document name is the target's file name with its extension. With an empty list
            // the feature is null.
            var feature = ToKmlFeature(Path.GetFileName(filepath), featureProxies);
            var kml = new Kml();
            kml.Feature = feature;
            var serializer = new Serializer();
            serializer.Serialize(kml);
            // File.Create overwrites any existing file at this path.
            using (FileStream fileStream = File.Create(filepath))
            {
                using (var writer = new StreamWriter(fileStream))
                {
                    writer.Write(serializer.Xml);
                }
            }
        }

        public static Feature ToKmlFeature(string name, IList<GeoFeatureFileProxy> kmlStuff)
        {
            if (kmlStuff == null || kmlStuff.Count == 0)
            {
                return null;
            }

            // A single proxy's feature is returned unwrapped, with no folder and without the given
            // name.
            if (kmlStuff.Count == 1)
            {
                return kmlStuff[0].ToKmlFeature();
            }

            var folder = new Folder();
            folder.Name = Path.GetFileName(name);
            // Proxies that yield no feature are skipped. Three proxies, one returning null, give a
            // folder holding two features.
            foreach (var kml in kmlStuff)
            {
                var f = kml.ToKmlFeature();
                if (f != null)
                {
                    folder.AddFeature(f);
                }
            }

            return folder;
        }

        protected abstract Feature ToKmlFeature();

        public abstract void Open(bool quickOpen);

        /// <summary>
        /// Moves only when the proxy has exactly one feature. Otherwise it returns silently without
        /// moving anything.
        /// </summary>
        public void Move(string newFilepath)
        {
            if (Features.Count() != 1)
            {
                return;
            }

            var feature = Features.First();
            feature.Move(newFilepath);
        }
    }
}
