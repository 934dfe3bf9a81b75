/*
 * Chooses output paths for a single point or line feature and writes it to disk as CSV, KMZ or
 * KML. Static helpers build a CSV header and export a whole list of features into one CSV file.
 * The header starts from the localized base columns and adds every custom-data key. File naming
 * reads and advances the shared track and waypoint counters on AppSettings.Default. It also stores
 * the chosen path back on the feature, so later calls with useExisting reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SELVEREN.GnssNav.Core.Csv;
using SELVEREN.GnssNav.Core.Settings;
using SharpKml;

namespace SELVEREN.GnssNav.Core.Data
{
    public class GeoFeatureHelper<T> where T : class, IGeoFeature
    {
        private readonly T _feature;

        public GeoFeatureHelper(T feature)
        {
            _feature = feature;
        }

        internal static IList<string> CreateHeader(params T[] tracks)
        {
            var t = tracks.Cast<IGeoFeature>().ToList();
			return CreateHeader(t);
        }

        internal static IList<string> CreateHeader(IList<T> tracks)
        {
            return CreateHeader(tracks.Cast<IGeoFeature>().ToList());
        }

        /// <summary>
        /// Keys are appended in first-seen order without duplicates. Features with keys {A,B} and
        /// {B,C} give the base columns followed by A, B, C.
        /// </summary>
        internal static IList<string> CreateHeader(IEnumerable<IGeoFeature> feature)
        {
            var header = CsvHelper.CreateLocalizedCsvHeader();
            foreach (var track in feature)
            {
                foreach (var pair in track.CustomData)
                {
                    if (!header.Contains(pair.Key)) header.Add(pair.Key);
                }
            }

            return header;
        }

        public static void ToCsv(IList<IGeoFeature> features, string filepath)
        {
            // The header is built from all features before the file is opened, so every feature
            // writes its row against the same column order.
            var header = CreateHeader(features);

            using (var sw = new StreamWriter(filepath))
            {
                var exporter = new CsvExporter(sw);
                exporter.WriteHeader(header);

                foreach (var f in features)
                {
                    f.ToCsv(header, exporter);
                }
            }
        }

        public string Save()
        {
            var filepath = CreateFilepath();
            Save(filepath, true);
            return filepath;
        }

        /// <summary>
        /// Because this path passes useExisting as true, a feature that already has a Filepath
        /// keeps that path, whatever format is requested.
        /// </summary>
        public string Save(GeoFeatureFormat format)
        {
            _feature.Filepath = CreateFilepath(format);
            Save(_feature.Filepath, true);
            return _feature.Filepath;
        }

        public string Save(bool overwrite, GeoFeatureFormat format)
        {
            _feature.Filepath = CreateFilepath(format);
            Save(_feature.Filepath, overwrite);
            return _feature.Filepath;
        }

        public string Save(bool overwrite)
        {
            Save(CreateFilepath(), overwrite);
            return _feature.Filepath;
        }
        
        public string CreateFilepath()
        {
            return CreateFilepath(GetDirectory());
        }

        /// <summary>
        /// Point geometries go to the waypoints location and line geometries to the tracks
        /// location. Any other geometry type throws.
        /// </summary>
        private string GetDirectory()
        {
            switch (_feature.Type)
            {
                case SELVEREN.GIS.Geometry.GeometryType.Point2D:
                case SELVEREN.GIS.Geometry.GeometryType.Point3D:
                    return Locations.Waypoints;

                case SELVEREN.GIS.Geometry.GeometryType.Line2D:
                case SELVEREN.GIS.Geometry.GeometryType.Line3D:
                    return Locations.Tracks;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

	    public string CreateFilepath(GeoFeatureFormat format)
	    {
		    return CreateFilepath(GetDirectory(), true, format);
	    }

	    /// <summary>
	    /// The directory is created before the existing-path check, so it exists even when the
	    /// stored path is returned. When the name is empty, the path comes from the settings prefix
	    /// and counter. Advancing that counter changes the shared settings object, but nothing here
	    /// saves it.
	    /// </summary>
	    public string CreateFilepath(string directoryPath, bool useExisting, GeoFeatureFormat format)
        {
            var extension = GetExtension(format);

            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
			
            string outputFile;
            int i;
			string newOutputFile;

			// A non-blank stored path wins outright, with no check of its extension or directory.
			if (useExisting && !_feature.Filepath.IsNullOrWhiteSpace())
			{
				App.Logger.Debug("Existing filepath will be used for track. " + _feature.Filepath);
				return _feature.Filepath;
			}

			// Named features use their file-safe name and add a counter on collision. "Trail.kml"
			// becomes "Trail (2).kml", then "Trail (3).kml", and so on.
			if (!_feature.Name.IsNullOrWhiteSpace())
			{
				outputFile = Path.Combine(directoryPath, Locations.ToFileSafeString(_feature.Name) + extension);
				i = 2;
				while (File.Exists(outputFile))
				{
					outputFile = Path.Combine(directoryPath,
					     Locations.ToFileSafeString(_feature.Name) + " (" + i + ")" + extension);
					i++;
				}
			}
			else
			{
				// With prefix "Track", counter 5 and step 1, an existing "Track 5.kml" moves the
				// counter to 6 and tries "Track 6.kml".
				if (_feature.Type == SELVEREN.GIS.Geometry.GeometryType.Line2D ||
				    _feature.Type == SELVEREN.GIS.Geometry.GeometryType.Line3D)
				{
					outputFile = Path.Combine(directoryPath,
				    AppSettings.Default.TrackSettings.Prefix + " " + AppSettings.Default.TrackSettings.CurrentIncrementValue +
				    extension);

					while (File.Exists(outputFile))
					{
						AppSettings.Default.TrackSettings.CurrentIncrementValue += AppSettings.Default.TrackSettings.IncrementStepSize;

						newOutputFile = Path.Combine(directoryPath,
						    AppSettings.Default.TrackSettings.Prefix + " " + AppSettings.Default.TrackSettings.CurrentIncrementValue +
						    extension);
						// If a step leaves the name unchanged, for example a step size of 0, the
						// loop could never end, so it throws instead.
						if (newOutputFile.Equals(outputFile))
						{
							throw new InvalidOperationException("Invalid filename");
						}

						outputFile = newOutputFile;
					}
				}
				else
				{
					outputFile = Path.Combine(directoryPath,
				    AppSettings.Default.WaypointSettings.Prefix + " " + AppSettings.Default.WaypointSettings.IncrementCurrentValue +
				    extension);

					// Waypoints follow the same counter scheme, using the waypoint prefix, current
					// value and step size.
					while (File.Exists(outputFile))
					{
						AppSettings.Default.WaypointSettings.IncrementCurrentValue += AppSettings.Default.WaypointSettings.IncrementStepSize;

						newOutputFile = Path.Combine(directoryPath,
						    AppSettings.Default.WaypointSettings.Prefix + ' ' + AppSettings.Default.WaypointSettings.IncrementCurrentValue +
						    extension);
						if (newOutputFile.Equals(outputFile))
						{
							throw new InvalidOperationException("Invalid filename");
						}

						outputFile = newOutputFile;
					}
				}
			}

            // The chosen path is stored on the feature, so the next call with useExisting returns
            // it.
            _feature.Filepath = outputFile;

            return outputFile;
        }

        public string CreateFilepath(string directoryPath)
        {
            return CreateFilepath(directoryPath, true);
        }

        public string CreateFilepath(string rootDir, bool useExisting)
        {
            // The format comes from the default file type in settings, mapped through
            // GeoFeatureDirectory.FormatFromExtension.
            return CreateFilepath(rootDir, useExisting, GeoFeatureDirectory.FormatFromExtension(AppSettings.Default.DefaultFileType));
        }

        /// <summary>
        /// Validation happens before anything touches disk. An empty path or a feature that cannot
        /// be saved throws IOException. An existing file is deleted only when overwrite is true;
        /// otherwise it throws. The writer is chosen from the lower-cased extension.
        /// </summary>
        public void Save(string filepath, bool overwrite)
        {
            if (string.IsNullOrEmpty(filepath)) throw new IOException("Filepath cannot be null or empty");

            if (!_feature.CanBeSaved())
                throw new IOException("Feature is in invalid state (no points collected) and cannot be saved");

            if (File.Exists(filepath))
            {
                if (overwrite)
                {
                    File.Delete(filepath);
                }
                else
                {
                    throw new IOException(string.Format("File already exists {0}", filepath));
                }
            }

            var dir = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            var ext = Path.GetExtension(filepath).ToLower();
            if (ext == ".csv")
            {
                _feature.ToCsv(filepath, overwrite);
            }
            else if (ext == GeoFeatureDirectory.KMZ_EXTENSION)
            {
                // The KML text is parsed into a SharpKml object tree, wrapped in a KmlFile and
                // then a KmzFile, and saved as a KMZ archive.
                var parser = new SharpKml.Base.Parser();
                parser.ParseString(_feature.ToKml(), false);
                SharpKml.Engine.KmzFile.Create(SharpKml.Engine.KmlFile.Create(parser.Root, true)).Save(filepath);
            }
            else
            {
                // Any extension other than .csv and the KMZ one is written as plain KML text.
                using (var sw = new StreamWriter(filepath))
                {
                    var kml = _feature.ToKml();
                    sw.Write(kml);
                    
                }
            }

            // Saved is raised only after the write has completed without throwing.
            if (Saved != null) Saved(this, EventArgs.Empty);
        }

        public event EventHandler Saved;

        internal static string GetExtension(GeoFeatureFormat format)
        {
            switch (format)
            {
                case GeoFeatureFormat.Kml:
                    return ".kml";

                case GeoFeatureFormat.Kmz:
                    return ".kmz";

                case GeoFeatureFormat.Csv:
                    return ".csv";

                default:
                    throw new ArgumentOutOfRangeException("format");
            }
        }

        /// <summary>
        /// Runs the parameterless Save on the thread pool. The chosen path is not passed back
        /// through the task.
        /// </summary>
        public Task SaveAsync()
        {
            return Task.Run(() => Save());
        }
    }
}
