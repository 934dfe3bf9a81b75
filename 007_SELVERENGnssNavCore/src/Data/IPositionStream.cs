using System;
using System.Collections.Generic;
using SELVEREN.Common.Data;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.GnssNav.Core.Data
{
    /// <summary>
    /// A store only for GnssPositions. Expected to be very performant for adds
    /// and dequeue operations
    /// </summary>
    public interface IPositionStream : IEnumerable<GnssPosition>, IDisposable
    {
        int Count { get; }

        /// <summary>
        /// Insert a position at the end of the stream.
        /// </summary>
        /// <param name="position"></param>
        void Add(GnssPosition position);

        /// <summary>
        /// Inserts a list of positions at the end of the stream.
        /// </summary>
        /// <param name="positions"></param>
        void AddRange(IEnumerable<GnssPosition> positions);

        /// <summary>
        /// Inserts a list of positions at the end of the stream.
        /// </summary>
        /// <param name="positions"></param>
        void AddRange(params GnssPosition[] positions);

        /// <summary>
        /// Deletes all positions;
        /// </summary>
        void Delete();

        INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint); 

        /// <summary>
        /// Returns the first position.
        /// </summary>
        GnssPosition First { get; }

        /// <summary>
        /// returns the last position;
        /// </summary>
        GnssPosition Last { get; }

        /// <summary>
        /// Closes all open streams
        /// </summary>
        void Close();


        /// <summary>
        /// Changes access path when file is moved or renamed. 
        /// </summary>
        /// <param name="streamPath"></param>
        void SyncPath(string streamPath);

        /// <summary>
        /// For storing ALL kinds of associated data in a key-value format
        /// </summary>
        IKeyValueStore KeyValueStore { get; }
    }

    public interface IPositionStreamProvider
    {
        bool CreateStream(string filePath, out IPositionStream positionStream);
    }
}
