/*
 * Carries event data for reaching a waypoint, along with the next waypoint, its number and the
 * total count. It also defines a navigation provider that holds one fixed waypoint, numbered 1 of
 * 1. Since that provider never advances, callers stepping through waypoints stop at the first.
 */
using System;
using SELVEREN.GIS.Geometry;

namespace SELVEREN.GIS.Positioning
{
    public class WaypontArrivalEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored exactly as given, with no checks on counts or points.
        /// </summary>
        public WaypontArrivalEventArgs(Point3D wayPoint, Point3D nextWayPoint, int totalWaypoints, int nextWaypointNumber)
        {
            WayPoint = wayPoint;
            NextWayPoint = nextWayPoint;
            TotalWaypoints = totalWaypoints;
            NextWaypointNumber = nextWaypointNumber;
        }

        public Point3D NextWayPoint { get; private set; }
        public int NextWaypointNumber { get; private set; }
        public int TotalWaypoints { get; private set; }
        public Point3D WayPoint { get; private set; }
    }

    public sealed class SingleWaypointNavigationProvider : INavigationProvider
    {
        public SingleWaypointNavigationProvider(Point3D waypoint)
        {
            CurrentWaypoint = waypoint;
            CurrentWaypointNumber = 1;
            TotalWaypoints = 1;
        }

        public Point3D CurrentWaypoint { get; private set; }
        public int CurrentWaypointNumber { get; private set; }
        public int TotalWaypoints { get; private set; }

        /// <summary>
        /// Always false, leaving CurrentWaypoint and its number unchanged, since a single waypoint
        /// has no successor.
        /// </summary>
        public bool MoveToNextWaypoint()
        {
            return false;
        }

        /// <summary>
        /// Holds no resources, so Dispose has nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
