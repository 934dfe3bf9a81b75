/*
 * Computes the application's fixed file locations once, at type initialization. Settings, logs,
 * cache and scratch files sit under the user's application data folder, waypoints, tracks and
 * exports under My Documents, and sounds beside the executing assembly. Helper methods build cache
 * file paths, creating the cache directory on demand, and turn arbitrary strings into
 * file-name-safe text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using SELVEREN.GnssNav.Core.Properties;

namespace SELVEREN.GnssNav.Core
{
	public static class Locations
	{
		public static readonly string ApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

		/// <summary>
		/// The company and product names from the resources form a nested subfolder, giving
		/// ApplicationData\Company\Product.
		/// </summary>
		private static readonly string FullProductPath = Path.Combine(Resources.CompanyName, Resources.ProductName);
		public static readonly string Settings = Path.Combine(ApplicationData, FullProductPath);
		public static readonly string SettingsFilepath = Path.Combine(Settings, Resources.SettingsFileName);
		private const string LogsFolderName = "Logs";
		public static readonly string ErrorLog = Path.Combine(Settings, LogsFolderName);

		public static readonly string MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		public static readonly string Waypoints = Path.Combine(MyDocuments, Resources.WaypointDirectoryName);
		public static readonly string Exports = Path.Combine(MyDocuments, Resources.ExportsDirectory);
		public static readonly string Tracks = Path.Combine(MyDocuments, Resources.TracksDirectory);
		public static readonly string NmeaLogFileName = "NMEA.txt";
		/// <summary>
		/// The NMEA log sits in the Logs folder under the settings directory.
		/// </summary>
		public static readonly string NmeaLogFilepath = Path.Combine(ErrorLog, String.Format(NmeaLogFileName));
		public static readonly string NmeaExports = Path.Combine(Exports, Resources.NmeaExports);

		public static readonly string CacheDirectory = Path.Combine(Settings, "Cache");
		public static readonly string ScratchTrack = Path.Combine(Settings, "scratchTrack.sqlite");
		public static readonly string EmulatorSettings = Path.Combine(Settings, "emu.json");

		public static readonly string PointCollectedSound = Path.Combine(Assembly.GetExecutingAssembly().GetDirectory(), "Sounds", "CollectPoint.wav");
		public static readonly string WaypointArrivalSound = Path.Combine(Assembly.GetExecutingAssembly().GetDirectory(), "Sounds", "WaypointArrival.wav");

		/// <summary>
		/// Replaces each character that is an invalid path character, or one of the reserved
		/// file-name characters listed below, with the replacement and keeps every other character.
		/// For example, "a/b:c" with '_' becomes "a_b_c".
		/// </summary>
		public static string ToFileSafeString(this string name, char replacement)
		{
			var builder = new StringBuilder();
			foreach (var c in name)
			{
				if (Path.GetInvalidPathChars().Contains(c))
				{
					builder.Append(replacement);
					continue;
				}

				var invalidNames = Path.GetInvalidPathChars().ToList();
				invalidNames.Add('/');
				invalidNames.Add('\\');
				invalidNames.Add(':');
				invalidNames.Add('?');
				invalidNames.Add('*');
				invalidNames.Add('|');
				invalidNames.Add('<');
				invalidNames.Add('>');
				invalidNames.Add('"');
				builder.Append(invalidNames.Contains(c) ? replacement : c);
			}
			return builder.ToString();
		}

		public static string ToFileSafeString(this string name)
		{
			return ToFileSafeString(name, '_');
		}

		public static string GetTmpCoordinateStreamPath()
		{
			// Uses the first five characters of a new GUID string as the file name.
			return GetTmpCoordinateStreamPath(Guid.NewGuid().ToString().Substring(0, 5));
		}

		public static string GetTmpCoordinateStreamPath(string filename)
		{
			// Ensures the cache directory exists and returns CacheDirectory\filename.csv without
			// creating the file.
			if (!Directory.Exists(CacheDirectory)) Directory.CreateDirectory(CacheDirectory);
			string path = Path.Combine(CacheDirectory, filename + ".csv");
			return path;
		}

		public static string GetCachePath(string name, int uniqueId)
		{
			// Returns CacheDirectory\name-uniqueId.sqlite, so name "track" with id 7 gives
			// "track-7.sqlite", and creates the directory if it is missing.
			if (!Directory.Exists(CacheDirectory))
				Directory.CreateDirectory(CacheDirectory);
			return Path.Combine(CacheDirectory, String.Format("{0}-{1}.sqlite", name, uniqueId));
		}

		public static string GetCachePath(string name, string uniqueId)
		{
			if (!Directory.Exists(CacheDirectory))
				Directory.CreateDirectory(CacheDirectory);
			// The string id is made file-safe here, but name is used as given.
			return Path.Combine(CacheDirectory, String.Format("{0}-{1}.sqlite", name, uniqueId.ToFileSafeString()));
		}

		public static string GetCachePath(string name, byte[] uniqueId)
		{
			if (!Directory.Exists(CacheDirectory))
				Directory.CreateDirectory(CacheDirectory);
			// Base64 text can contain '/', which ToFileSafeString turns into '_'.
			string id = Convert.ToBase64String(uniqueId).ToFileSafeString();
			return Path.Combine(CacheDirectory, String.Format("{0}-{1}.sqlite", name, id));
		}
	}
}
