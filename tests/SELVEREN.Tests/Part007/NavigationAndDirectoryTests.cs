/*
 * Tests how feature files are opened, navigated point by point, found in a folder tree, exported
 * as one file, and split into one file per feature. Walk steps a navigation provider from start to
 * end, collecting latitudes. Scan builds a fixed folder layout inside the per-test folder and lets
 * GeoFeatureDirectory find it.
 */
extern alias lib;
using System;
using System.IO;
using System.Linq;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GnssNav.Core;
using lib::SELVEREN.GnssNav.Core.Data;
using Xunit;

namespace SELVEREN.Tests.Part007
{
    [Collection("Part007")]
    public class NavigationAndDirectoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private readonly string _dir = Core007.NewDir();

        /// <summary>
        /// Starts from the current waypoint and advances until MoveToNextWaypoint returns false.
        /// After the last step CurrentWaypointNumber must equal the count, so numbering starts at
        /// 1. The provider is disposed here, so each call needs a fresh one.
        /// </summary>
        private static double[] Walk(INavigationProvider provider)
        {
            var latitudes = new[] { provider.CurrentWaypoint.Y }.ToList();
            while (provider.MoveToNextWaypoint()) latitudes.Add(provider.CurrentWaypoint.Y);
            Assert.Equal(latitudes.Count, provider.CurrentWaypointNumber);
            provider.Dispose();
            return latitudes.ToArray();
        }

        [Fact]
        public void TrackIsNavigatedFromTheFrontOrTheBack()
        {
            var proxy = new TrackProxy(Core007.Write(_dir, "walk.kml", Core007.GxTrackKml), false);
            proxy.Open();

            var front = proxy.GetNavigationProvider(NavigationStartPoint.Front);
            Assert.Equal(3, front.TotalWaypoints);
            Assert.Equal(new[] { 48.1, 48.1001, 48.1002 }, Walk(front));
            // Starting from the back yields the same points reversed; a track refuses Closest.
            Assert.Equal(new[] { 48.1002, 48.1001, 48.1 }, Walk(proxy.GetNavigationProvider(NavigationStartPoint.Back)));
            Assert.Throws<NotSupportedException>(() => proxy.GetNavigationProvider(NavigationStartPoint.Closest));
        }

        [Fact]
        public void WaypointFileIsNavigatedInFileOrder()
        {
            var proxy = new WaypointProxy(Core007.Write(_dir, "marks.csv", Core007.WaypointCsv));
            proxy.Open();
            // Even from the back the waypoints come in file order. Only Dock and "Rock, big" are
            // kept from the five CSV rows.
            Assert.Equal(new[] { 47.123456, 47.2 }, Walk(proxy.GetNavigationProvider(NavigationStartPoint.Back)));

            var single = new WaypointProxy(Core007.Write(_dir, "one.csv", "Name,Lat,Lon\nA,1,2\n"));
            single.Open();
            var provider = single.GetNavigationProvider(NavigationStartPoint.Front);
            Assert.Equal(1, provider.TotalWaypoints);
            // With a single waypoint there is nothing to move to.
            Assert.False(provider.MoveToNextWaypoint());
        }

        /// <summary>
        /// Layout: marks.csv at the top, plus a sub folder holding the two-track CSV, the gx:Track
        /// KML and a text file that is not a feature file.
        /// </summary>
        private GeoFeatureDirectory Scan()
        {
            Core007.Write(_dir, "marks.csv", Core007.WaypointCsv);
            var sub = Path.Combine(_dir, "sub");
            Directory.CreateDirectory(sub);
            Core007.Write(sub, "two.csv", Core007.TwoTrackCsv);
            Core007.Write(sub, "walk.kml", Core007.GxTrackKml);
            Core007.Write(sub, "notes.txt", "not a feature file");
            var directory = new GeoFeatureDirectory(_dir);
            directory.FindAll();
            return directory;
        }

        [Fact]
        public void FilesOfAFolderAreFoundAndOpenedLazily()
        {
            var directory = Scan();

            // Filename is the name without its extension. notes.txt is listed as well; only Open
            // decides its type.
            Assert.Equal("marks", directory.Files.Single().Filename);
            var sub = directory.Directories.Single();
            Assert.Equal(3, sub.Files.Count);
            foreach (var file in sub.Files) file.Open();

            var byName = sub.Files.ToDictionary(f => f.Filename);
            // A file with two tracks is MultiFeatureFile, the one-track KML is SingleFeatureFile,
            // and the text file becomes InvalidFormat.
            Assert.Equal(FeatureFileType.MultiFeatureFile, byName["two"].Type);
            Assert.IsType<Track>(byName["two"].Features.First());
            Assert.Equal(FeatureFileType.SingleFeatureFile, byName["walk"].Type);
            Assert.Equal(48.1, byName["walk"].GetFirstOrDefault().Latitude);
            Assert.Equal(FeatureFileType.InvalidFormat, byName["notes"].Type);
            Assert.Equal(new[] { 48.1002, 48.1001, 48.1 }, Walk(byName["walk"].GetNavigationProvider(NavigationStartPoint.Back)));
        }

        [Fact]
        public void AFolderIsExportedToOneCsv()
        {
            var path = Path.Combine(Core007.NewDir(), "all.csv");
            Scan().Export(path);

            var waypoints = Waypoint.FromFile(path);
            Assert.Equal(new[] { "Dock", "Rock, big" }, waypoints.Select(w => w.Name));
            FeatureFileType? type;
            var tracks = Track.FromFile(path, false, out type);
            // The CSV export keeps each track's point count: 3 and 2 from two.csv, and 3 from
            // walk.kml.
            Assert.Equal(new[] { 3, 2, 3 }, new[] { "Morning", "Evening", "Walk" }.Select(n => tracks.Single(t => t.Name == n).Count));
            // Scan writes the same files again, so the second export meets an existing target and
            // must throw.
            Assert.Throws<IOException>(() => Scan().Export(path));
        }

        [Theory]
        [InlineData("all.kml")]
        [InlineData("all.kmz")]
        public void AFolderIsExportedToOneKmlOrKmz(string name)
        {
            var path = Path.Combine(Core007.NewDir(), name);
            Scan().Export(path);

            Assert.Equal(new[] { "Dock", "Rock, big" }, Waypoint.FromFile(path).Select(w => w.Name));
            FeatureFileType? type;
            var tracks = Track.FromFile(path, false, out type);
            // The names are sorted because KML order isn't checked. 8 is the 3 + 2 + 3 points of
            // the three tracks.
            Assert.Equal(new[] { "Evening", "Morning", "Walk" }, tracks.Select(t => t.Name).OrderBy(n => n));
            Assert.Equal(8, tracks.Sum(t => t.Count));
        }

        [Fact]
        public void ExtractFeaturesWritesOneFilePerFeature()
        {
            var proxy = new TrackProxy(Core007.Write(_dir, "two.csv", Core007.TwoTrackCsv), false);
            var target = proxy.ExtractFeatures();

            // Features go to a folder beside the file, named after it. Each track becomes one CSV
            // named after the track.
            Assert.Equal(Path.Combine(_dir, "two"), target);
            Assert.True(proxy.Extracted);
            Assert.Equal(new[] { "Evening.csv", "Morning.csv" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
