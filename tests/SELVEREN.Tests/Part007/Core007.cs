/*
 * Shared setup for the Part007 tests. The static constructor points the app logger at log4net and
 * the default settings path into a fresh temp folder. The constants hold sample feature files, and
 * NewDir and Write make per-test folders and files under that root. Every class in the "Part007"
 * collection shares one Part007Files fixture, which xUnit disposes after the last of them; it
 * removes the temp root and any cache files that appeared meanwhile.
 */
extern alias lib;
using System;
using System.IO;
using System.Linq;
using lib::SELVEREN.GnssNav.Core;
using lib::SELVEREN.GnssNav.Core.Settings;
using Xunit;

namespace SELVEREN.Tests.Part007
{
    /// <summary>
    /// What the program's start sets before the core runs (App.Logger, the settings file), and the test files:
    /// a waypoint CSV and KML, a two-track CSV and a gx:Track KML.
    /// </summary>
    internal static class Core007
    {
        /// <summary>
        /// The rows are a full waypoint, a quoted name holding a comma with an empty depth, a
        /// lowercase type, a row with no position, and a row of type T. The navigation and export
        /// tests expect only Dock and "Rock, big" to come out as waypoints.
        /// </summary>
        public const string WaypointCsv =
            "Name,Lat,Lon,Depth,Type\n" +
            "Dock,47.123456,-122.5,3.5,W\n" +
            "\"Rock, big\",47.2,-122.6,,w\n" +
            "NoPos,,,1,W\n" +
            "Trk,47.3,-122.7,,T\n";

        public const string WaypointKml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><name>Marks</name>\n" +
            "<Placemark><name>Summit</name><description>top</description>\n" +
            "<ExtendedData><Data name=\"grade\"><value>3</value></Data></ExtendedData>\n" +
            "<Point><coordinates>11.5,48.1,545.4</coordinates></Point></Placemark>\n" +
            "<Folder><name>Lake</name><Placemark><name>Shore</name><Point><coordinates>11.6,48.2,500</coordinates></Point></Placemark></Folder>\n" +
            "<Placemark><name>Path</name><LineString><coordinates>11.5,48.1,0 11.6,48.2,0</coordinates></LineString></Placemark>\n" +
            "</Document></kml>\n";

        /// <summary>
        /// Two tracks split by the Type column: T1 "Morning" with three points ten seconds apart,
        /// and T2 "Evening" with two.
        /// </summary>
        public const string TwoTrackCsv =
            "Type,DateTime,Latitude,Longitude,Altitude,Name\n" +
            "T1,2020-05-01T10:00:00Z,48.100000,11.500000,500.00,Morning\n" +
            "T1,2020-05-01T10:00:10Z,48.100100,11.500000,510.00,Morning\n" +
            "T1,2020-05-01T10:00:20Z,48.100200,11.500000,505.00,Morning\n" +
            "T2,2020-05-01T18:00:00Z,48.200000,11.600000,600.00,Evening\n" +
            "T2,2020-05-01T18:00:10Z,48.200000,11.600100,600.00,Evening\n";

        /// <summary>
        /// gx:coord lists longitude, latitude, altitude. The three points therefore sit at
        /// latitudes 48.1, 48.1001 and 48.1002, with altitudes 500, 510 and 505.
        /// </summary>
        public const string GxTrackKml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\"><Document>\n" +
            "<Placemark><name>Walk</name><gx:Track>\n" +
            "<when>2020-05-01T10:00:00Z</when><when>2020-05-01T10:00:10Z</when><when>2020-05-01T10:00:20Z</when>\n" +
            "<gx:coord>11.5 48.1 500</gx:coord><gx:coord>11.5 48.1001 510</gx:coord><gx:coord>11.5 48.1002 505</gx:coord>\n" +
            "</gx:Track></Placemark></Document></kml>\n";

        /// <summary>
        /// Runs on the first use of any Core007 member. Every test that calls NewDir or Write
        /// therefore already has the logger set, and any default settings it saves land inside the
        /// temp root.
        /// </summary>
        static Core007()
        {
            App.Logger = log4net.LogManager.GetLogger("Part007");
            // Eight hex digits of a new Guid make the folder name unique to this run.
            Root = Path.Combine(Path.GetTempPath(), "part007-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Root);
            AppSettings.DefaultSettingsFilePath = Path.Combine(Root, "settings.json");
        }

        public static string Root { get; private set; }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewDir()
        {
            var dir = Path.Combine(Root, Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string dir, string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }
    }

    [CollectionDefinition("Part007")]
    public class Part007Collection : ICollectionFixture<Part007Files>
    {
    }

    /// <summary>Removes what the tests leave: their folder and the track caches they made.</summary>
    public sealed class Part007Files : IDisposable
    {
        /// <summary>
        /// Snapshot of the cache folder taken when the fixture is built, before any test runs.
        /// </summary>
        private readonly string[] _caches = Caches();

        private static string[] Caches()
        {
            return Directory.Exists(Locations.CacheDirectory) ? Directory.GetFiles(Locations.CacheDirectory) : new string[0];
        }

        public void Dispose()
        {
            // Only files missing from the snapshot are deleted, so caches that existed before the
            // run stay. Then the whole temp root is removed recursively.
            foreach (var cache in Caches().Except(_caches)) File.Delete(cache);
            Directory.Delete(Core007.Root, true);
        }
    }
}
