
/*
 * Loads, holds and saves the application settings as indented JSON, including the nested track,
 * waypoint, GNSS, notification and device settings. A single shared instance is created lazily
 * through Default. That load can be a custom AppSettingsLoader, a background load started by
 * LoadSettingsAsync, or a synchronous file read. A file that fails to load and is not empty is
 * moved to a ".bad" name. Fresh defaults are then written in its place. Loaded files that
 * AppSettingsMigrationManager can migrate are migrated and saved again. A small major/minor
 * Version type records the settings format.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using SELVEREN.GnssNav.Core.Data;
using Newtonsoft.Json;

namespace SELVEREN.GnssNav.Core.Settings
{
    /// <summary>
    /// Contains settings for both track and waypoint collection.
    /// </summary>
    public class AppSettings
    {
        private static AppSettings _settings;
        private static Task _loadingTask;
        private static bool _loading;
        private static string _defaultSettingsFilePath;
        private string _filepath;

        private string _defaultFileType;
        private UnitSystem? _units;
        
        private SortOrder? _listSortOrder;

        private Version _settingsVersion;

        /// <summary>
        /// Through this string the version goes to and from JSON. An unparsable value, such as
        /// "1.1.0" with three parts, falls back to CurrentSettingsVersion instead of failing the
        /// load.
        /// </summary>
        [JsonProperty("Version")]
        internal string SettingsVersionString
        {
            get { return SettingsVersion.ToString(); }
            set
            {
                try
                {
                    _settingsVersion = Version.Parse(value);
                }
                catch (Exception ex)
                {
                    App.Logger.DebugFormat("Error parsing setting version string: {0}.", ex.Message);
                    App.Logger.WarnFormat("Invalid setting version string, defaulting to latest.");
                    _settingsVersion = CurrentSettingsVersion;
                }
            }
        }

        [JsonIgnore]
        public Version SettingsVersion
        {
            // When no version has been set, this reads as 0.0.
            get { return _settingsVersion ?? new Version(0, 0); }
            set { _settingsVersion = value; }
        }

        public UnitSystem? Units
        {
            // Reading Units fills in Imperial when it is unset. Setting it raises UnitsChanged
            // only when the nullable value actually differs.
            get { return _units ?? (_units = UnitSystem.Imperial); }
            set
            {
                var oldValue = _units;
                _units = value;

                if (oldValue != _units && UnitsChanged != null) 
                    UnitsChanged(this, EventArgs.Empty);
            }
        }

        public string Language { get; set; }

        [JsonIgnore]
        public string FilePath
        {
            get { return _filepath; }
            protected set { _filepath = value; }
        }

        private TrackSettings _trackSettings = new TrackSettings();
        private WaypointSettings _waypointSettings = new WaypointSettings();
        private GnssSettings _gnssSettings = new GnssSettings();
        private NotificationSettings _notificationSettings = new NotificationSettings();
        private ConfiguredDeviceSettings _configuredDeviceSettings = new ConfiguredDeviceSettings();

        /// <summary>
        /// The JSON deserializer builds instances through this constructor, which sets the path but
        /// no defaults. LoadSettings stores the real path afterwards.
        /// </summary>
        public AppSettings()
        {
            _filepath = Locations.SettingsFilepath;
        }

        public AppSettings(string filepath)
        {
            _filepath = filepath;
            LoadDefaults();
        }

        public static AppSettings FromFile(string filepath)
        {
            return LoadSettings(filepath);
        }

        public static AppSettings Default
        {
            // The first read triggers LoadAppSettings, and the result is cached in _settings for
            // all later reads.
            get { return _settings ?? (_settings = LoadAppSettings()); }
        }

        public WaypointSettings WaypointSettings
        {
            get { return _waypointSettings; }
            set { _waypointSettings = value; }
        }

        public TrackSettings TrackSettings
        {
            get { return _trackSettings; }
            set { _trackSettings = value; }
        }

        public GnssSettings GnssSettings
        {
            get { return _gnssSettings; }
            set { _gnssSettings = value; }
        }

        public ConfiguredDeviceSettings ConfiguredDeviceSettings
        {
            get { return _configuredDeviceSettings; }
            set { _configuredDeviceSettings = value; }
        }

        public NotificationSettings NotificationSettings
        {
            get { return _notificationSettings; }
            set { _notificationSettings = value; }
        }

        public string DefaultFileType
        {
            get
            {
                return _defaultFileType ??
                       (_defaultFileType = ".kml");
            }
            // Only extensions accepted by GeoFeatureDirectory are stored. A stored unsupported
            // value throws during deserialization, inside LoadSettings' try block, so that file is
            // then handled as corrupt.
            set
            {
                if (GeoFeatureDirectory.IsSupportedExtension(value))
                {
                    _defaultFileType = value;
                }
                else
                {
                    throw new NotSupportedException(string.Format("Invalid file type {0}", value));
                }
            }
        }

        public UnitSystem CurrentUnits => Units ?? UnitSystem.Imperial;

		/// <summary>
		/// Stamps the current settings version, resets every nested settings object and sets the
		/// language to "en-US". File type and units are cleared so their getters supply ".kml" and
		/// Imperial.
		/// </summary>
		private void LoadDefaults () {
			this._settingsVersion = CurrentSettingsVersion;
			this._waypointSettings.LoadDefaults ();
			this._trackSettings.LoadDefaults ();
			this._gnssSettings.LoadDefaults ();
			this._notificationSettings.LoadDefaults ();
			
			this._defaultFileType = null;
			this._units = null;
			this.Language = "en-US";
		}

	    public void Save()
	    {
		    // The file is deleted and fully rewritten. FilePath is excluded from the JSON, so the
		    // path itself is never stored in the file.
		    var path = _filepath ?? Locations.SettingsFilepath;
		    // Delete existing settings
		    if (File.Exists(path)) File.Delete(path);

		    // Ensure path exists
		    var dir = Path.GetDirectoryName(path);
		    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);

		    // Serialize to JSON
		    var json = JsonConvert.SerializeObject(this, Formatting.Indented);
		    App.Logger.DebugFormat("Saving App Settings to {0} ",path);

		    // Write the file
		    using (var sw = new StreamWriter(path))
		    {
		        sw.Write(json);
		    }

		    if (Saved != null) Saved (this, EventArgs.Empty);
		}

        public event EventHandler Saved;

        public static Func<AppSettings> AppSettingsLoader { get; set; }

        private static AppSettings LoadAppSettings()
		{
		    if (AppSettingsLoader != null) return AppSettingsLoader();

			// The task is copied to a local first, because the background load sets _loadingTask
			// to null when it finishes. After 5000 ms the wait is logged as an error and then
			// continues with no limit.
			var loadingTask = _loadingTask;
			if (_loading && loadingTask != null) {
				App.Logger.Info ("Waiting for app settings to load");
				if (!loadingTask.Wait (5000)) {
					App.Logger.Error ("Load settings failed");
					loadingTask.Wait ();
				}
			}
			// A finished background load has already stored its result, so it is returned instead
			// of reading the file again.
			if (_settings != null) return _settings;

			return LoadSettings ();
		}

		private static AppSettings LoadSettings ()
		{
		    return LoadSettings(DefaultSettingsFilePath);
		}

	    public static string DefaultSettingsFilePath
	    {
	        get { return _defaultSettingsFilePath ?? (_defaultSettingsFilePath = Locations.SettingsFilepath); }
	        set { _defaultSettingsFilePath = value; }
	    }

        

        public static Version CurrentSettingsVersion = new Version(1, 1);

        public SortOrder ListSortOrder
		{
			// An unset sort order is filled in as AzAscending on first read.
			get { return _listSortOrder ?? (_listSortOrder = SortOrder.AzAscending).GetValueOrDefault (); }
			set { _listSortOrder = value; }
		}

		public static AppSettings LoadSettings(string filepath)
		{
			try {
			    // A configured loader replaces file loading completely, including any migration
			    // and the recovery of bad files.
			    if (AppSettingsLoader != null) return AppSettingsLoader();

                if (File.Exists (filepath))
				{
					AppSettings settings;
					using (var sr = new StreamReader (filepath))
					{
                        var s = sr.ReadToEnd();
					    settings = JsonConvert.DeserializeObject<AppSettings>(s);
					}

					// Content that deserializes to null, or that lacks track or waypoint settings,
					// counts as invalid and falls through to recovery.
					if (settings != null && settings.TrackSettings != null && settings.WaypointSettings != null)
					{
						settings._filepath = filepath;
						App.Logger.Info("Loaded settings from file");

                        if (AppSettingsMigrationManager.CanMigrate(settings)) {
                            AppSettingsMigrationManager.Migrate(settings);
                            settings.Save();
                        }

				        return settings;
					}

					App.Logger.Warn("Invalid settings");
				}
			}
			catch (Exception ex) {
				App.Logger.Error (ex.Message, ex);
			}

			// An empty file, where the first read returns -1, is not renamed and is simply
			// overwritten with defaults. Otherwise "settings.json" moves to "settings.json.bad".
			// If that exists, it becomes "settings (2).json.bad", then "(3)", and so on.
			if (File.Exists (filepath)) {
				// If the file exists but is not valid (corrupt or bad format) rename to ".bad"
				// unless the file is empty
				var badFile = true;

				using (var fs = File.OpenRead (filepath)) {
					if (fs.CanRead) {
						var firstByte = fs.ReadByte ();
						if (firstByte < 0) { badFile = false; }
					}
				}

				if (badFile) {
					var filename = Path.GetFileNameWithoutExtension (filepath);
					var ext = Path.GetExtension (filepath);
					ext += ".bad";
					var badPath = Path.ChangeExtension (filepath, ext);
					var i = 2;
					while (File.Exists (badPath)) {
						var dir = Path.GetDirectoryName (filepath);
						badPath = Path.Combine (dir, filename + " (" + i + ")" + ext);
						i++;
					}

					File.Move (filepath, badPath);
					App.Logger.Error (string.Format ("Saving corrupted settings to {0}", badPath));
				}
			}

			App.Logger.Info ("New App Settings loaded");
			// The constructor already loads defaults. Save then writes the new file at the same
			// path.
			var settings1 = new AppSettings (filepath);
			settings1.LoadDefaults ();
			settings1.Save ();
			return settings1;
		}

		/// <summary>
		/// Does nothing once settings are loaded. The flag and task are set here so that a Default
		/// read made during the load waits for it instead of loading a second copy.
		/// </summary>
		public static void LoadSettingsAsync()
		{
			if (_settings != null) return;

			_loading = true;
			_loadingTask = Task.Run (() => {
				_settings = LoadSettings ();
				_loading = false;
				_loadingTask = null;
			});
		}

	    public event EventHandler UnitsChanged;
	}

    public class ConfiguredDeviceSettings
    {
	    public int BaudRate { get; set; }
        public long DeviceAddress { get; set; }
        public string DeviceName { get; set; }
        public GpsDeviceType DeviceType { get; set; }
        public string Pin { get; set; }
        public string PortName { get; set; }

    }

    /// <summary>
    /// A two-part version compared on major and then minor, so 1.0 is less than 1.1 and 2.0 is
    /// greater than 1.9.
    /// </summary>
    public class Version : IComparable
    {
        public int MajorVersion;
        public int MinorVersion;

        public Version(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        /// <summary>
        /// Comparing with a null or non-Version object throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var v = obj as Version;
            if (v == null) throw new ArgumentException("Cannot compare version object to non-version.");
            if (MajorVersion < v.MajorVersion || (MajorVersion == v.MajorVersion && MinorVersion < v.MinorVersion ))
                return -1;
            if (Equals(obj)) return 0;
            return 1;
        }

        /// <summary>
        /// A null argument returns false, but a non-null object that is not a Version throws
        /// instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            var v = obj as Version;
            if (ReferenceEquals(v, null)) throw new ArgumentException("Cannot compare version object to non-version.");
            return MajorVersion == v.MajorVersion && MinorVersion == v.MinorVersion;
        }

        public override int GetHashCode()
        {
            return MajorVersion << 16 + MinorVersion;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", MajorVersion, MinorVersion);
        }

        /// <summary>
        /// The input must be exactly two dot-separated integers. Any other shape, or a part that
        /// fails to parse, ends in ArgumentException.
        /// </summary>
        public static Version Parse(string versionString)
        {
            var parts = versionString.Split('.');
            if (parts.Length != 2) throw new ArgumentException("Invalid version string.");
            try
            {
                var major = Int32.Parse(parts[0]);
                var minor = Int32.Parse(parts[1]);
                return new Version(major, minor);
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid version string.");
            }
        }

        public static bool operator <(Version a, Version b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator !=(Version a, Version b)
        {
            return a.CompareTo(b) != 0;
        }

        /// <summary>
        /// Two null references are equal, and a null left side against a non-null right side is not
        /// equal.
        /// </summary>
        public static bool operator ==(Version a, Version b)
        {
            if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator >(Version a, Version b)
        {
            return a.CompareTo(b) > 0;
        }
    }
}
