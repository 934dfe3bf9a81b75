/*
 * Disposable waypoint source exposing the current point, its number, the total count and a step to
 * the next.
 */
using System;
using SELVEREN.GIS.Geometry;

namespace SELVEREN.GIS.Positioning
{
    public interface INavigationProvider : IDisposable
    {
        Point3D CurrentWaypoint { get; }
        int CurrentWaypointNumber { get; }
        int TotalWaypoints { get; }
        bool MoveToNextWaypoint();
    }
}
