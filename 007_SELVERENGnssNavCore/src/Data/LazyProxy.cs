/*
 * Stands in for an imported feature file that has not been opened yet, and loads its features on
 * demand. Open picks CSV or KML parsing by file extension and fills Contents with tracks or
 * waypoints. It then sets Type to single, multi or invalid according to how many features were
 * found. The export, first-position and navigation members work from Contents. ToKmlFeature opens
 * and closes the file itself when Type is not yet set.
 */
using System;
using System.IO;
using System.Linq;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SELVEREN.GnssNav.Core.Csv;
using SELVEREN.GnssNav.Core.Data;
using SharpKml.Engine;

namespace SELVEREN.GnssNav.Core.Data
{
    /// <summary>
    /// Lazy route proxy used by portable gisproxy to unify access. For when a file is
    /// imported and initialized but the route itself is still not opened;
    /// </summary>
    internal class LazyProxy : GeoFeatureFileProxy<IGeoFeature>
    {
        

        public LazyProxy(string filepath) : base(filepath, false)
        {
        }

        public override void Open()
        {
            var ext = Path.GetExtension(OriginalFilepath);

            // Any extension other than .csv, in any letter case, is loaded as KML.
            if (ext.ToLower() == ".csv")
            {
                try
                {
                    using (var stream = new StreamReader(OriginalFilepath))
                    {
                        // two passes
                        var importer = new CsvImporter(stream, false);
                        var importer2 = new CsvImporter(stream, false);

                        var extraction = importer.GetEnumerableExtraction();

                        if (extraction != null && extraction.Header != null)
                        {
                            // The type column is found by the literal enum name, and column 0 is
                            // used when it is missing.
                            var typeHeader = extraction.Header.IndexOf(CsvHeaders.Type.ToString());

                            if (typeHeader < 0)
                            {
                                typeHeader = 0;
                            }

                            var parser = importer2.GetEnumerableExtraction();

                            // The type value in the first row alone decides the kind of the whole
                            // file.
                            var type = parser.Select(line => line[typeHeader]).FirstOrDefault();

                            if (!string.IsNullOrEmpty(type))
                            {
                                var t = type[0];

                                // A value starting with T or t loads a track straight from the
                                // file path; anything else builds waypoints from the first
                                // importer's payload. An empty value leaves Contents unset, so the
                                // file ends up as InvalidFormat.
                                if (t == 'T' || t == 't')
                                {
                                    Contents = Track.FromCsv(OriginalFilepath, false, out var states);

                                }
                                else
                                {
                                    Contents = Waypoint.FromCsv(importer.ExtractCsvPayload().CsvPayload);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A CSV failure returns here and skips the classification below.
                    App.Logger.Error(e.Message, e);
                    Type = FeatureFileType.InvalidFormat;
                    return;
                }
            }
            else
            {
                try
                {

                    var file = KmlFile.Load(OriginalFilepath);

                    if (file.Root != null)
                    {
                        // A KML file carrying an object with this id tries waypoints first,
                        // otherwise tracks first. Either way, the other kind is tried when the
                        // first yields nothing.
                        var d = file.FindObject("WaypointSchemaId");


                        if (d == null)
                        {
                            Contents = Track.FromKml(file.Root).ToArray();

                            if (Contents == null || Contents.Length == 0)
                            {
                                Contents = Waypoint.FromKml(file.Root).ToArray();
                            }
                        }
                        else
                        {

                            Contents = Waypoint.FromKml(file.Root).ToArray();

                            if (Contents == null || Contents.Length == 0)
                            {
                                Contents = Track.FromKml(file.Root).ToArray();
                            }
                        }
                    }


                }
                catch (Exception e)
                {

                    // KML failures are only logged. The check below then marks the file
                    // InvalidFormat if Contents is empty.
                    App.Logger.Error(e.Message, e);
                }

            }

            if (Contents != null && Contents.Length > 0)
            {
                // One feature gives SingleFeatureFile, and two or more give MultiFeatureFile.
                Type = Contents.Length == 1 ? FeatureFileType.SingleFeatureFile : FeatureFileType.MultiFeatureFile;
            }
            else
            {
                Type = FeatureFileType.InvalidFormat;
            }
        }

        public override void Close()
        {
            if (Contents == null || Features == null)
            {
                return;
            }

            foreach (var f in Contents)
            {
                f.Close();
            }


        }

        protected override SharpKml.Dom.Feature ToKmlFeature()
        {
            // An unset Type means Open has not run yet, so the file is opened just for this export
            // and closed again.
            var wasOpened = !Type.HasValue;
            if (wasOpened) Open();
            if (Contents == null || Contents.Length == 0) return null;

            var tracks = Contents.OfType<Track>().ToArray();
            // When any track exists, only tracks are exported and waypoints are dropped. Otherwise
            // all waypoints are exported.
            var feature = tracks.Length > 0
                ? Track.ToKmlFeature(Filename, tracks, TrackProxy.ExportType)
                : Waypoint.ToKmlFeature(Filename, Contents.OfType<Waypoint>().ToArray());
            if (wasOpened) Close();
            return feature;
        }

        public override GnssPosition GetFirstOrDefault()
        {
            var first = Contents != null ? Contents.FirstOrDefault() : null;
            var track = first as Track;
            // A track yields its first position, or null when it has no positions. Any other item
            // is returned only if it is a GnssPosition.
            if (track != null) return track.Count > 0 ? track.First : null;
            return first as GnssPosition;
        }

        public override INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint)
        {
            if (Contents == null || Contents.Length == 0) return null;

            // Only the first item is checked for being a track. A single waypoint gets a
            // single-point provider, and any other count, including zero, goes to the
            // multi-waypoint provider.
            var track = Contents[0] as Track;
            if (track != null) return track.GetNavigationProvider(startPoint);

            var waypoints = Contents.OfType<Waypoint>().ToArray();
            return waypoints.Length == 1
                ? (INavigationProvider)new SingleWaypointNavigationProvider(waypoints[0])
                : new MultiWaypointNavigationProvider(waypoints.Cast<Point3D>().ToList());
        }

        /// <summary>
        /// The quickOpen flag is ignored, and a full Open is done.
        /// </summary>
        public override void Open(bool quickOpen)
        {
            Open();
        }
    }
}
