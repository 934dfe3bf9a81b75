/*
 * Tests AppSettings files: creating a missing file, saving and reading it back, migrating version
 * 1.0, and setting aside unreadable content. Also covers the emulator settings file, distance text
 * that follows the global unit system, and position text from GnssSettings. Tests that change
 * AppSettings.Default put it back, since every test shares it.
 */
extern alias lib;
using System.IO;
using lib::SELVEREN.GIS.Positioning;
using lib::SELVEREN.GIS.Units;
using lib::SELVEREN.GnssNav.Core;
using lib::SELVEREN.GnssNav.Core.Settings;
using Xunit;

namespace SELVEREN.Tests.Part007
{
    [Collection("Part007")]
    public class SettingsTests
    {
        private readonly string _dir = Core007.NewDir();

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            var path = Path.Combine(_dir, "app.json");
            var settings = AppSettings.LoadSettings(path);
            // LoadSettings creates the file when it is missing.
            Assert.True(File.Exists(path));
            settings.Units = UnitSystem.Metric;
            settings.WaypointSettings.Prefix = "WP";
            settings.TrackSettings.MinimumDistance = new GeoDistance(7);
            settings.Save();

            var loaded = AppSettings.FromFile(path);
            // Units is what gets set; CurrentUnits is what the loaded copy reports.
            Assert.Equal(UnitSystem.Metric, loaded.CurrentUnits);
            Assert.Equal("WP", loaded.WaypointSettings.Prefix);
            Assert.Equal(7, loaded.TrackSettings.MinimumDistance.Meters);
            Assert.Equal(path, loaded.FilePath);
            Assert.Equal("1.1", loaded.SettingsVersion.ToString());
        }

        [Fact]
        public void OldSettingsAreMigratedAndSavedToTheirOwnFile()
        {
            // A version 1.0 file. DeviceType 1 is expected to load as GpsDeviceType.Internal after
            // migration.
            var path = Core007.Write(_dir, "old.json",
                "{\"Version\":\"1.0\",\"WaypointSettings\":{\"Prefix\":\"Old\"},\"TrackSettings\":{}," +
                "\"ConfiguredDeviceSettings\":{\"DeviceType\":1,\"PortName\":\"COM3:\",\"BaudRate\":4800}}");
            // Text of the default settings file before loading, or null if it is absent. The later
            // comparison shows that migration wrote only to the given path.
            var defaultText = File.Exists(AppSettings.DefaultSettingsFilePath) ? File.ReadAllText(AppSettings.DefaultSettingsFilePath) : null;

            var settings = AppSettings.LoadSettings(path);

            Assert.Equal("1.1", settings.SettingsVersion.ToString());
            Assert.Equal(GpsDeviceType.Internal, settings.ConfiguredDeviceSettings.DeviceType);
            Assert.Equal("Old", settings.WaypointSettings.Prefix);
            // The migrated file is rewritten as indented JSON at version 1.1.
            Assert.Contains("\"Version\": \"1.1\"", File.ReadAllText(path));
            Assert.Equal(defaultText, File.Exists(AppSettings.DefaultSettingsFilePath) ? File.ReadAllText(AppSettings.DefaultSettingsFilePath) : null);
        }

        [Fact]
        public void CorruptSettingsAreKeptAsBadAndReplacedByDefaults()
        {
            var path = Core007.Write(_dir, "bad.json", "{ not json");
            // A .bad file already exists, so the unreadable text must go to "bad (2).json.bad"
            // instead of overwriting it.
            File.WriteAllText(path + ".bad", "older");

            var settings = AppSettings.LoadSettings(path);

            // Defaults replace the bad content, with Imperial as the default units.
            Assert.Equal(UnitSystem.Imperial, settings.CurrentUnits);
            Assert.Equal("{ not json", File.ReadAllText(Path.Combine(_dir, "bad (2).json.bad")));
            Assert.Contains("\"Version\": \"1.1\"", File.ReadAllText(path));
        }

        [Fact]
        public void EmulatorSettingsRoundTrip()
        {
            var path = Path.Combine(_dir, "emu.json");
            // No file exists yet, so Deserialize returns null.
            Assert.Null(EmulatorSettings.Deserialize(path));
            new EmulatorSettingsOnPath(path) { Bearing = 90, StartLatitude = 48.1, Speed = 2.5, UpdateRate = 1000 }.Save();

            var loaded = EmulatorSettings.Deserialize(path);
            Assert.Equal(90, loaded.Bearing);
            Assert.Equal(48.1, loaded.StartLatitude);
            Assert.Equal(1000, loaded.UpdateRate);
            Assert.Equal(path, loaded.FilePath);
            Assert.Equal(Locations.EmulatorSettings, new EmulatorSettings().FilePath);
        }

        /// <summary>
        /// Gives a settings object bound to a chosen path through the base constructor that takes
        /// one. Without a path, FilePath is Locations.EmulatorSettings.
        /// </summary>
        private class EmulatorSettingsOnPath : EmulatorSettings
        {
            public EmulatorSettingsOnPath(string path) : base(path) { }
        }

        /// <summary>
        /// Metric shows 400 m in metres and 2000 m as 2 km. Imperial shows 400 m in yards (400 /
        /// 0.9144 ≈ 437.4), 100 m in feet (≈ 328.1) and 2000 m in miles (≈ 1.24, printed 1.2). The
        /// value is the same figure unrounded.
        /// </summary>
        [Theory]
        [InlineData(UnitSystem.Metric, 400, "400.0 m", 400)]
        [InlineData(UnitSystem.Metric, 2000, "2.0 km", 2)]
        [InlineData(UnitSystem.Imperial, 400, "437.4 yd", 437.4453)]
        [InlineData(UnitSystem.Imperial, 100, "328.1 ft", 328.084)]
        [InlineData(UnitSystem.Imperial, 2000, "1.2 mi", 1.24274)]
        public void DistancesFollowTheUnitSystem(UnitSystem units, double meters, string text, double value)
        {
            // AppSettings.Default is global, so finally restores the old units even when an
            // assertion fails.
            var old = AppSettings.Default.Units;
            try
            {
                AppSettings.Default.Units = units;
                var distance = new GeoDistance(meters);
                Assert.Equal(text, distance.ToSmartDistanceString());
                Assert.Equal(value, distance.GetSmartDistanceValue(), 2);
            }
            finally
            {
                AppSettings.Default.Units = old;
            }
        }

        [Fact]
        public void PositionsAreFormattedByTheGnssSettings()
        {
            var gnss = new GnssSettings { PositionStringFormat = PositionFormat.DecimalDegrees, ShowHemisphere = true };
            var text = gnss.GetFormattedPosition(new GnssPosition(48.5, -11.25, 0));
            Assert.Contains("48.5", text.Item1);
            Assert.Contains("N", text.Item1);
            Assert.Contains("11.25", text.Item2);
            Assert.Contains("W", text.Item2);
            // A position built with no arguments prints as "--".
            Assert.Equal("--", gnss.GetFormattedPosition(new GnssPosition()).Item1);
        }
    }
}
