/*
 * Tests waypoint import and export through Waypoint and WaypointProxy. CSV and KML files are read
 * with Waypoint.FromFile or a proxy's Open. Sample waypoints are written as CSV, KML or KMZ and
 * read back to check they are equal. Further tests cover file naming, saving, moving, deleting and
 * cloning. Tests in the Part007 collection run one after another, not in parallel.
 */
extern alias lib;
using System.IO;
using System.Linq;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GnssNav.Core;
using lib::SELVEREN.GnssNav.Core.Data;
using lib::SELVEREN.GnssNav.Core.Settings;
using Xunit;

namespace SELVEREN.Tests.Part007
{
    [Collection("Part007")]
    public class WaypointTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes into its own new
        /// directory.
        /// </summary>
        private readonly string _dir = Core007.NewDir();

        [Fact]
        public void WaypointsAreImportedFromCsv()
        {
            // The expected names include "Rock, big", so a quoted field that holds a comma must
            // stay one column. Depth is not a property of Waypoint, so it is read back as custom
            // data, as text.
            var waypoints = Waypoint.FromFile(Core007.Write(_dir, "marks.csv", Core007.WaypointCsv));

            Assert.Equal(new[] { "Dock", "Rock, big" }, waypoints.Select(w => w.Name));
            Assert.Equal(47.123456, waypoints[0].Latitude);
            Assert.Equal(-122.5, waypoints[0].Longitude);
            Assert.Equal("3.5", waypoints[0].GetCustomData("Depth"));
        }

        [Fact]
        public void CsvHeadersMayBeQuotedAndRowsWiderThanTheHeaderAreSkipped()
        {
            // The quoted header must be unquoted before Name, Latitude and Long are recognised.
            // Row B has five fields under a three-column header and is dropped; row C is kept.
            var path = Core007.Write(_dir, "q.csv", "\"Name\",\"Latitude\",\"Long\"\nA,1.5,2.5\nB,3,4,5,6\nC,7,8\n");

            var waypoints = Waypoint.FromFile(path);

            Assert.Equal(new[] { "A", "C" }, waypoints.Select(w => w.Name));
            // waypoints[1] is C, and its Longitude of 8 shows that the Long column maps to
            // Longitude.
            Assert.Equal(8, waypoints[1].Longitude);
            // Every header column maps to a known field, so no custom data is left over.
            Assert.Empty(waypoints[0].CustomData);
        }

        [Fact]
        public void WaypointsAreImportedFromKml()
        {
            var path = Core007.Write(_dir, "marks.kml", Core007.WaypointKml);

            var proxy = new WaypointProxy(path);
            proxy.Open();

            // A KML file that holds several placemarks is classed as a multi-feature file.
            Assert.Equal(FeatureFileType.MultiFeatureFile, proxy.Type);
            var summit = proxy.Contents.Single(w => w.Name == "Summit");
            Assert.Equal("top", summit.Description);
            Assert.Equal(48.1, summit.Latitude);
            Assert.Equal(11.5, summit.Longitude);
            Assert.Equal(545.4, summit.SeaLevelAltitude);
            // grade is not a Waypoint property, so it comes back through custom data as the string
            // "3".
            Assert.Equal("3", summit.GetCustomData("grade"));
            Assert.Contains(proxy.Contents, w => w.Name == "Shore");
            Assert.DoesNotContain(proxy.Contents, w => w.Name == "Path");
        }

        [Fact]
        public void FilesOfOtherTypesAreRefused()
        {
            // An unknown extension and a missing file both make FromFile throw IOException. A .kml
            // file with broken content does not make Open throw; the proxy records InvalidFormat
            // and an Error instead.
            Assert.Throws<IOException>(() => Waypoint.FromFile(Core007.Write(_dir, "a.txt", "x")));
            Assert.Throws<IOException>(() => Waypoint.FromFile(Path.Combine(_dir, "none.kml")));
            var proxy = new WaypointProxy(Core007.Write(_dir, "b.kml", "<kml"));
            proxy.Open();
            Assert.Equal(FeatureFileType.InvalidFormat, proxy.Type);
            Assert.NotNull(proxy.Error);
        }

        /// <summary>
        /// Only the first waypoint has custom data. The second has a name containing a comma, which
        /// tests CSV quoting, and an altitude of zero.
        /// </summary>
        private static Waypoint[] Sample()
        {
            var dock = new Waypoint("Dock", new GnssPosition(47.123456, -122.5, 3.25)) { Description = "wooden", Note = "n1" };
            dock.AddCustomData("Depth", "3.5");
            var rock = new Waypoint("Rock, big", new GnssPosition(47.2, -122.6, 0)) { Description = "loose", Note = "n2" };
            return new[] { dock, rock };
        }

        [Theory]
        [InlineData("out.kml")]
        [InlineData("out.kmz")]
        [InlineData("out.csv")]
        public void ExportedWaypointsReadBackEqual(string name)
        {
            var sample = Sample();
            var path = Path.Combine(_dir, name);
            // Each format has its own writer. ToCsv writes a file. ToKml returns text that the
            // test saves. Save writes only sample[0], so the .kmz case expects just that one
            // waypoint back.
            if (name.EndsWith(".csv"))
                Waypoint.ToCsv(path, false, sample);
            else if (name.EndsWith(".kml"))
                File.WriteAllText(path, Waypoint.ToKml(sample));
            else
                sample[0].Save(path, false);

            var back = Waypoint.FromFile(path);

            var expected = name.EndsWith(".kmz") ? sample.Take(1).ToArray() : sample;
            Assert.Equal(expected, back);
            // The hash codes are compared as well as Equals, so each read-back waypoint must hash
            // the same as its original.
            Assert.Equal(expected.Select(w => w.GetHashCode()), back.Select(w => w.GetHashCode()));
            Assert.Equal("3.5", back[0].GetCustomData("Depth"));
            Assert.Equal("wooden", back[0].Description);
        }

        [Fact]
        public void LineBreakInTheLastCsvColumnReadsBack()
        {
            var path = Path.Combine(_dir, "notes.csv");
            // Hut's note contains a line feed and Peak follows it, so a reader that ended records
            // at every raw line break would get the wrong rows.
            Waypoint.ToCsv(path, false, new[] { new Waypoint("Hut", new GnssPosition(1, 2, 3)) { Note = "line one\nline two" }, new Waypoint("Peak", new GnssPosition(4, 5, 6)) });

            var back = Waypoint.FromFile(path);

            Assert.Equal(new[] { "Hut", "Peak" }, back.Select(w => w.Name));
            Assert.Equal("line one\nline two", back[0].Note);
        }

        [Fact]
        public void WaypointIdsAreDistinctInOneFile()
        {
            var kml = Waypoint.ToKml(Sample());
            // Splits the KML text at each id="jsWaypoint, keeps the text up to the next quote as
            // the id suffix, and counts the distinct suffixes. Two waypoints must give two.
            Assert.Equal(2, kml.Split(new[] { "id=\"jsWaypoint" }, System.StringSplitOptions.None).Skip(1).Select(s => s.Substring(0, s.IndexOf('"'))).Distinct().Count());
        }

        [Fact]
        public void UnnamedWaypointsArePrefixedAndCounted()
        {
            var settings = AppSettings.Default.WaypointSettings;
            // The counter is read first, so the test works with whatever value earlier runs left
            // in the settings.
            var n = settings.IncrementCurrentValue;
            var first = new Waypoint(new GnssPosition(1, 2, 3));
            // An unnamed waypoint gets Prefix, a space and the counter as its name. With prefix P
            // and counter 4 this gives dir/P 4.kml.
            var path = first.CreateFilepath(_dir, false, GeoFeatureFormat.Kml);
            Assert.Equal(Path.Combine(_dir, settings.Prefix + " " + n + ".kml"), path);
            first.Save(path, false);

            var next = new Waypoint(new GnssPosition(1, 2, 3)).CreateFilepath(_dir, false, GeoFeatureFormat.Kml);
            // After one path has been made and saved, the next unnamed waypoint gets n plus
            // IncrementStepSize.
            Assert.Equal(Path.Combine(_dir, settings.Prefix + " " + (n + settings.IncrementStepSize) + ".kml"), next);
            // Save with false refuses to replace an existing file, whether the path is given or
            // the waypoint's own path is used.
            Assert.Throws<IOException>(() => first.Save(path, false));
            Assert.Throws<IOException>(() => first.Save(false));

            var moved = Path.Combine(_dir, "moved.kml");
            // Move updates Filepath, and Delete then removes the file at its new place.
            first.Move(moved);
            Assert.Equal(moved, first.Filepath);
            Assert.True(first.Delete());
            Assert.False(File.Exists(moved));

            // A waypoint with no points is refused before an existing file is replaced.
            File.WriteAllText(path, "kept");
            Assert.Throws<IOException>(() => new Waypoint().Save(path, true));
            Assert.Equal("kept", File.ReadAllText(path));

            // A clone saves and edits itself, not the waypoint it was made from.
            var dock = Sample()[0];
            var copy = dock.Clone();
            copy.Name = "Copy";
            copy.AddCustomData("Colour", "red");
            // Save with true replaces the file written above.
            copy.Save(path, true);
            Assert.Equal("Copy", Waypoint.FromFile(path).Single().Name);
            // Custom data added to the clone does not reach the original.
            Assert.Null(dock.GetCustomData("Colour"));
        }

        [Fact]
        public void SaveGoesToTheWaypointsFolder()
        {
            var waypoint = new Waypoint("Part007 mark", new GnssPosition(1, 2, 3)) { Description = "d", Note = "n" };
            // Save with only a format writes into Locations.Waypoints, outside _dir. The finally
            // block removes that file even when an assertion fails.
            var path = waypoint.Save(GeoFeatureFormat.Csv);
            try
            {
                Assert.Equal(Path.Combine(Locations.Waypoints, "Part007 mark.csv"), path);
                Assert.Equal(waypoint, Waypoint.FromFile(path).Single());
                Assert.True(waypoint.Delete());
                Assert.False(File.Exists(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
