using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GnssNav.Core.Data
{
	public class PositionStreamProvider : IPositionStreamProvider
	{
		/// <summary>
		/// Creates a navigation coordinate stream.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="positionStream">The output parameter for the stream.</param>
		/// <returns><c>true</c> if the file was newly created, <c>false</c> if it already existed.</returns>
		public bool CreateStream(string filePath, out IPositionStream positionStream)
		{
			WaypointDatabase db;
			bool retval = WaypointDatabase.OpenOrCreate(filePath, out db);
			positionStream = db;
			return retval;
		}
	}
}
