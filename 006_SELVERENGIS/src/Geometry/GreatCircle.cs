namespace SELVEREN.GIS.Geometry
{
    using System;

    using SELVEREN.GIS.Geometry.Geodesy;
    using SELVEREN.GIS.Positioning;
    using SELVEREN.GIS.Units;

    /// <summary>
    /// Represents a great circle.
    /// </summary>
    public static class GreatCircle
    {
        #region Constants

        /// <summary>
        /// The equatorial radius of the WGS-84 ellipsoid.
        /// </summary>
        public const double EarthRadius = 6378137;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the bearing between two geographic points.
        /// </summary>
        /// <param name="source">
        /// The first <see cref="Point2D"/>.
        /// </param>
        /// <param name="destination">
        /// The second <see cref="Point2D"/>.
        /// </param>
        /// <returns>
        /// The angle of the bearing between the points.
        /// </returns>
        public static double GetBearing(Point2D source, Point2D destination)
        {
            var latA = source.Y.ToRadians();
            var longA = source.X.ToRadians();
            var latB = destination.Y.ToRadians();
            var longB = destination.X.ToRadians();

            var longDiff = longB - longA;

            var y = Math.Sin(longDiff) * Math.Cos(latB);
            var x = (Math.Cos(latA) * Math.Sin(latB)) - (Math.Sin(latA) * Math.Cos(latB) * Math.Cos(longDiff));
            var bearing = Math.Atan2(y, x).ToDegrees();

            if (bearing < 0)
            {
                bearing += 360;
            }

            return bearing;
        }

        /// <summary>
        /// Gets the destination point given an azimuth and distance.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="bearing">
        /// The bearing.
        /// </param>
        /// <param name="meterDistance">
        /// The meter distance.
        /// </param>
        /// <returns>
        /// The <see cref="Point2D"/> that contains the new latitude and longitude.
        /// </returns>
        public static Point2D GetDestinationCoordinateGeodesic(Point2D source, double bearing, double meterDistance)
        {
            GlobalCoordinates destination = GeodeticCalculator.CalculateEndingGlobalCoordinates(Ellipsoid.WGS84, source.ToGlobalCoordinates(), new Angle(bearing), meterDistance);
            Angle lonTemp = destination.Longitude;
            return new Point2D(lonTemp.Degrees, destination.Latitude.Degrees);
        }

        /// <summary>
        /// Gets the destination point given an azimuth and distance.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="bearing">
        /// The bearing.
        /// </param>
        /// <param name="meterDistance">
        /// The meter distance.
        /// </param>
        /// <returns>
        /// The <see cref="GnssPosition"/> that contains the new latitude and longitude.
        /// </returns>
        public static GnssPosition GetDestinationCoordinate(Point2D source, double bearing, double meterDistance)
        {
            // Convert to radians.
            var latA = source.Y.ToRadians();
            var longA = source.X.ToRadians();
            var brng = bearing.ToRadians();

            // Angle traveled.
            var angle = meterDistance / EarthRadius;

            // New lat is asin(sin(lat1) * cos(d).
            var lat2 = Math.Asin((Math.Sin(latA) * Math.Cos(angle)) + (Math.Cos(latA) * Math.Sin(angle) * Math.Cos(brng)));

            // New long is long0 + atan2(sin(brng).sin(angle).cos(lat1), cos(angle) – sin(lat1).sin(lat 2) 
            var y = Math.Sin(brng) * Math.Sin(angle) * Math.Cos(latA);
            var x = Math.Cos(angle) - (Math.Sin(latA) * Math.Sin(lat2));
            // Normalised to [-180, 180), so 179.9 and one degree east give -179.1.
            var long2 = ((longA + Math.Atan2(y, x) + (3 * Math.PI)) % (2 * Math.PI)) - Math.PI;

            var sourcePosition = source as GnssPosition;

            if (sourcePosition != null)
            {
                var copy = new GnssPosition(sourcePosition)
                               {
                                   Latitude = lat2.ToDegrees(),
                                   Longitude = long2.ToDegrees(),
                                   TimeStamp = DateTime.UtcNow,
                                   TrueHeading = sourcePosition.TrueHeading,
                                   Speed = sourcePosition.Speed,
                                   ReceiveTime = sourcePosition.ReceiveTime,
                               };

                return copy;
            }
            else
            {
                var source3D = source as Point3D;
                return new GnssPosition(DateTime.UtcNow, lat2.ToDegrees(), long2.ToDegrees(), source3D == null ? 0 : source3D.Z);
            }
        }

        /// <summary>
        /// Gets the geographic distance between two points.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="Point2D"/>.
        /// </param>
        /// <param name="destination">
        /// The destination <see cref="Point2D"/>.
        /// </param>
        /// <returns>
        /// The <see cref="GeoDistance"/> object representing the distance.
        /// </returns>
        public static GeoDistance GetDistance(Point2D source, Point2D destination)
        {
            var lat1 = source.Y.ToRadians();
            var lat2 = destination.Y.ToRadians();
            var diffLat = Math.Abs(destination.Y - source.Y).ToRadians();
            var diffLong = Math.Abs(destination.X - source.X).ToRadians();

            double a = Math.Pow(Math.Sin(diffLat / 2), 2) + (Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(diffLong / 2), 2));
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return new GeoDistance(c * EarthRadius);
        }

        /// <summary>
        /// Gets the distance between two <see cref="Point2D"/>.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="Point3D"/>.
        /// </param>
        /// <param name="destination">
        /// The destination <see cref="Point3D"/>.
        /// </param>
        /// <returns>
        /// The <see cref="GeoDistance"/> object representing the distance.
        /// </returns>
        public static GeoDistance GetDistance3D(Point3D source, Point3D destination)
        {
            var gc = GeodeticCalculator.CalculateGeodeticMeasurement(
                Ellipsoid.WGS84, 
                source.ToGlobalPosition(),
                destination.ToGlobalPosition());

            return new GeoDistance(gc.PointToPointDistance);
        }

        /// <summary>
        /// Converts the specified <see cref="Point3D"/> to a <see cref="GlobalCoordinates"/> and Height value tuple.
        /// </summary>
        /// <param name="point">
        /// The <see cref="Point3D"/> to convert.
        /// </param>
        /// <returns>
        /// The <see cref="GlobalPosition"/>.
        /// </returns>
        public static GlobalPosition ToGlobalPosition(this Point3D point)
        {
            return new GlobalPosition(ToGlobalCoordinates(point), point.Z);
        }

        /// <summary>
        /// Converts the specified <see cref="Point2D"/> to a <see cref="GlobalCoordinates"/>.
        /// </summary>
        /// <param name="point">
        /// The <see cref="Point2D"/> to convert.
        /// </param>
        /// <returns>
        /// The <see cref="GlobalCoordinates"/>.
        /// </returns>
        public static GlobalCoordinates ToGlobalCoordinates(this Point2D point)
        {
            return new GlobalCoordinates(new Angle(point.Y), new Angle(point.X));
        }

        /// <summary>
        /// Gets the cross track error.
        /// </summary>
        /// <param name="pointA">
        /// The point a.
        /// </param>
        /// <param name="pointB">
        /// The point b.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The <see cref="GeoDistance"/>.
        /// </returns>
        public static GeoDistance GetCrossTrackError(Point2D pointA, Point2D pointB, Point2D position)
        {
            GeoDistance distanceFrom = GetDistance(pointA, position);
            double bearingFrom = GetBearing(pointA, position);
            double bearing = GetBearing(pointA, pointB);
            double angle = bearing - bearingFrom;

            if (Math.Abs(Math.Abs(angle) - 180) < 0.001)
            {
                return new GeoDistance(0);
            }

            double angleRadians = angle.ToRadians();
            double distanceMeters = distanceFrom.Meters * Math.Sin(angleRadians);
            double normalizedAngle = NormalizeAngle(angle);
            if (normalizedAngle < 180)
            {
                distanceMeters = Math.Abs(distanceMeters) * -1;
            }
            else
            {
                distanceMeters = Math.Abs(distanceMeters);
            }

            return new GeoDistance(distanceMeters);
        }

        /// <summary>
        /// Converts a compass bearing to a cartesian angle.
        /// </summary>
        /// <param name="bearing">
        /// The bearing.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public static double BearingToCartesianAngle(double bearing)
        {
            double angle = (-bearing) + 90;
            angle = NormalizeAngle(angle);
            return angle;
        }

        /// <summary>
        /// Normalizes an angle to a range of [0, 360).
        /// </summary>
        /// <param name="angle">
        /// The angle.
        /// </param>
        /// <returns>
        /// The angle in a [0, 360) range once normalized.
        /// </returns>
        public static double NormalizeAngle(double angle)
        {
            if (angle < 0)
            {
                if (angle < -360)
                {
                    angle = angle % (-360) + 360;
                }
                else
                {
                    angle += 360;
                }
            }

            if (angle >= 360)
            {
                angle %= 360;
            }

            return angle;
        }
        #endregion
    }
}
