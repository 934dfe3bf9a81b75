using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.GnssNav.Core.Settings
{
    internal static class AppSettingsMigrationManager
    {
        #region Members
        // Version Reference: Version.<Major release>.<Minor release (UI Change)>

        private static Dictionary<MigrationParams, Action<AppSettings>> _migrations;
        #endregion


        #region Ctors
        static AppSettingsMigrationManager()
        {
            _migrations = new Dictionary<MigrationParams, Action<AppSettings>>();
            RegisterMigrations();
        }


        #endregion


        #region Public Methods

        private static void RegisterMigrations()
        {
            // reference: Major.Minor to Major.Minor
            _migrations.Add(new MigrationParams(Version.Parse("0.0"), Version.Parse("1.0")), Migrate_0_0_to_1_0);
            _migrations.Add(new MigrationParams(Version.Parse("1.0"), Version.Parse("1.1")), Migrate_1_0_to_1_1);
        }

        /// <summary>
        /// Determines whether the settings can be migrated.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public static bool CanMigrate(AppSettings settings)
        {
            // determines if we have something left to migrate
            return _migrations.Any(n => n.Key.From == settings.SettingsVersion);
        }


        /// <summary>
        /// Migrates the specified settings iteratively.
        /// </summary>
        /// <remarks>This method does not check the validity of the inputs.</remarks>
        /// <param name="settings">The settings.</param>
        public static void Migrate(AppSettings settings)
        {
            var originalVersion = settings.SettingsVersion;
            IEnumerable<KeyValuePair<MigrationParams, Action<AppSettings>>> enumerable;
            while ((enumerable = _migrations.Where(n =>
            {
                return n.Key.From == settings.SettingsVersion;
            })).Any())
            {
                var migration = enumerable.First();

                // call migration
                migration.Value.Invoke(settings);

                // update version
                settings.SettingsVersion = enumerable.First().Key.To;
            }

            if (settings.SettingsVersion != AppSettings.CurrentSettingsVersion)
            {
                App.Logger.Debug("Unable to convert settings file to most current version. Missing migration method.");
            }

            App.Logger.InfoFormat("Updated settings version from {0} to {1}.", originalVersion, settings.SettingsVersion);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Migrates from version 0.0 to 1.0.
        /// </summary>
        /// <param name="settings">The settings.</param>
        private static void Migrate_0_0_to_1_0(AppSettings settings)
        {
            if (settings.ConfiguredDeviceSettings != null)
            {
                settings.ConfiguredDeviceSettings.BaudRate = 0;
                settings.ConfiguredDeviceSettings.DeviceAddress = 0;
                settings.ConfiguredDeviceSettings.DeviceName = "Internal GNSS Device";
                settings.ConfiguredDeviceSettings.DeviceType = GpsDeviceType.Internal;
                settings.ConfiguredDeviceSettings.Pin = null;
                settings.ConfiguredDeviceSettings.PortName = null;
            }
        }

        /// <summary>
        /// Migrates from version 1.0 to 1.1
        /// </summary>
        /// <param name="settings">The settings.</param>
        private static void Migrate_1_0_to_1_1(AppSettings settings)
        {
           
            if (settings.ConfiguredDeviceSettings != null)
            {
                settings.ConfiguredDeviceSettings.BaudRate = 0;
                settings.ConfiguredDeviceSettings.DeviceAddress = 0;
                settings.ConfiguredDeviceSettings.DeviceName = "Internal GNSS Device";
                settings.ConfiguredDeviceSettings.DeviceType = GpsDeviceType.Internal;
                settings.ConfiguredDeviceSettings.Pin = null;
                settings.ConfiguredDeviceSettings.PortName = null;
            }
        }

        #endregion


        /// <summary>
        /// A struct to wrap migration pairs
        /// </summary>
        private struct MigrationParams
        {
            public Version From;
            public Version To;


            /// <summary>
            /// Initializes a new instance of the <see cref="MigrationParams"/> struct.
            /// </summary>
            /// <param name="from">From.</param>
            /// <param name="to">To.</param>
            public MigrationParams(Version from, Version to)
            {
                this.From = from;
                this.To = to;
            }


            /// <summary>
            /// Creates a new MigrationParams
            /// </summary>
            /// <param name="fromMajor">From major.</param>
            /// <param name="fromMinor">From minor.</param>
            /// <param name="toMajor">To major.</param>
            /// <param name="toMinor">To minor.</param>
            /// <returns></returns>
            public static MigrationParams Create(int fromMajor, int fromMinor, int toMajor, int toMinor)
            {
                return new MigrationParams(new Version(fromMajor, fromMinor), new Version(toMajor, toMinor));
            }
        }
    }
}
