/*
 * Stores a sequence of GNSS positions in a SQLite file and exposes them as a position stream. The
 * stream offers a count, the first and last positions, enumeration, and forward or backward
 * navigation. Writes go through one cached, prepared insert command that Add and AddRange fill
 * from each position, while reads use fresh commands from GetTextCommand. The row count and the
 * first and last positions are cached in fields, loaded from the file on first request and then
 * kept current by the add methods. The nested PositionTable holds the SQL text and the mapping
 * between a position and a row, and its enumerator streams rows in ascending Number order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using SELVEREN.Common.Data;
using SELVEREN.Common.Data.SQLite;
using SELVEREN.Common.Data.Schema;
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SELVEREN.GIS.Geometry;

namespace SELVEREN.GnssNav.Core.Data
{
	public class WaypointDatabase : SQLiteDatabase, IPositionStream
	{
		/// <summary>
		/// Row count cache, null until first queried and afterwards incremented by each add instead
		/// of re-counting the table.
		/// </summary>
		private int? _count;
		private GnssPosition _first;
		private GnssPosition _last;
		/// <summary>
		/// Prepared insert command, built lazily by ValidateCommand and disposed in CloseDatabase,
		/// then reused for every add so the SQL is prepared once per open connection.
		/// </summary>
		private SQLiteCommand _command;

		public WaypointDatabase(string fileName) : base(fileName) { }
		// returns whether new file was made
		public static bool OpenOrCreate(string fileName, out WaypointDatabase database)
		{
			WaypointDatabase wpDb;
			bool isNewDb = false;
			// An existing file is opened as is; a missing one is built from the schema script,
			// whose text is split on "GO" into separate statements for the creator to run.
			if (File.Exists(fileName))
			{
				wpDb = new WaypointDatabase(fileName);
			}
			else
			{
				var creator = new SQLiteDatabaseCreator();
				string[] sqlStatements = Regex.Split(DatabaseResources.DBSchema, "GO");
				wpDb = creator.CreateDatabase<WaypointDatabase>(fileName, sqlStatements);
				isNewDb = true;
			}

			// Both paths open the connection before returning it, and the result is true only when
			// the file was created here.
			wpDb.Open();
			database = wpDb;

			return isNewDb;
		}

		public override SchemaVersion GetProvisionedSchemaVersion()
		{
			return new SchemaVersion(0, 0);
		}

		public override SchemaVersion GetSchemaVersion()
		{
			return new SchemaVersion(1, 0);
		}

		public override void SetProvisionedSchemaVersion(SchemaVersion schemaVersion)
		{
		}

		#region IPositionStreamCutout Members

		public int Count
		{
			get
			{
				UpdatePositionCount(false);
				return _count ?? 0;
			}
		}

		/// <summary>
		/// When nothing is cached the count comes from a COUNT(*) query, so a call made right after
		/// an insert already includes that row and must not add one; with a cached value,
		/// incrementIfAvailable adds one. Example: a file holding 4 rows with no cached count reads
		/// 5 after the fifth insert, and the next insert takes the cached 5 to 6.
		/// </summary>
		private void UpdatePositionCount(bool incrementIfAvailable)
		{
			if (!_count.HasValue) // we need to find out
			{
				using (var command = GetTextCommand())
				{
					command.CommandText = PositionTable.CountQuery;
					_count = Convert.ToInt32(command.ExecuteScalar());
				}
			}
			else if (incrementIfAvailable) // just need to increment
				_count++;
		}

		public void Add(GnssPosition position)
		{
			ValidateCommand();
			PositionTable.FillCommandParametersWithPosition(_command, position);
			_command.ExecuteNonQuery();
			UpdatePositionCount(true);
			// Count is read after the increment, so a value of 1 means this row is the first in
			// the file and becomes the cached first position.
			if (Count == 1)
				UpdateFirst(position);
			// Every added position becomes the cached last one.
			UpdateLast(position);
		}

		/// <summary>
		/// Builds the insert command with its eleven typed parameters and prepares it once; after
		/// CloseDatabase clears the field, the next add rebuilds it.
		/// </summary>
		private void ValidateCommand()
		{
			if (_command == null)
			{
				_command = GetTextCommand();
				_command.CommandText = PositionTable.InsertQuery;
				PositionTable.SetupCommandParametersForPositioninsert(_command);
				_command.Prepare();
			}
		}

		public void AddRange(IEnumerable<GnssPosition> positions)
		{
			if (positions == null)
			{
				throw new ArgumentNullException("positions");
			}
			ValidateCommand();

			// All inserts run in one transaction, and the shared insert command is enlisted in it
			// for the loop and detached afterwards so later single adds run without it.
			ExecuteInTransaction(transaction =>
			{
				_command.Transaction = transaction;
				foreach (var pos in positions)
				{
					PositionTable.FillCommandParametersWithPosition(_command, pos);
					_command.ExecuteNonQuery();
					UpdatePositionCount(true);
					if (Count == 1)
						UpdateFirst(pos);
					UpdateLast(pos);
				}
			});

			_command.Transaction = null;
		}

		public void AddRange(params GnssPosition[] positions)
		{
			if (positions == null)
			{
				throw new ArgumentNullException("positions");
			}
			// The cast selects the IEnumerable overload rather than calling this one again.
			AddRange((IEnumerable<GnssPosition>)positions);
		}

		public void Delete()
		{
			// The database is disposed before its file is removed, and a file that is already gone
			// is skipped.
			Dispose();
			if (File.Exists(FileName))
			{
				File.Delete(FileName);
			}
		}

		public INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint)
		{
			// Closest throws NotSupportedException, and any value outside the enum throws
			// ArgumentOutOfRangeException.
			switch (startPoint)
			{
				case NavigationStartPoint.Front:
					return GetForwardStream();
				case NavigationStartPoint.Back:
					return GetBackwardStream();
				case NavigationStartPoint.Closest:
					throw new NotSupportedException();
				default:
					throw new ArgumentOutOfRangeException("startPoint");
			}
		}

		/// <summary>
		/// Each stream receives the command factory rather than a command, so it creates its own
		/// commands on this connection.
		/// </summary>
		public NavigationCoordinateStream GetBackwardStream() { return new NavigationCoordinateStream(GetTextCommand, NavigationStartPoint.Back); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>
		/// Each enumerator creates its own command and runs the forward query as soon as it is
		/// constructed.
		/// </summary>
		public IEnumerator<GnssPosition> GetEnumerator() { return new PositionTable.PositionEnumerator(GetTextCommand); }

		public NavigationCoordinateStream GetForwardStream() { return new NavigationCoordinateStream(GetTextCommand, NavigationStartPoint.Front); }

		public GnssPosition First
		{
			get
			{
				UpdateFirst(null);
				return _first;
			}
		}

		/// <summary>
		/// Without an argument, it loads the lowest-numbered row only while nothing is cached; with
		/// a position, it caches that position only if no first is known, so an existing first is
		/// never replaced. On an empty table the field stays null and First returns null.
		/// </summary>
		private void UpdateFirst(GnssPosition position)
		{
			if (_first == null && position == null)
				using (var command = GetTextCommand())
				{
					command.CommandText = PositionTable.ForwardQuery;
					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							_first = PositionTable.GetPositionFromReader(reader);
						}
					}
				}
			else if (_first == null)
				_first = position;
		}

		public GnssPosition Last
		{
			get
			{
				UpdateLast(null);
				return _last;
			}
		}

		/// <summary>
		/// Moves the backing file to streamPath and reopens it there. The connection is closed
		/// first, and any file already at the target is deleted so the move can proceed. The same
		/// path is a no-op.
		/// </summary>
		public void SyncPath(string streamPath)
		{
			if (Equals(FileName, streamPath)) return;
			Close();
			if (File.Exists(streamPath))
			{
				File.Delete(streamPath);
			}
			File.Move(FileName, streamPath);
			FileName = streamPath;
			Open();
		}

		/// <summary>
		/// Dropping the prepared insert command here makes the next add after reopening build a new
		/// one for the new connection.
		/// </summary>
		protected override void CloseDatabase()
		{
			if (_command != null)
			{
				_command.Dispose();
				_command = null;
			}
			base.CloseDatabase();
		}

		/// <summary>
		/// Mirrors UpdateFirst with the descending query, except that a supplied position always
		/// replaces the cached last one.
		/// </summary>
		private void UpdateLast(GnssPosition position)
		{
			if (_last == null && position == null)
				using (var command = GetTextCommand())
				{
					command.CommandText = PositionTable.ReverseQuery;
					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							_last = PositionTable.GetPositionFromReader(reader);
						}
					}
				}
			else if (position != null)
				_last = position;
		}

		#endregion

		protected override SchemaUpdateList GetAvailableUpdates()
		{
			return null;
		}

		protected override void SetSchemaVersion(SchemaVersion schemaVersion)
		{
		}

		internal class PositionTable
		{
			public const string CountQuery = "SELECT COUNT(*) FROM " + TableName + ";";
			/// <summary>
			/// Timestamps are stored as UTC text in this round-trip format and parsed back with it
			/// in GetPositionFromReader.
			/// </summary>
			public const string DateTimeFormat = "o"; // standard round-trip format
			public const string ForwardCoordinateOnlyQuery = "SELECT Number, Coordinate FROM " + TableName + " ORDER BY Number ASC;";
			public const string ForwardQuery = "SELECT * FROM " + TableName + " ORDER BY Number ASC";
			public const string ReverseQuery = "SELECT * FROM " + TableName + " ORDER BY Number DESC";
			public const string InsertQuery = "INSERT INTO " + TableName + " (" +
			                                  "TimeStamp, Coordinate, GeoidalAltitude, Speed, Heading, MagneticHeading, HDOP, VDOP, PDOP, FixQuality, FixType" +
			                                  ") VALUES(" +
			                                  "@timestamp, @coordinate, @geoidalAltitude, @speed, @heading, @magneticHeading, @hdop, @vdop, @pdop, @fixQuality, @fixType" +
			                                  ");";

			public const string ReverseCoordinateOnlyQuery = "SELECT Number, Coordinate FROM " + TableName + " ORDER BY Number DESC;";
			public const string TableName = "Position";

			/// <summary>
			/// Declares one parameter per insert column with its DbType;
			/// FillCommandParametersWithPosition sets the values for each row.
			/// </summary>
			[System.ComponentModel.Localizable(false)]
			public static void SetupCommandParametersForPositioninsert(SQLiteCommand command)
			{
				command.Parameters.Add("@timestamp", System.Data.DbType.String);
				command.Parameters.Add("@coordinate", System.Data.DbType.Binary);
				command.Parameters.Add("@geoidalAltitude", System.Data.DbType.Double);
				command.Parameters.Add("@speed", System.Data.DbType.Double);
				command.Parameters.Add("@heading", System.Data.DbType.Double);
				command.Parameters.Add("@magneticHeading", System.Data.DbType.Double);
				command.Parameters.Add("@hdop", System.Data.DbType.Double);
				command.Parameters.Add("@vdop", System.Data.DbType.Double);
				command.Parameters.Add("@pdop", System.Data.DbType.Double);
				command.Parameters.Add("@fixQuality", System.Data.DbType.Int32);
				command.Parameters.Add("@fixType", System.Data.DbType.Int32);
			}

			/// <summary>
			/// Copies one position into the prepared parameters. The timestamp becomes a UTC
			/// round-trip string or null, the coordinate WKB bytes, and the speed metres per
			/// second. Nullable measurements are unwrapped, and both enums are stored as integers.
			/// </summary>
			[System.ComponentModel.Localizable(false)]
			public static void FillCommandParametersWithPosition(SQLiteCommand command, GnssPosition position)
			{
				command.Parameters["@timestamp"].Value = position.TimeStamp.HasValue ? position.TimeStamp.Value.ToUniversalTime().ToString(DateTimeFormat) : null;
				command.Parameters["@coordinate"].Value = position.ToWkb();
				command.Parameters["@geoidalAltitude"].Value = position.GeoidalAltitude.UnwrapNullable();
				command.Parameters["@speed"].Value = position.Speed.HasValue ? position.Speed.Value.MetersPerSecond : (double?)null;
				command.Parameters["@heading"].Value = position.TrueHeading.UnwrapNullable();
				command.Parameters["@magneticHeading"].Value = position.MagneticHeading.UnwrapNullable();
				command.Parameters["@hdop"].Value = position.Accuracy.HorizontalDilution.UnwrapNullable();
				command.Parameters["@vdop"].Value = position.Accuracy.VerticalDilution.UnwrapNullable();
				command.Parameters["@pdop"].Value = position.Accuracy.PositionalDilution.UnwrapNullable();
				command.Parameters["@fixQuality"].Value = (int)position.FixQuality;
				command.Parameters["@fixType"].Value = (int)position.FixType;
			}

			/// <summary>
			/// Reads the WKB blob at column 1, which matches the coordinate-only queries selecting
			/// Number then Coordinate. The first GetBytes call with a null buffer only returns the
			/// field length, which sizes the buffer.
			/// </summary>
			public static Point3D GetCoordinateFromReader(SQLiteDataReader reader)
			{
				int byteSize = (int)reader.GetBytes(1, 0, null, 0, int.MaxValue);
				var buffer = new byte[byteSize];
				reader.GetBytes(1, 0, buffer, 0, buffer.Length);
				return WkbFactory.GetPoint3DFromWkb(buffer);
			}

			/// <summary>
			/// Rebuilds a position from a full row whose columns 1 to 11 follow the insert column
			/// order after the leading column at index 0. When the timestamp parse reports failure,
			/// the position gets a null time.
			/// </summary>
			public static GnssPosition GetPositionFromReader(SQLiteDataReader reader)
			{
				string utcTimeString = DbDataHandler.GetString(1, reader);
				DateTime utcTime;
				bool parsed = SafeParse.TryParseDateTimeExact(utcTimeString, PositionTable.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out utcTime);

				int byteSize = (int)reader.GetBytes(2, 0, null, 0, int.MaxValue);
				var buffer = new byte[byteSize];
				reader.GetBytes(2, 0, buffer, 0, buffer.Length);
				Point3D coordinate = WkbFactory.GetPoint3DFromWkb(buffer);

				// The constructor takes the WKB point's Y, then X, then Z after the time.
				var gnssPosition = new GnssPosition(parsed ? (DateTime?)utcTime : null, coordinate.Y, coordinate.X, coordinate.Z)
				{
					GeoidalAltitude = DbDataHandler.GetNullableDouble(3, reader),
					Speed = new Speed(DbDataHandler.GetNullableDouble(4, reader)),
					TrueHeading = DbDataHandler.GetNullableDouble(5, reader),
					MagneticHeading = DbDataHandler.GetNullableDouble(6, reader),
					Accuracy = new GnssPositionAccuracy(DbDataHandler.GetNullableDouble(7, reader), DbDataHandler.GetNullableDouble(8, reader), DbDataHandler.GetNullableDouble(9, reader)),
					FixQuality = (FixQuality)Enum.ToObject(typeof(FixQuality), DbDataHandler.GetInt32(10, reader)),
					FixType = (FixType)Enum.ToObject(typeof(FixType), DbDataHandler.GetInt32(11, reader))
				};
				return gnssPosition;
			}

			/// <summary>
			/// Forward-only enumerator over the whole table in Number order; the reader opens at
			/// construction, and Dispose releases both the reader and its command.
			/// </summary>
			internal class PositionEnumerator : IEnumerator<GnssPosition>
			{
				private readonly Func<SQLiteCommand> _commandCreator;
				private SQLiteCommand _command;
				private SQLiteDataReader _iterator;

				internal PositionEnumerator(Func<SQLiteCommand> commandCreator)
				{
					_commandCreator = commandCreator;
					_command = _commandCreator();
					_command.CommandText = ForwardQuery;
					_iterator = _command.ExecuteReader();
				}

				public GnssPosition Current { get; private set; }

				object IEnumerator.Current { get { return Current; } }

				public void Dispose()
				{
					if (_iterator != null)
					{
						_iterator.Dispose();
						_iterator = null;
					}
					if (_command != null)
					{
						_command.Dispose();
						_command = null;
					}
				}

				public bool MoveNext()
				{
					if (_iterator.Read())
					{
						Current = PositionTable.GetPositionFromReader(_iterator);
						return true;
					}
					else return false;
				}

				/// <summary>
				/// Discards the current reader and command and re-runs the forward query with a
				/// fresh command, so the next MoveNext starts again from the first row.
				/// </summary>
				public void Reset()
				{
					if (_iterator != null)
					{
						_iterator.Dispose();
						_iterator = null;
					}
					if (_command != null)
					{
						_command.Dispose();
						_command = null;
					}
					_command = _commandCreator();
					_command.CommandText = ForwardQuery;
					_iterator = _command.ExecuteReader();
				}
			}
		}
	}
}
