/*
 * Turns a stream of GNSS fixes into navigation updates toward the current waypoint that a
 * navigation provider supplies. Each valid position event goes from WhenGnssPositionChanges into
 * UpdateNavigationToWaypoint. That method refreshes course, distance and relative bearing, then
 * either advances the waypoint or publishes a new NavigationInfo and keeps the fix as the previous
 * position. Course comes from consecutive fixes above a speed threshold and from the compass
 * otherwise. Arrival is detected either when the distance falls within a threshold or when the
 * segment between the previous and current fix passes within that threshold of the waypoint.
 * Invalid fixes and status changes publish or store reduced info and clear the previous position,
 * while the running averages and last-known values are shared by all handlers and survive waypoint
 * changes.
 */
using System;
using SELVEREN.GIS.Devices;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SELVEREN.Sensors;

namespace SELVEREN.Gis.Positioning
{
	/// <summary>
	/// Determines the distance and bearing from a fixed point to another location using the course over ground.
	/// </summary>
	public class Navigator : IDisposable
	{
		/// <summary>
		/// Provides values for the recent bearing to the waypoint.
		/// </summary>
		private readonly AngularMovingAverage _bearingAverage;

		/// <summary>
		/// Locks the class for synchronized access to the NavigationInfo.
		/// </summary>
		private readonly Object _infoLock = new Object();

		/// <summary>
		/// Access to a compass device.
		/// </summary>
		private readonly ICompass _compass;

		/// <summary>
		/// Provides values for the recent course over ground.
		/// </summary>
		private readonly AngularMovingAverage _courseAverage;

		/// <summary>
		/// Provides values for the most recent distances to the waypoint.
		/// </summary>
		private readonly MovingAverage _distanceAverage;

		/// <summary>
		/// Access to a GPS device.
		/// </summary>
		private readonly IGnssDevice _gnssDevice;

		/// <summary>
		/// Provides further information on current and next waypoint.
		/// </summary>
		private readonly INavigationProvider _navigationProvider;

		/// <summary>
		/// The most recent bearing calculated from the vehicle's current location to the waypoint. The value is either degrees true
		/// north or null (unknown).
		/// </summary>
		private Double? _lastCalculatedBearing;

		/// <summary>
		/// The most recent course over ground calculated by the vehicle. The value is either degrees true
		/// north or null (unknown).
		/// </summary>
		private Double? _lastCalculatedCourse;

		/// <summary>
		/// The most recent course over ground of the vehicle. The value is either degrees true
		/// north or null (unknown).
		/// </summary>
		private Double? _lastKnownCourse;

		/// <summary>
		/// The most recent distance of the vehicle to the waypoint or null (unknown).
		/// </summary>
		private GeoDistance? _lastKnownDistance;

		/// <summary>
		/// The most recent bearing to the waypoint relative to the current course over ground of the vehicle. The value is
		/// either the relative degrees from the vehicle's course over ground or null (unknown). No adjustments have been made to
		/// indicate left or right of the course over grounnd.
		/// </summary>
		private Double? _lastKnownRelativeBearing;

		/// <summary>
		/// The pertinent vehicle navigation information between its present location and the waypoint. If not navigating, the value
		/// is null.
		/// </summary>
		private NavigationInfo _navigationInfo;

		/// <summary>
		/// A threshold for which GPS speeds are considered to be slow enough to warrant the use of the compass for calculating
		/// direction.
		/// </summary>
		private Speed? _navigationSpeedThreshold;

		/// <summary>
		/// The vehicle's previous position before the current one or null (unknown).
		/// </summary>
		private GnssPosition _previousPosition;

		/// <summary>
		/// A threshold in meters within the waypoint for which the waypoint should be reached.
		/// </summary>
		private GeoDistance? _waypointDistanceThreshold;

		/// <summary>
		/// Initializes a new instance of the <see cref="Navigator" /> class with the specified <see cref="IGnssDevice" /> and the
		/// compass with the specified initial location of the fixed point (waypoint).
		/// </summary>
		/// <param name="gnssDevice">The GPS device for navigation.</param>
		/// <param name="compass">The compass navigation.</param>
		/// <param name="navigationProvider">The navigation provider for determining the destination.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when <paramref name="gnssDevice" /> is null or thrown when <paramref name="navigationProvider" /> is null.
		/// </exception>
		public Navigator(IGnssDevice gnssDevice, ICompass compass, INavigationProvider navigationProvider)
		{
			// The GNSS device and provider are required, but a null compass is allowed:
			// UpdateLastKnownCourse checks it before reading a heading, so on a slow fix with no
			// compass the course average is left unchanged.
			if (null == gnssDevice) throw new ArgumentNullException("gnssDevice");
			if (null == navigationProvider) throw new ArgumentNullException("navigationProvider");

			_gnssDevice = gnssDevice;
			_compass = compass;
			_navigationProvider = navigationProvider;
			// All three averages are built with the argument 3 and are never reset, so samples
			// taken toward an earlier waypoint still count after an advance.
			_courseAverage = new AngularMovingAverage(3);
			_bearingAverage = new AngularMovingAverage(3);
			_distanceAverage = new MovingAverage(3);

			// The starting target is read once here. Waypoint only changes inside AdvanceWaypoint,
			// so a navigator built while the provider has no waypoint keeps a null target.
			Waypoint = navigationProvider.CurrentWaypoint;

			// Subscribe to GNSS events
			_gnssDevice.GnssPositionReceived +=
					WhenGnssPositionChanges;
			// Handlers are attached last, after every field they read has been assigned, so an
			// event cannot find the averages or provider unset.
			_gnssDevice.GnssPositionStatusChanged +=
					WhenGnssPositionStatusChanges;
			_gnssDevice.GnssFixQualityChanged +=
					WhenGnssFixQualityChanges;
		}

		/// <summary>
		/// Occurs when the vehicle's navigation information to its current waypoint changes.
		/// </summary>
		public event EventHandler<NavigationInfoChangedEventArgs> NavigationInfoChanged;

		/// <summary>
		/// Occurs when the vehicle has arrived at its waypoint.
		/// </summary>
		public event EventHandler<WaypontArrivalEventArgs> WaypointArrival;

		/// <summary>
		/// Gets the zero-based position of the current destination waypoint. Returns -1 if not navigating.
		/// </summary>
		public Int32 CurrentWaypointNumber
		{
			// This is delegated to the provider, so inside a WaypointArrival handler it already
			// shows the index after MoveToNextWaypoint.
			get { return _navigationProvider.CurrentWaypointNumber; }
		}

		/// <summary>
		/// Gets a value indicating whether or not navigation for all waypoints is complete (the vehicle is no longer navigating).
		/// </summary>
		public Boolean NavigationComplete { get; private set; }

		/// <summary>
		/// The pertinent vehicle navigation information between its present location and the waypoint. If not navigating, the value
		/// is null. The object is thread-safe.
		/// </summary>
		public NavigationInfo NavigationInfo
		{
			get
			{
				// The lock only orders reads and writes of the reference, so a reader on another
				// thread sees either the old instance or the new one. The instance returned is the
				// one that was stored.
				lock (_infoLock) return _navigationInfo;
			}

			private set
			{
				// Writers are the position, fix-quality and status handlers and AdvanceWaypoint.
				// Each replaces the whole object rather than changing it.
				lock (_infoLock) _navigationInfo = value;
			}
		}

		/// <summary>
		/// Gets or sets the speed threshold above which GPS measurements are used to calculate the distance, course and
		/// relative bearing of the vehicle
		/// to its target waypoint.
		/// </summary>
		/// <value>The navigation speed threshold.</value>
		/// <exception cref="System.ArgumentException">Thrown when the value is negative.</exception>
		public Speed? NavigationSpeedThreshold
		{
			get { return _navigationSpeedThreshold; }

			set
			{
				// Null is accepted and makes UpdateNavigationInfo fall back to new Speed(0.3).
				// Zero is allowed, and then any fix with a positive reported speed takes the GPS
				// course branch.
				if (value != null)
				{
					if (value.Value.MetersPerSecond < 0)
					{
						throw new ArgumentException("The navigation speed threshold cannot be negative.");
					}
				}

				_navigationSpeedThreshold = value;
			}
		}

		/// <summary>
		/// Gets the total number of waypoints in this navigation.
		/// </summary>
		public Int32 TotalWaypoints
		{
			get { return _navigationProvider.TotalWaypoints; }
		}

		/// <summary>
		/// Gets the destination waypoint.
		/// </summary>
		/// <value>The navigation waypoint.</value>
		public Point3D Waypoint { get; private set; }

		/// <summary>
		/// Gets or sets a threshold in meters within the waypoint for which the waypoint should be reached.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown when the value is negative.</exception>
		public GeoDistance? WaypointDistanceThreshold
		{
			get { return _waypointDistanceThreshold; }

			set
			{
				// Null makes UpdateNavigationToWaypoint fall back to new GeoDistance(1). With
				// zero, arrival needs an adjusted distance of exactly zero or a path whose closest
				// approach is exactly zero.
				if (value != null)
				{
					if (value.Value.Meters < 0)
					{
						throw new ArgumentException("The waypoint distance threshold cannot be negative.");
					}
				}

				_waypointDistanceThreshold = value;
			}
		}

		/// <summary>
		/// Releases all resources used by this <see cref="Navigator" />.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the unmanaged resources used by this <see cref="Navigator" /> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// True to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(Boolean disposing)
		{
			// Only managed cleanup is done. The device handlers are detached so the device stops
			// calling into this instance, and the provider is disposed here, so the navigator owns
			// it after construction.
			if (disposing)
			{
				if (_gnssDevice != null)
				{
					_gnssDevice.GnssPositionReceived -=
							WhenGnssPositionChanges;
					_gnssDevice.GnssPositionStatusChanged -=
							WhenGnssPositionStatusChanges;
					_gnssDevice.GnssFixQualityChanged -=
							WhenGnssFixQualityChanges;
				}

				if (_navigationProvider != null)
				{
					_navigationProvider.Dispose();
				}
			}
		}

		/// <summary>
		/// Signals the <see cref="NavigationInfoChanged" /> event with the specified <see cref="NavigationInfoChangedEventArgs" />.
		/// </summary>
		/// <param name="args">The <see cref="NavigationInfoChangedEventArgs" /> to use with the event.</param>
		protected virtual void RaiseNavigationInfoChanged(NavigationInfoChangedEventArgs args)
		{
			// The delegate is copied to a local first, so an unsubscribe between the null check
			// and the call cannot cause a null invocation.
			var h = NavigationInfoChanged;

			if (h != null)
			{
				h(this, args);
			}
		}

		/// <summary>
		/// Signals the <see cref="WaypointArrival" /> event for when the vehicle has arrived at its waypoint with the specified per
		/// the <see cref="WaypontArrivalEventArgs" />.
		/// </summary>
		/// <param name="args">The <see cref="WaypontArrivalEventArgs" /> to use with the event.</param>
		protected virtual void RaiseWaypointArrival(WaypontArrivalEventArgs args)
		{
			// Handlers run synchronously on whatever thread delivered the GNSS event that led to
			// the arrival.
			var h = WaypointArrival;

			if (h != null)
			{
				h(this, args);
			}
		}

		/// <summary>
		/// Advances to the next waypoint (if applicable) or treats the waypoint given as the final destination for the navigation.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="waypoint">The waypoint given.</param>
		private void AdvanceWaypoint(GnssPosition currentPosition, Point3D waypoint)
		{
			// Read the next waypoint if there is one.
			if (_navigationProvider.MoveToNextWaypoint())
			{
				// Waypoint is replaced before the event is raised, so the args carry both the
				// reached point and the new target.
				Waypoint = _navigationProvider.CurrentWaypoint;
				// Arrival handlers run before info for the new target is computed, so
				// NavigationInfo read inside them still describes the old leg. The nested
				// UpdateNavigationToWaypoint then tests the same fix against the new target, which
				// can advance through several close waypoints on one fix.
				RaiseWaypointArrival(new WaypontArrivalEventArgs(waypoint, Waypoint, TotalWaypoints, CurrentWaypointNumber));

				// Update the navigation info based on the new waypoint.
				UpdateNavigationToWaypoint(currentPosition, Waypoint);
			}
			else
			{
				// The vehicle is no longer navigating since it's at its last waypoint.
				// Store the last info.
				NavigationInfo = new NavigationInfo(_lastKnownCourse, _lastKnownRelativeBearing, _lastKnownDistance)
				{
						CourseOverGroundAverage = _courseAverage,
						BearingToWaypointAverage = _bearingAverage,
						CurrentPosition = currentPosition,
						PreviousPosition = _previousPosition,
						LastCalculatedBearingToWaypoint = _lastCalculatedBearing,
						LastCalculatedCourse = _lastCalculatedCourse,
						InWaypointThreshold = true
				};

				// Raise navigation events.
				RaiseWaypointArrival(new WaypontArrivalEventArgs(waypoint, waypoint, 0, 0));
				// On the last waypoint, the arrival args give the same point as both reached and
				// next, with zero counts. The stored info is forced InWaypointThreshold true even
				// when arrival came from the crossing test at a larger distance.
				RaiseNavigationInfoChanged(new NavigationInfoChangedEventArgs(NavigationInfo));

				// Later fixes still run UpdateNavigationToWaypoint against this final waypoint.
				// They skip both arrival checks because NavigationComplete is set, so they only
				// publish ordinary updates.
				_previousPosition = currentPosition;
				// Nothing clears this flag, so a finished navigator stays finished for its
				// lifetime.
				NavigationComplete = true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the vehicle's course intersects.
		/// </summary>
		/// <param name="previousPosition">The previous position.</param>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="waypoint">The waypoint given.</param>
		/// <param name="toleranceRadius">The tolerance radius.</param>
		private Boolean CourseIntersects(GnssPosition previousPosition, GnssPosition currentPosition, Point3D waypoint,
																	GeoDistance toleranceRadius)
		{
			GeoDistance shortestDistance;

			// When both fixes compare equal, the path has no direction, so the test reduces to the
			// plain distance from that fix to the waypoint.
			if (previousPosition == currentPosition)
			{
				// If the course has no direction.
				shortestDistance = GreatCircle.GetDistance(previousPosition, waypoint);
			}
			else
			{
				// Example: the waypoint is 100 m from the previous fix at bearing 90, and the
				// vehicle moved 120 m at bearing 100. Then t is 10 degrees and r = 100 / cos 10° ≈
				// 101.5 m. Because 120 ≥ 101.5 the test goes on, and the shortest distance is 100
				// × sin 10° ≈ 17.4 m, which counts only if the tolerance is at least that.
				var initialCourse = GreatCircle.GetBearing(previousPosition, waypoint);
				// The bearing difference is not wrapped to ±180. That does not change the result,
				// because only the sine and cosine of it are used, and both repeat every
				// 360 degrees.
				var ccourse = GreatCircle.GetBearing(previousPosition, currentPosition);
				// As t nears 90 degrees, cos t nears zero and r grows without bound, so a path
				// heading across the waypoint's bearing returns false unless it covered that whole
				// extrapolated distance.
				var travelDistance = GreatCircle.GetDistance(previousPosition, currentPosition);

				// Compute the directional course difference from the waypoint and the current course.
				var t = (ccourse - initialCourse);

				// Convert to radians
				t *= Math.PI / 180;

				// A vehicle moving away from the waypoint (more than 90 degrees off it) cannot reach it.
				if (Math.Cos(t) <= 0) return false;

				// Compute the initial distance to the waypoint.
				var d = GreatCircle.GetDistance(previousPosition, waypoint);

				// Extrapolate the distance that the current course will hit the defined waypoint if the course
				// continues through the goal
				var r = Math.Abs(d.Meters / Math.Cos(t));

				// If the distance of the extrapolated radius of the course is smaller than the distance traveled,
				// then the course did not intersect.
				if (travelDistance.Meters < r) return false;

				// Compute the shortest distance that the current course would have passed to the point, if it continued through the
				// waypoint.
				shortestDistance = new GeoDistance(Math.Abs(d.Meters * Math.Sin(t)));
			}

			// The vehicle's course only hits the waypoint region if the shortes distance is within the waypoint radius.
			return shortestDistance <= toleranceRadius;
		}

		/// <summary>
		/// Updates the <see cref="_lastKnownCourse" /> either by using the compass or GPS position.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="useCompass">True to use the compass; false if to use the GPS position.</param>
		private void UpdateLastKnownCourse(GnssPosition currentPosition, Boolean useCompass)
		{
			// Either branch may add no sample: there may be no compass heading, or no previous
			// fix. The average is then read unchanged, so the course keeps what earlier samples
			// gave.
			if (useCompass)
			{
				// Use the compass
				if (null != _compass && _compass.BestHeading != null)
				{
					// Compass headings go only into the running average, so _lastCalculatedCourse
					// keeps the last GPS-derived value.
					_courseAverage.AddAngle(_compass.BestHeading.Value);
				}
			}
			else
			{
				// Use the GPS
				if (_previousPosition != null)
				{
					// This needs two consecutive valid fixes. It is skipped after start and after
					// any invalid fix or missing waypoint, because those paths set
					// _previousPosition to null.
					_lastCalculatedCourse = GreatCircle.GetBearing(_previousPosition, currentPosition);

					_courseAverage.AddAngle(_lastCalculatedCourse.Value);
				}
			}

			// GPS and compass samples share one average, so after a speed change the course blends
			// both sources until older samples are replaced.
			_lastKnownCourse = _courseAverage.Average;
		}

		/// <summary>
		/// Updates the <see cref="_lastKnownDistance" />.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="waypoint">The waypoint given.</param>
		/// <param name="useAveraging">True to average the distance; false to use the latest distance.</param>
		private void UpdateLastKnownDistance(GnssPosition currentPosition, Point3D waypoint, Boolean useAveraging)
		{
			// Compute the distance
			var distance = GreatCircle.GetDistance(currentPosition, waypoint);

			// Adjust the distance to account for the error (a position without accuracy has none)
			if (currentPosition.Accuracy?.EstimatedHorizontalError != null)
			{
				// The estimated horizontal error is a distance in meters
				distance.Meters -= currentPosition.Accuracy.EstimatedHorizontalError.Value;

				// Ensure no negative value (contradiction of vehicle being closer or farther away)
				if (distance.Meters < 0) distance.Meters = 0;
			}

			// Add the value (be sure to add at least one value
			_distanceAverage.AddValue(distance.Meters);
			while (_distanceAverage.Average == null) _distanceAverage.AddValue(distance.Meters);

			// Update the last known distance
			_lastKnownDistance = useAveraging ? new GeoDistance(_distanceAverage.Average.Value) : distance;
		}

		/// <summary>
		/// Updates the relative bearing to the waypoint of the vehicle.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="waypoint">The waypoint.</param>
		private void UpdateLastKnownRelativeBearing(GnssPosition currentPosition, Point3D waypoint)
		{
			// Computer the bearing and add it to the moving average sample.
			_lastCalculatedBearing = GreatCircle.GetBearing(currentPosition, waypoint);
			// The bearing is smoothed before use, and the course is already an average. Example:
			// an averaged bearing of 30 and course of 350 give -320, and adding 360 once gives 40,
			// meaning 40 degrees clockwise of the course. The result always lands in [0, 360). If
			// either average is null, the previous relative bearing is kept.
			_bearingAverage.AddAngle(_lastCalculatedBearing.Value);

			// Use the current course to determine what the relative bearing is to the target.
			if (_bearingAverage.Average != null && _lastKnownCourse != null)
			{
				// Compute the bearing relative to the vehicle's course over ground.
				// Do not fear that the course is 360 degrees around due to the bearing being a whole number between 1 and 360. Since
				// both are relative to due north, there will be always be a bearing.
				_lastKnownRelativeBearing = _bearingAverage.Average - _lastKnownCourse;

				// If the result is negative, then the course relative to the waypoint is in a direction to the left of the vehicle (>
				// -180). So add 360 to correct the value.
				while (_lastKnownRelativeBearing < 0 && _lastKnownRelativeBearing != null)
					_lastKnownRelativeBearing += 360;

				// If the result is now greater than 360, then the course is in a direction to the right of the vehicle's bearing.
				while (_lastKnownRelativeBearing >= 360 && _lastKnownRelativeBearing != null)
					_lastKnownRelativeBearing -= 360;
			}
		}

		/// <summary>
		/// Updates the <see cref="_navigationInfo" /> with the current position of the vehicle to the waypoint.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="waypoint">The waypoint given.</param>
		private void UpdateNavigationInfo(GnssPosition currentPosition, Point3D waypoint)
		{
			// Determine what value to use for the navigation speed threshold
			var navigationSpeedThreshold = NavigationSpeedThreshold ?? new Speed(0.3);

			// If the vehicle is traveling faster than the threshold value, use its speed/course distance to the waypoint (more
			// accurate than compass).
			if (currentPosition.Speed != null && currentPosition.Speed > navigationSpeedThreshold)
			{
				// Find the most recent course, bearing, and distance.
				UpdateLastKnownCourse(currentPosition, false);
				// Both branches pass false, so _lastKnownDistance is the error-adjusted distance
				// for this fix and the arrival test uses it directly. The distance average is
				// still fed on every call.
				UpdateLastKnownDistance(currentPosition, waypoint, false);
			}
			else
			{
				// If no GnssPosition data is available to calculate our course, then attempt to use the compass. If
				// no compass is avaialble, then we're SOL.
				UpdateLastKnownCourse(currentPosition, true);
				// This branch runs at or below the threshold, and also when the fix reports no
				// speed at all. In those cases the bearing between two close fixes would be mostly
				// position jitter, so the compass is used.
				UpdateLastKnownDistance(currentPosition, waypoint, false);
			}

			// Find the bearing relative to the vehicle's course and the waypoint.
			UpdateLastKnownRelativeBearing(currentPosition, waypoint);
		}

		/// <summary>
		/// Update the navigation information to match the given waypoint.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="waypoint">The waypoint given.</param>
		private void UpdateNavigationToWaypoint(GnssPosition currentPosition, Point3D waypoint)
		{
			// Call the common projection library to find the course, bearing and distance of the 
			// vehicle to its waypoint.
			UpdateNavigationInfo(currentPosition, waypoint);

			// Determine what value to use for the waypoint distance threshold.
			var waypointDistanceThreshold = WaypointDistanceThreshold ?? new GeoDistance(1);

			// If the vehicle is within the defined waypoint radius to the waypoint, then advance to the next waypoint.
			if (!NavigationComplete && (_lastKnownDistance.HasValue) && _lastKnownDistance <= waypointDistanceThreshold)
			{
				// Distance arrival is tested first. With the default threshold of 1 m, an adjusted
				// distance of 0.8 m advances here without the crossing test. The return skips
				// publishing and leaves _previousPosition to be set by AdvanceWaypoint or its
				// nested call.
				AdvanceWaypoint(currentPosition, waypoint);
				return;
			}

			// Compare the current position to the previous position.  Determine course to the waypoint.  Determine if the course
			// path
			// around the center of the circle of radius r around the waypoint to solve for intersection with the waypoint.
			if (!NavigationComplete && (_previousPosition != null) && CourseIntersects(_previousPosition, currentPosition, waypoint,
																																								waypointDistanceThreshold))
			{
				// The crossing test catches a vehicle that passed the waypoint between two fixes
				// without ever reporting a distance inside the threshold. It needs a previous fix,
				// so it never runs on the first fix after start or after an invalid fix.
				AdvanceWaypoint(currentPosition, waypoint);
				return;
			}

			// Create a new NavigationInfo 
			NavigationInfo = new NavigationInfo(_lastKnownCourse, _lastKnownRelativeBearing, _lastKnownDistance)
			{
					CourseOverGroundAverage = _courseAverage,
					BearingToWaypointAverage = _bearingAverage,
					CurrentPosition = currentPosition,
					PreviousPosition = _previousPosition,
					LastCalculatedBearingToWaypoint = _lastCalculatedBearing,
					LastCalculatedCourse = _lastCalculatedCourse,
					InWaypointThreshold = _lastKnownDistance.HasValue && _lastKnownDistance <= waypointDistanceThreshold
			};

			// Signal the event for NavigationInfoChanged
			RaiseNavigationInfoChanged(new NavigationInfoChangedEventArgs(NavigationInfo));

			// Store the current position as the previous position.
			_previousPosition = currentPosition;
		}

		/// <summary>
		/// Handles the change of the fix quality returned from the GPS unit.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="GnssFixQualityChangedEventArgs" /> instance containing the event data.</param>
		private void WhenGnssFixQualityChanges(object sender, GnssFixQualityChangedEventArgs e)
		{
			// Only the published info is cleared; no event is raised. The averages, last-known
			// values and _previousPosition are kept, so the next valid fix carries on from them.
			if (e.FixQuality == FixQuality.Invalid)
				NavigationInfo = null;
		}

		/// <summary>
		/// Handles the change of the GPS position.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="GnssPositionReceivedEventArgs" /> containing the event data.</param>
		private void WhenGnssPositionChanges(object sender, GnssPositionReceivedEventArgs e)
		{
			// The target is copied into a local and passed down, so AdvanceWaypoint can still name
			// the reached point in its arrival args after Waypoint moves on.
			var waypoint = Waypoint;
			var currentPosition = e.Position;

			// If bad position data, store and forward the data.
			if (currentPosition.FixQuality == FixQuality.Invalid || currentPosition.FixType == FixType.NotAvailable)
			{
				// Store the posiiton information.
				NavigationInfo = new NavigationInfo(_lastKnownCourse, null, _lastKnownDistance)
				{
						CourseOverGroundAverage = _courseAverage,
						BearingToWaypointAverage = _bearingAverage,
						CurrentPosition = currentPosition,
						PreviousPosition = _previousPosition,
						LastCalculatedBearingToWaypoint = _lastCalculatedBearing,
						LastCalculatedCourse = _lastCalculatedCourse
				};

				// An invalid or unavailable fix is still published. The relative bearing is
				// blanked, but course and distance are carried over.
				RaiseNavigationInfoChanged(new NavigationInfoChangedEventArgs(NavigationInfo));

				// Yank the previous position.
				_previousPosition = null;
				// Clearing _previousPosition before returning means no course sample or crossing
				// test spans the gap. The next valid fix is treated like a first fix.
				return;
			}

			// If the waypoint is not set, the position is invalid, or the GNSS device is not giving valid data, then notify of such.
			// Also notify client code of any change in position.
			if ((waypoint == null) || (currentPosition.FixQuality == FixQuality.Invalid) ||
					(currentPosition.FixType == FixType.NotAvailable))
			{
				// Store the posiiton information.
				NavigationInfo = new NavigationInfo(_lastKnownCourse, null, _lastKnownDistance)
				{
						CourseOverGroundAverage = _courseAverage,
						BearingToWaypointAverage = _bearingAverage,
						CurrentPosition = currentPosition,
						PreviousPosition = _previousPosition,
						LastCalculatedBearingToWaypoint = _lastCalculatedBearing,
						LastCalculatedCourse = _lastCalculatedCourse
				};

				// When Waypoint is null, each fix is published without a bearing and the previous
				// position is cleared. Since this path never reaches AdvanceWaypoint, a navigator
				// without a waypoint stays here for every fix.
				RaiseNavigationInfoChanged(new NavigationInfoChangedEventArgs(NavigationInfo));

				// Yank the previous position.
				_previousPosition = null;
			}
			else
			{
				// Process it!
				UpdateNavigationToWaypoint(currentPosition, waypoint);
			}
		}

		/// <summary>
		/// Handles the change of the GPS status.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="GnssPositionStatusChangedEventArgs" /> containing the event data.</param>
		private void WhenGnssPositionStatusChanges(object sender, GnssPositionStatusChangedEventArgs e)
		{
			// If the status has changed to something other than Ready, then inform code that we may no longer be able to process
			// position
			// information reliably.
			if (e.Status != GnssPositionStatus.Ready)
			{
				// Store the posiiton information.
				NavigationInfo = new NavigationInfo(_lastKnownCourse, null, _lastKnownDistance)
				{
						CourseOverGroundAverage = _courseAverage,
						BearingToWaypointAverage = _bearingAverage,
						CurrentPosition = null,
						PreviousPosition = _previousPosition,
						LastCalculatedBearingToWaypoint = _lastCalculatedBearing,
						LastCalculatedCourse = _lastCalculatedCourse
				};
			}
		}
	}
}
