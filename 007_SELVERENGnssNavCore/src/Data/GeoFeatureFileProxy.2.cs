/*
 * Keeps the features of one file as a typed array, filled by a subclass's Open, and serves them as
 * the base class's feature list. It reports how many were loaded, except for large files, and can
 * write each feature back out to its own file.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    using System.Collections.Generic;
    using System.IO;

    public abstract class GeoFeatureFileProxy<T> : GeoFeatureFileProxy where T : class, IGeoFeature
    {
        protected GeoFeatureFileProxy(string filepath, bool isDirectory) : base(filepath, isDirectory)
        {
        }

        public int? TotalContents
        {
            get
            {
                if (Contents == null)
                {
                    return null;
                }

                // A proxy typed as a large file reports no count, even when Contents is set.
                if (Type != null && Type.Value == FeatureFileType.LargeFile && Type.HasValue)
                {
                    return null;
                }

                return Contents.Length;
            }
        }
        
        public T[] Contents { get; protected set; }

        public override IEnumerable<IGeoFeature> Features { get { return Contents; } }

        public override string ExtractFeatures()
        {
            // The default target is a path named after the file, without its extension, in the
            // file's own directory. For example, "C:\maps\route.kml" gives "C:\maps\route".
            return ExtractFeatures(Path.Combine(Path.GetDirectoryName(OriginalFilepath), Filename));
        }

        /// <summary>
        /// Saves each feature of the file to its own file, in the file's format, in the given directory.
        /// </summary>
        public override string ExtractFeatures(string extractToPath)
        {
            // Open runs only while no file type has been set. If Contents is still null
            // afterwards, the method returns null and leaves Extracted and ExtractionDirectory as
            // they were.
            if (!Type.HasValue) Open();
            if (Contents == null) return null;

            // The format comes from the source file's path, so every feature is saved in that
            // file's format.
            var format = GeoFeatureDirectory.GetFormatFromFilepath(OriginalFilepath);
            foreach (var feature in Contents)
            {
                feature.Save(feature.CreateFilepath(extractToPath, false, format), false);
            }

            Extracted = true;
            ExtractionDirectory = extractToPath;
            return extractToPath;
        }
    }
}
