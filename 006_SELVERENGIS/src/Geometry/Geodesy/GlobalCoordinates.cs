using System;
using System.Text;

namespace SELVEREN.GIS.Geometry.Geodesy
{
    /// <summary>
    /// Class that stores a set of coordinates in Latitude/Longitude.
    /// </summary>
    [Serializable()]
    public struct GlobalCoordinates : IComparable<GlobalCoordinates>
    {
        private Angle mLatitude;
        private Angle mLongitude;

        /// <summary>
        /// Create coordinates from latitude and longitude angles.
        /// There are multiple equivalent representations of a point.  The constructor
        /// will normalize the latitude into the range -90 to +90 degrees, and longitude
        /// into the range -180 to +180 degrees.  In other words, this constructor can
        /// accept northing and easting values which are out of range, but the resulting
        /// GlobalCoordinates will be normalized.  When the latitude crosses a pole, the longitude
        /// will be modified by 180 degrees.
        /// </summary>
        /// <param name="latitude">Latitude angle.</param>
        /// <param name="longitude">Longitude angle.</param>
        public GlobalCoordinates(Angle latitude, Angle longitude)
        {
            mLatitude = latitude;
            mLongitude = longitude;

            Canonicalize();
        }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public Angle Latitude
        {
            get
            {
                return mLatitude;
            }
            set
            {
                mLatitude = value;
                Canonicalize();
            }
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public Angle Longitude
        {
            get
            {
                return mLongitude;
            }
            set
            {
                mLongitude = value;
                Canonicalize();
            }
        }

        /// <summary>
        /// Compare to another Global Coordinate.
        /// </summary>
        /// <param name="other">Coordinate to compare to.</param>
        /// <returns>
        /// Returns positive integer if this coordinate is to the north-east of the other,
        /// negative integer if this coordinate is to the south-west of the other coordinate,
        /// and 0 if the two are equal (due north or due east both qualifies as positive).
        /// </returns>
        public int CompareTo(GlobalCoordinates other)
        {
            if (mLongitude < other.mLongitude) return -1;
            if (mLongitude > other.mLongitude) return 1;
            if (mLatitude < other.mLatitude) return -1;
            if (mLatitude > other.mLatitude) return 1;
            return 0;
        }

        private void Canonicalize()
        {
            double lat = mLatitude.Degrees;
            double lon = mLongitude.Degrees;

            // normalize latitude within -180 to 180
            lat = (lat + 180.0) % 360.0;
            if (lat < 0.0)
                lat += 360.0;
            lat -= 180.0;

            if (lat > 90.0)
            {
                // normalize latitude within -90 to 90
                lat = 180.0 - lat;
                lon += 180;
            }
            else if (lat < -90.0)
            {
                // normalize latitude within -90 to 90
                lat = -180.0 - lat;
                lon += 180;
            }

            // normalize longitude within -180 to 180
            lon = (lon + 180.0) % 360.0;
            if (lon <= 0.0)
                lon += 360.0;
            lon -= 180.0;

            mLatitude = new Angle(lat);
            mLongitude = new Angle(lon);
        }

        /// <summary>
        /// Calculates the hash code for the Global Coordinate.
        /// </summary>
        /// <returns>Hash code.</returns>
        /// <remarks>
        /// Should part of every C# structure as per the Microsoft .NET general
        /// development guidelines for performance.
        ///
        /// For more information, see pages 43 to 45 of:
        ///
        /// Cwalina, Krzysztof, and Abrams, Brad.
        /// Framework Design Guidelines: Conventions, idioms, and patterns for
        /// reusable .NET libraries.
        /// Addison-Wesley, 1st edition, 2006.
        /// </remarks>
        public override int GetHashCode()
        {
            return mLongitude.GetHashCode() * (mLatitude.GetHashCode() + 1021) * 1000033;
        }

        /// <summary>
        /// Calculates the equality between this instance and another object.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True if both objects are equal, otherwise false.</returns>
        /// <remarks>
        /// Should part of every C# structure as per the Microsoft .NET general
        /// development guidelines for performance.
        ///
        /// For more information, see pages 43 to 45 of:
        ///
        /// Cwalina, Krzysztof, and Abrams, Brad.
        /// Framework Design Guidelines: Conventions, idioms, and patterns for
        /// reusable .NET libraries.
        /// Addison-Wesley, 1st edition, 2006.
        /// </remarks>
        public override bool Equals(object obj)
        {
            if (!(obj is GlobalCoordinates))
                return false;

            GlobalCoordinates other = (GlobalCoordinates)obj;

            return mLongitude == other.mLongitude && mLatitude == other.mLatitude;
        }

        /// <summary>
        /// Display a printable string of the coordinates.
        /// </summary>
        /// <returns>Printable string.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(mLatitude.Abs());
            sb.Append(mLatitude >= Angle.Zero ? 'N' : 'S');
            sb.Append(';');
            sb.Append(mLongitude.Abs());
            sb.Append(mLongitude >= Angle.Zero ? 'E' : 'W');
            sb.Append(';');
            return sb.ToString();
        }
    }
}
