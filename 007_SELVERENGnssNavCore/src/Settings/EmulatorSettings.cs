using System.IO;
using Newtonsoft.Json;

namespace SELVEREN.GnssNav.Core.Settings
{
	/// <summary>
	/// A class containing settings for the GNSS emulator
	/// </summary>
	public class EmulatorSettings
	{
		private static EmulatorSettings _settings;
		private string _filePath;

		/// <summary>
		/// Gets the current settings from the device specific file.
		/// </summary>
		/// <value>The current.</value>
		public static EmulatorSettings Current
		{
			get { return _settings ?? (_settings = DeserializeCurrent()); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmulatorSettings"/> class.
		/// </summary>
		public EmulatorSettings() : this(Locations.EmulatorSettings) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="EmulatorSettings"/> class.
		/// </summary>
		/// <param name="filepath">The filepath.</param>
		public EmulatorSettings(string filepath)
		{
			FilePath = filepath;
		}

		/// <summary>
		/// The path to the settings file, which can later be overwritten by the class.
		/// </summary>
		/// <value>The file path.</value>
		[JsonIgnore]
		public string FilePath
		{
			get { return _filePath; }
			protected set { _filePath = value; }
		}

		/// <summary>
		/// The starting direction.
		/// </summary>
		public double Bearing { get; set; }

		/// <summary>
		/// The starting latitude.
		/// </summary>
		/// <value>The start latitude.</value>
		public double StartLatitude { get; set; }

		/// <summary>
		/// The starting longitude.
		/// </summary>
		/// <value>The start longitude.</value>
		public double StartLongitude { get; set; }

		/// <summary>
		/// The starting speed
		/// </summary>
		/// <value>The speed.</value>
		public double Speed { get; set; }

		/// <summary>
		/// The interval at which updates to the position are generated
		/// </summary>
		public int UpdateRate { get; set; }

		private static EmulatorSettings DeserializeCurrent()
		{
			return Deserialize(Locations.EmulatorSettings);
		}


		/// <summary>
		/// Saves the current settings to the device specific EmulatorSettings.
		/// </summary>
		public void Save()
		{
			#region Json formatting

			string json = JsonConvert.SerializeObject(this,
			                                          Formatting.Indented);
			App.Logger.DebugFormat("Saving emulator settings to {0}.", _filePath);
			App.Logger.Debug(json);
			using(StreamWriter writer = new StreamWriter(_filePath))
			{
				writer.Write(json);
			}

			#endregion
		}

		/// <summary>
		/// Loads emulator settings from a particular file
		/// </summary>
		/// <remarks>The intended use is in the configuration portion of the program</remarks>
		/// <param name="filename">The name of the file to load</param>
		public static EmulatorSettings Deserialize(string filename)
		{
			if(!File.Exists(filename))
				return null;

			using(StreamReader reader = new StreamReader(filename))
			{
				string json = reader.ReadToEnd();

				EmulatorSettings settings = JsonConvert.DeserializeObject<EmulatorSettings>(json);
				if(settings != null)
				{
					App.Logger.Info("Loaded emulator settings.");
					settings.FilePath = filename;
					return settings;
				}
				return null;
			}
		}
	}
}
