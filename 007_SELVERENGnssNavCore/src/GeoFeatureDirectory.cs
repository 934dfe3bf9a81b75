/*
 * Models a folder tree of geo-feature files, built by hand with Add or by FindAll scanning the
 * disk, and exports the whole tree to a single CSV, KML or KMZ file. FindAll walks subdirectories
 * recursively and wraps every file in a LazyProxy. Export resets the static track and waypoint
 * index counters. It then either flattens every feature into one CSV list or builds nested KML
 * folders mirroring the tree, with the shared schemas and styles added once at document level.
 */
using System;
using System.IO;
using SharpKml.Dom;
using SELVEREN.GnssNav.Core.Data;
using System.Collections.Generic;
using System.Linq;


namespace SELVEREN.GnssNav.Core
{
    public class GeoFeatureDirectory
    {
        public const string KML_EXTENSION = ".kml";
        public const string KMZ_EXTENSION = ".kmz";
        public const string CSV_EXTENSION = ".csv";

        private readonly string _name;
        private readonly string _path;
        private readonly IList<GeoFeatureFileProxy> _files = new List<GeoFeatureFileProxy>();
        private readonly IList<GeoFeatureDirectory> _subdirectories = new List<GeoFeatureDirectory>();

        public GeoFeatureDirectory(string directoryPath)
        {
            // Name is the last path segment, so "data/trips" gives "trips".
            _name = Path.GetFileName(directoryPath);
            _path = directoryPath;
        }

        public IList<GeoFeatureFileProxy> Files
        {
            get { return _files; }
        }

        public string Name
        {
            get { return _name; }
        }

        public IList<GeoFeatureDirectory> Directories
        {
            get { return _subdirectories; }
        }

        public void Add(GeoFeatureFileProxy fileProxy)
        {
            _files.Add(fileProxy);
        }

        public void Add(GeoFeatureDirectory subdirectory)
        {
            _subdirectories.Add(subdirectory);
        }

        public void Export(string filepath)
        {
            // An existing target makes Export throw IOException instead of overwriting, and a
            // missing parent directory is created.
            if (File.Exists(filepath))
            {
                throw new IOException(string.Format("{0} already exists", filepath));
            }

            var dest = Path.GetDirectoryName(filepath);
            if (!string.IsNullOrEmpty(dest) && !Directory.Exists(dest)) Directory.CreateDirectory(dest);

            // The static Track and Waypoint counters are reset to 1 before each export.
            Track.TrackIndex = 1;
            Waypoint.WaypointIndex = 1;
            // Only a .csv extension, in any letter case, takes the CSV route; every other
            // extension goes to the KML or KMZ writer.
            string fileExt = Path.GetExtension(filepath).ToLower();

            if (fileExt == CSV_EXTENSION)
            {
                ExportToCsv(filepath);
                return;
            
            }  
            
            ExportToKml(filepath); // For KML and KMZ
        }

        /// <summary>
        /// Proxies that GetFeatures had to open are collected so they can be closed after the CSV
        /// is written, while proxies that were already open stay open.
        /// </summary>
        private void ExportToCsv(string filepath)
        {
            var opened = new List<GeoFeatureFileProxy>();
            IList<IGeoFeature> features = GetFeatures(opened);
            App.Logger.Debug(string.Format("Found {0} items to export", features.Count));
            GeoFeatureHelper<IGeoFeature>.ToCsv(features, filepath);

            // Files opened for the export are closed once it is written.
            foreach (var proxy in opened)
            {
                proxy.Close();
            }
        }

        /// <summary>
        /// Collects features depth first, so all features from subdirectories come before this
        /// directory's own files. A proxy whose Type is null is opened here and appended to opened,
        /// and a proxy whose Features is null contributes nothing.
        /// </summary>
        private IList<IGeoFeature> GetFeatures(IList<GeoFeatureFileProxy> opened)
        {
            var features = new List<IGeoFeature>();

            // Flatten All Directories First

            foreach (var subDir in Directories)
            {
                var dirFeats = subDir.GetFeatures(opened);
                features.AddRange(dirFeats);
            }

            // Flatten All Files

            foreach (var proxy in Files)
            {
                if (proxy.Type == null)
                {
                    proxy.Open();
                    opened.Add(proxy);
                }
                
                if(proxy.Features != null) features.AddRange(proxy.Features);
            }

            return features;
        }

        /// <summary>
        /// Builds one KML document holding the folder tree plus the waypoint, track and coordinate
        /// schemas and styles.
        /// </summary>
        private void ExportToKml(string filepath)
        {
            var document = new Document();
            var folder = ToKmlFolder();
            document.AddFeature(folder);

            var wpSchema = Waypoint.CreateWaypointSchema();
            var wpStyle = Waypoint.CreateWaypointStyle();
            document.AddSchema(wpSchema);
            document.AddStyle(wpStyle);

            var trSchema = Track.CreateTrackSchema();
            var trStyle = Track.CreateTrackStyle();
            document.AddSchema(trSchema);
            document.AddStyle(trStyle);

            var coordSchema = Coordinate.CreateCoordinateSchema();
            document.AddSchema(coordSchema);

            var kml = new Kml {Feature = document};
            var s = new SharpKml.Base.Serializer();
            s.Serialize(kml);

            // A target extension other than .kml or .kmz is replaced with .kml, so "out.txt" is
            // saved as "out.kml".
            string fileExt = Path.GetExtension(filepath).ToLower();
            if (fileExt != KML_EXTENSION && fileExt != KMZ_EXTENSION)
            {
                filepath = Path.ChangeExtension(filepath, KML_EXTENSION);
                fileExt = KML_EXTENSION;
            }

            var kmlFile = SharpKml.Engine.KmlFile.Create(kml, true);

            // KMZ output packs the same KML file into an archive before saving.
            if (fileExt == KMZ_EXTENSION)
            {
                var kmzFile = SharpKml.Engine.KmzFile.Create(kmlFile);
                kmzFile.Save(filepath);
            }
            else
            {
                kmlFile.Save(filepath);
            }
        }

        /// <summary>
        /// Uses the folder returned by ToKmlFeature for this directory's files when it is one.
        /// Otherwise it wraps any single returned feature in a new folder named after the
        /// directory. Subdirectory folders are then appended recursively.
        /// </summary>
        private Folder ToKmlFolder()
        {
            Folder folder;

            Feature feat = GeoFeatureFileProxy.ToKmlFeature(Name, Files);

            if (feat is Folder)
            {
                folder = feat as Folder;
            }
            else
            {
                folder = new Folder {Name = Name};
                if (feat != null) folder.AddFeature(feat);
            }

            foreach (GeoFeatureDirectory subDir in Directories)
            {
                folder.AddFeature(subDir.ToKmlFolder());
            }

            return folder;
        }

        /// <summary>
        /// Compares the lowered extension including its dot, so ".KMZ" passes and "kml" without a
        /// dot does not.
        /// </summary>
        public static bool IsSupportedExtension(string extension)
        {
            extension = extension.ToLower();
            if (extension.Equals(KML_EXTENSION) || extension.Equals(CSV_EXTENSION) || extension.Equals(KMZ_EXTENSION)) return true;
            return false;
        }

        public static IList<string> GetSupportedExtensions()
        {
            return new List<string>() { KML_EXTENSION, CSV_EXTENSION, KMZ_EXTENSION };
        }

        /// <summary>
        /// Does nothing if the path does not exist. Subdirectories are scanned and added before
        /// files, and every file is added whatever its extension.
        /// </summary>
        public void FindAll()
        {
            if (!Directory.Exists(_path)) return;

            string[] directories = Directory.GetDirectories(_path);

            foreach (string subdirectory in directories)
            {
                var newDirectory = new GeoFeatureDirectory(subdirectory);
                newDirectory.FindAll();
                Add(newDirectory);
            }

            string[] files = Directory.GetFiles(_path);

            foreach (string file in files)
            {
                Add(new LazyProxy(file));
            }
        }

        /// <summary>
        /// Any extension other than .csv or .kmz, including an empty one, maps to Kml.
        /// </summary>
        public static GeoFeatureFormat FormatFromExtension(string extension)
        {
            if (extension.ToLower().Equals(CSV_EXTENSION)) 
                return GeoFeatureFormat.Csv;

            if (extension.ToLower().Equals(KMZ_EXTENSION))
                return GeoFeatureFormat.Kmz;

            return GeoFeatureFormat.Kml;
            
        }

        public static GeoFeatureFormat GetFormatFromFilepath(string filepath)
        {
            string fileExt = Path.GetExtension(filepath);
            return FormatFromExtension(fileExt);
        }
    }
}
