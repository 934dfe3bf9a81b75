/*
 * Steps through the Position table of a SQLite database one row at a time, ordered by Number
 * ascending or descending, and exposes the current row as a Point3D. The constructor counts the
 * rows, opens a reader and advances onto the first row, so CurrentWaypoint is ready at once;
 * MoveToNextWaypoint then moves one row per call. The reader and its command stay open until
 * Dispose is called.
 */
using System;
using System.Data.SQLite;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GnssNav.Core.Data
{
	public sealed class NavigationCoordinateStream : INavigationProvider, IDisposable
	{
		private Func<SQLiteCommand> _commandProvider;
		private byte[] _coordinateBlob;
		private SQLiteDataReader _iterator;
		private SQLiteCommand _iteratorCommand;

		/// <summary>
		/// commandProvider is called twice: once for a count command disposed at once, and once for
		/// the command kept open behind the reader.
		/// </summary>
		internal NavigationCoordinateStream(Func<SQLiteCommand> commandProvider, NavigationStartPoint navigationStartPoint)
		{
			if(commandProvider == null)
			{
				throw new ArgumentNullException("commandProvider");
			}

			_commandProvider = commandProvider;

			using(var cmd = commandProvider())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM Position;";
				// Row count taken once; rows added later are not reflected in TotalWaypoints.
				TotalWaypoints = Convert.ToInt32(cmd.ExecuteScalar());
			}

			StartPoint = navigationStartPoint;
			CurrentWaypointNumber = 0;

			_iteratorCommand = commandProvider();
			switch(StartPoint)
			{
				case NavigationStartPoint.Front:
					_iteratorCommand.CommandText = "SELECT Number, Coordinate FROM Position ORDER BY Number ASC;";
					break;

				case NavigationStartPoint.Back:
					_iteratorCommand.CommandText = "SELECT Number, Coordinate FROM Position ORDER BY Number DESC;";
					break;

				case NavigationStartPoint.Closest:
					_iteratorCommand.Dispose();
					throw new NotSupportedException("Only front or back starting points are supported.");

				default:
					_iteratorCommand.Dispose();
					throw new ArgumentOutOfRangeException();
			}

			_iterator = _iteratorCommand.ExecuteReader();
		
				// Reads the first row here. A non-empty table gives CurrentWaypointNumber 1; an
				// empty one leaves it at 0 with CurrentWaypoint null.
				Point3D startPoint = GetNextCoordinate();
			
				CurrentWaypoint = startPoint;
			
				if(startPoint != null)
					CurrentWaypointNumber++;
		}

		
		public Point3D CurrentWaypoint { get; private set; }

		public int CurrentWaypointNumber { get; private set; }

		public NavigationStartPoint StartPoint { get; private set; }

		public int TotalWaypoints { get; private set; }

		public void Dispose()
		{
			if(_iterator != null)
			{
				_iterator.Dispose();
				_iterator = null;
			}

			if(_iteratorCommand != null)
			{
				_iteratorCommand.Dispose();
				_iteratorCommand = null;
			}
		}

		/// <summary>
		/// At the end of the rows it returns false and leaves CurrentWaypoint and the count on the
		/// last row.
		/// </summary>
		public bool MoveToNextWaypoint()
		{

			Point3D nextCoordinate = GetNextCoordinate();

			if(nextCoordinate == null)
				return false;


			CurrentWaypoint = nextCoordinate;
			CurrentWaypointNumber++;
			return true;
		}

		private Point3D GetNextCoordinate()
		{
			// The null check makes calls after Dispose return null instead of touching a disposed
			// reader.
			if(_iterator != null && _iterator.Read())
			{
				return WaypointDatabase.PositionTable.GetCoordinateFromReader(_iterator);
			}
			return null;
		}
	}
}
