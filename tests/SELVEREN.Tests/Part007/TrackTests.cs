/*
 * Tests Track and its storage. Covers reading tracks from CSV and KML, the quick-open cache, and
 * KML, KMZ and CSV output that reads back equal. Also covers saving, moving and deleting track
 * files, the statistics a track keeps as positions arrive, and CSV storage in CoordinateStream.
 * Open reads every track of a file, and Points reduces a track to comparable rows.
 */
extern alias lib;
using System;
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
    public class TrackTests
    {
        private readonly string _dir = Core007.NewDir();

        /// <summary>
        /// The detected file type is discarded; quickOpen is passed through for the cache test.
        /// </summary>
        private static Track[] Open(string path, bool quickOpen = false)
        {
            FeatureFileType? type;
            return Track.FromFile(path, quickOpen, out type);
        }

        /// <summary>
        /// Each row is latitude, longitude and altitude. Rounding to 5 decimals (about a metre)
        /// lets tracks from any format be compared, while altitude is compared exactly.
        /// </summary>
        private static double[][] Points(Track track)
        {
            // KML keeps latitude and longitude to float precision.
            return track.Select(p => new[] { Math.Round(p.Latitude, 5), Math.Round(p.Longitude, 5), p.SeaLevelAltitude }).ToArray();
        }

        [Fact]
        public void TwoTracksAreImportedFromCsv()
        {
            var path = Core007.Write(_dir, "two.csv", Core007.TwoTrackCsv);

            var proxy = new TrackProxy(path, false);
            proxy.Open();

            Assert.Equal(FeatureFileType.MultiFeatureFile, proxy.Type);
            // Tracks come in file order, split by the Type column and named from the Name column.
            Assert.Equal(new[] { "Morning", "Evening" }, proxy.Contents.Select(t => t.Name));
            Assert.Equal(new[] { 3, 2 }, proxy.Contents.Select(t => t.Count));
            Assert.Equal(48.1002, proxy.Contents[0].Last.Latitude, 6);
            // Times keep their UTC kind from the trailing Z.
            Assert.Equal(new DateTime(2020, 5, 1, 18, 0, 0, DateTimeKind.Utc), proxy.Contents[1].First.TimeStamp);
        }

        [Fact]
        public void GxTrackIsImportedFromKml()
        {
            var track = Open(Core007.Write(_dir, "walk.kml", Core007.GxTrackKml)).Single();

            Assert.Equal("Walk", track.Name);
            Assert.Equal(new[] { 48.1, 48.1001, 48.1002 }, track.Select(p => p.Latitude));
            Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 10, DateTimeKind.Utc), track.Skip(1).First().TimeStamp);
            // Altitudes 500, 510, 505: gain counts only rises (10), while vertical distance adds
            // every change (10 + 5 = 15).
            Assert.Equal(10, track.Gain, 6);
            Assert.Equal(15, track.VerticalDistance.Meters, 6);
        }

        [Fact]
        public void LineStringAndMultiTrackPlacemarksAreTracksToo()
        {
            var kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\"><Folder>" +
                      "<Placemark><name>Line</name><LineString><coordinates>11.5,48.1,1 11.6,48.2,2</coordinates></LineString></Placemark>" +
                      "<Placemark><name>Multi</name><gx:MultiTrack><gx:Track><when>2020-05-01T10:00:00Z</when><gx:coord>1 2 3</gx:coord></gx:Track>" +
                      "<gx:Track><when>2020-05-01T11:00:00Z</when><gx:coord>4 5 6</gx:coord></gx:Track></gx:MultiTrack></Placemark>" +
                      "<Placemark><name>Mark</name><Point><coordinates>1,2,3</coordinates></Point></Placemark></Folder></kml>";

            var tracks = Track.FromKml(kml);

            // The Point placemark is left out; only the LineString and the gx:MultiTrack become
            // tracks.
            Assert.Equal(new[] { "Line", "Multi" }, tracks.Select(t => t.Name));
            Assert.Equal(2, tracks[0].Count);
            // gx:coord is longitude, latitude, altitude, so "1 2 3" gives latitude 2. The test
            // expects the Multi track to hold just that one point.
            Assert.Equal(2, tracks[1].Single().Latitude);
        }

        [Fact]
        public void QuickOpenUsesTheCache()
        {
            // A new Guid in the name keeps a cache from another run from matching. The first four
            // lines are the header and the three Morning rows.
            var path = Core007.Write(_dir, "single" + Guid.NewGuid().ToString("N") + ".csv",
                string.Join("\n", Core007.TwoTrackCsv.Split('\n').Take(4)) + "\n");

            // Both opens go through quick open, and the second must give the same three points as
            // the first. Part007Files deletes the resulting cache file later.
            Assert.Equal(3, Open(path, true).Single().Count);
            Assert.Equal(3, Open(path, true).Single().Count);
        }

        [Theory]
        [InlineData("back.kml")]
        [InlineData("back.kmz")]
        [InlineData("back.csv")]
        public void ExportedTracksReadBackEqual(string name)
        {
            var track = Open(Core007.Write(_dir, "walk.kml", Core007.GxTrackKml)).Single();
            var path = Path.Combine(_dir, name);

            track.Save(path, false);

            var back = Open(path).Single();
            Assert.Equal("Walk", back.Name);
            // Timestamps must match exactly in every format, while positions only need to match to
            // 5 decimals.
            Assert.Equal(Points(track), Points(back));
            Assert.Equal(track.Select(p => p.TimeStamp), back.Select(p => p.TimeStamp));
        }

        [Fact]
        public void KmlKeepsTheTrackDetails()
        {
            var track = Open(Core007.Write(_dir, "walk.kml", Core007.GxTrackKml)).Single();
            track.Description = "after work";
            track.Note = "windy";
            track.AddCustomData("weather", "fine");

            // ToKml and FromKml round-trip without a file. Description, Note and custom data must
            // survive alongside the points.
            var back = Track.FromKml(track.ToKml()).Single();

            Assert.Equal("after work", back.Description);
            Assert.Equal("windy", back.Note);
            Assert.Equal("fine", back.GetCustomData("weather"));
            Assert.Equal(3, back.Count);
        }

        [Fact]
        public void TracksAreSavedMovedAndDeleted()
        {
            var track = Open(Core007.Write(_dir, "walk.kml", Core007.GxTrackKml)).Single();
            // With no name, CreateFilepath builds the file name from the track prefix, a space and
            // the current increment value.
            track.Name = null;
            var path = track.CreateFilepath(_dir, false, GeoFeatureFormat.Csv);
            Assert.Equal(AppSettings.Default.TrackSettings.Prefix + " " + AppSettings.Default.TrackSettings.CurrentIncrementValue + ".csv", Path.GetFileName(path));
            track.Save(path, false);

            var moved = Path.Combine(_dir, "moved.csv");
            // Move leaves no file at the old path.
            track.Move(moved);
            Assert.False(File.Exists(path));
            Assert.Equal(3, Open(moved).Single().Count);

            Assert.True(track.Delete());
            Assert.False(File.Exists(moved));
            // Delete returns true, removes the file and clears Filepath.
            Assert.Null(track.Filepath);
        }

        [Fact]
        public void NewTrackIsMovedToItsFirstFile()
        {
            IPositionStream stream;
            // A sqlite file backs the stream; it is separate from the KML file the track is then
            // moved to.
            Track.PositionStreamProvider.CreateStream(Path.Combine(_dir, "new.sqlite"), out stream);
            var track = new Track(stream) { Name = "Commute" };
            track.AddRange(Enumerable.Range(0, 3).Select(i => new GnssPosition(new DateTime(2020, 5, 1, 8, 0, i, DateTimeKind.Utc), 48.1 + i * 0.0001, 11.5, 500)));
            var path = Path.Combine(_dir, "Commute.kml");

            // Moving a stream-backed track writes it as KML at the target and makes that its
            // Filepath.
            track.Move(path);

            Assert.Equal(path, track.Filepath);
            var back = Open(path).Single();
            Assert.Equal("Commute", back.Name);
            Assert.Equal(Points(track), Points(back));
            Assert.Equal(track.Select(p => p.TimeStamp), back.Select(p => p.TimeStamp));
        }

        [Fact]
        public void SaveGoesToTheTracksFolder()
        {
            var track = Open(Core007.Write(_dir, "Part007 walk.kml", Core007.GxTrackKml)).Single();
            track.Name = "Part007 walk";
            // With Filepath cleared, Save places the file in Locations.Tracks, named after the
            // track. That folder lies outside the temp root, so finally deletes the file.
            track.Filepath = null;
            var path = track.Save(GeoFeatureFormat.Kml);
            try
            {
                Assert.Equal(Path.Combine(Locations.Tracks, "Part007 walk.kml"), path);
            }
            finally
            {
                track.Delete();
            }
        }

        [Fact]
        public void PositionsAndStatisticsAreStoredPerTrack()
        {
            var path = Path.Combine(_dir, "rec.sqlite");
            IPositionStream stream;
            // CreateStream returns true for a new file; below it returns false for one that
            // already exists.
            Assert.True(Track.PositionStreamProvider.CreateStream(path, out stream));
            var track = new Track(stream) { Name = "Rec" };
            var gps = new[] { 500.0, 510, 505, 520 }.Select((alt, i) =>
                new GnssPosition(new DateTime(2020, 5, 1, 10, 0, i, DateTimeKind.Utc), 48.1 + i * 0.0001, 11.5, alt)
                {
                    FixQuality = FixQuality.GPS,
                    Accuracy = new GnssPositionAccuracy(1.0, 1.5, 2.0)
                }).ToArray();
            // Add and AddRange both feed the statistics. StoreTrackInfo runs before Close, and the
            // reopened track below must report the same name and gain.
            track.Add(gps[0]);
            track.AddRange(gps.Skip(1));
            track.StoreTrackInfo();

            Assert.Equal(520, track.Last.SeaLevelAltitude);
            // Altitudes 500, 510, 505, 520. Change is last minus first (20). Gain adds the rises,
            // 10 + 15 = 25. Vertical distance adds every change, 10 + 5 + 15 = 30.
            Assert.Equal(20, track.AltitudeChange);
            Assert.Equal(25, track.Gain, 6);
            Assert.Equal(500, track.MinAltitude);
            Assert.Equal(520, track.MaxAltitude);
            Assert.Equal(30, track.VerticalDistance.Meters, 6);
            // Three steps of 0.0001° of latitude at about 11.1 m each come to roughly 33.4 m.
            Assert.InRange(track.Distance.Meters, 33.0, 33.6);
            var uere = AppSettings.Default.GnssSettings.GnssUereSettings[FixQuality.GPS].UERE;
            // Every fix is GPS, so the expected EHE deviation is the GPS UERE times the GPS EPE
            // sigma from the settings.
            Assert.Equal(uere * AppSettings.Default.GnssSettings.GnssEpeSigma[FixQuality.GPS], track.StdDevEHE, 6);
            // A fix whose errors the settings cannot estimate counts as 30 m.
            var rtk = new GnssPosition(48.1, 11.5, 500) { FixQuality = FixQuality.RTK, Accuracy = new GnssPositionAccuracy(1.0, 1.5, 2.0) };
            // TrackStatistics can be built and fed directly, without a track.
            var statistics = new Track.TrackStatistics(rtk);
            Track.AddCoordToStatistics(statistics, rtk);
            Assert.Equal(30, statistics.StdDevEhe, 6);
            track.Close();

            // The file now exists, so CreateStream returns false and opens it.
            Assert.False(Track.PositionStreamProvider.CreateStream(path, out stream));
            var reopened = new Track(stream);
            Assert.Equal("Rec", reopened.Name);
            Assert.Equal(4, reopened.Count);
            Assert.Equal(25, reopened.Gain, 6);
            var first = reopened.First;
            Assert.Equal(gps[0].TimeStamp, first.TimeStamp);
            // The third GnssPositionAccuracy value comes back as PositionalDilution, and the fix
            // quality is kept per point.
            Assert.Equal(2.0, first.Accuracy.PositionalDilution);
            Assert.Equal(FixQuality.GPS, first.FixQuality);
            reopened.Close();
        }

        [Fact]
        public void CoordinateStreamKeepsPositionsInCsv()
        {
            var path = Path.Combine(_dir, "stream.csv");
            // Open without arguments gives a stream that accepts new positions.
            var stream = new CoordinateStream(path);
            stream.Open();
            stream.Add(new GnssPosition(48.1, 11.5, 500));
            stream.Add(new GnssPosition(48.2, 11.6, 510));
            stream.Close();

            var back = new CoordinateStream(path);
            back.Open(FileAccess.Read);
            Assert.Equal(2, back.Count);
            // A stream opened for reading reports itself read-only.
            Assert.True(back.IsReadonly);
            Assert.Equal(new[] { 48.1, 48.2 }, back.Select(p => p.Latitude));
            Assert.Equal(510, back.End.SeaLevelAltitude);
            back.Close();

            var bounded = new CoordinateStream(path);
            // With 1 as the second argument, End must still be the last point.
            bounded.Open(FileAccess.Read, 1);
            Assert.Equal(510, bounded.End.SeaLevelAltitude);
            bounded.Close();

            var append = new CoordinateStream(path);
            // Opening an existing file for writing appends rather than truncating.
            append.Open(FileAccess.Write);
            append.Add(new GnssPosition(48.3, 11.7, 520));
            append.Close();
            back = new CoordinateStream(path);
            back.Open(FileAccess.Read);
            Assert.Equal(new[] { 48.1, 48.2, 48.3 }, back.Select(p => p.Latitude));
            back.Close();
        }
    }
}
