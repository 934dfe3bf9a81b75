/*
 * Holds navigation state toward a waypoint: current and previous positions, course and bearing
 * both as last known and as last calculated, moving averages of course and bearing, distance to
 * the waypoint, and whether the position is within the waypoint threshold. It only stores values;
 * nothing here computes them.
 */
namespace SELVEREN.GIS.Positioning
{
    using Devices;
    using Units;

    public class NavigationInfo
    {
        /// <summary>
        /// The relative bearing argument becomes LastKnownBearingToWaypoint. The three last-known
        /// values can only be set here, while calculated values, positions and averages are
        /// assigned afterwards by callers.
        /// </summary>
        public NavigationInfo(double? lastKnownCourse, double? lastKnownRelativeBearing, GeoDistance? lastKnownDistanceToWaypoint)
        {
            LastKnownCourse = lastKnownCourse;
            LastKnownBearingToWaypoint = lastKnownRelativeBearing;
            LastKnownDistanceToWaypoint = lastKnownDistanceToWaypoint;
        }

        /// <summary>
        /// Null until a caller assigns one, since the constructor sets neither average.
        /// </summary>
        public AngularMovingAverage BearingToWaypointAverage { get; set; }

        public AngularMovingAverage CourseOverGroundAverage { get; set; }

        /// <summary>
        /// Gets or sets the current position.
        /// </summary>
        /// <value>The current position.</value>
        public GnssPosition CurrentPosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [in waypoint threshold].
        /// </summary>
        /// <value><c>true</c> if [in waypoint threshold]; otherwise, <c>false</c>.</value>
        public bool InWaypointThreshold { get; set; }

        /// <summary>
        /// Gets or sets the last calculate bearing to waypoint.
        /// </summary>
        /// <value>The last calculate bearing to waypoint.</value>
        public double? LastCalculatedBearingToWaypoint { get; set; }

        /// <summary>
        /// Gets or sets the last calculated course.
        /// </summary>
        /// <value>The last calculated course.</value>
        public double? LastCalculatedCourse { get; set; }

        /// <summary>
        /// Gets the last known bearing to waypoint.
        /// </summary>
        /// <value>The last known bearing to waypoint.</value>
        public double? LastKnownBearingToWaypoint { get; private set; }

        /// <summary>
        /// Gets the last known course.
        /// </summary>
        /// <value>The last known course.</value>
        public double? LastKnownCourse { get; private set; }

        public GeoDistance? LastKnownDistanceToWaypoint { get; private set; }

        /// <summary>
        /// Gets or sets the previous position.
        /// </summary>
        /// <value>The previous position.</value>
        public GnssPosition PreviousPosition { get; set; }
    }
}
