/*
 * Hands out route targets one at a time from a fixed sequence, starting with the first. It moves
 * on only when the caller asks, so a user keeps the same target until they reach it. Both
 * constructors read the first entry straight away, so at least one waypoint is required.
 */
using System;
using System.Collections.Generic;
using SELVEREN.GIS.Geometry;

namespace SELVEREN.GIS.Positioning
{
	/// <summary>
	/// A simple way to add lag to your user's navigation course.  Have the user will
	/// only get a new target once they are on the current target.  Good for racing.
	/// </summary>
	public sealed class MultiWaypointNavigationProvider : INavigationProvider
	{
		private readonly IList<Point3D> _waypoints;
		/// <summary>
		/// Zero-based position in _waypoints; it only ever increases, through MoveToNextWaypoint.
		/// </summary>
		private int _currentIndex;

		/// <summary>
		/// Creates a new multi-waypoint navigation target provider based on waypoints.
		/// </summary>
		/// <param name="waypoints">Waypoints.</param>
		public MultiWaypointNavigationProvider(params Point3D[] waypoints)
		{
			_waypoints = waypoints;
			_currentIndex = 0;
			this.CurrentWaypoint = _waypoints[_currentIndex];
			this.TotalWaypoints = waypoints.Length;
		}

		/// <summary>
		/// Creates a new multi-waypoint navigation target provider based on waypoints.
		/// </summary>
		/// <param name="waypoints">Waypoints.</param>
		public MultiWaypointNavigationProvider(IList<Point3D> waypoints)
		{
			_waypoints = waypoints;
			_currentIndex = 0;
			this.CurrentWaypoint = _waypoints[_currentIndex];
			this.TotalWaypoints = waypoints.Count;
		}

		#region Implementation of INavigationProvider

		public Point3D CurrentWaypoint
		{
			get;
			private set;
		}

		public int CurrentWaypointNumber
		{
			// One-based for display, so index 0 reads as waypoint 1.
			get { return _currentIndex + 1; }
		}

		public int TotalWaypoints
		{
			get;
			private set;
		}

		public void Dispose()
		{
		}

		public bool MoveToNextWaypoint()
		{
			// Advances only while a later entry exists; on the last waypoint it returns false and
			// CurrentWaypoint stays where it is.
			if (_currentIndex + 1 < _waypoints.Count)
			{
				this.CurrentWaypoint = _waypoints[++_currentIndex];
				return true;
			}
			return false;
		}
		#endregion
	}
}
