/*
 * Wraps a caller-supplied position stream and forwards storage, enumeration and closing to it.
 * Name, note, description, elapsed time and running statistics are kept in the stream's key-value
 * store, so a reopened stream restores them. Each Add or AddRange feeds positions through
 * AddCoordToStatistics into one shared TrackStatistics, and SetStatistics writes the results back
 * to the store that the Distance, Gain and altitude getters read. Static readers turn KML/KMZ
 * placemarks or CSV rows into tracks, each backed by its own stream in the cache folder, and a
 * file whose hash-named cache entry exists is reopened from that cache instead of parsed. Writers
 * emit a KML document with a track schema and shared style, or CSV rows where each track's first
 * row carries its details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SELVEREN.Common.Caching;
using SELVEREN.Common.Data;
using SELVEREN.Common.IO;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Positioning;
using SELVEREN.GIS.Units;
using SELVEREN.GnssNav.Core.Csv;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Dom.GX;
using SharpKml.Engine;
using Serializer = SharpKml.Base.Serializer;
using GxTrack = SharpKml.Dom.GX.Track;

namespace SELVEREN.GnssNav.Core.Data
{
    /// <summary>
    /// Every stream operation is delegated: Count, First, Last, enumeration, navigation, closing
    /// and deleting all go to the wrapped stream, so a Track holds no positions of its own and only
    /// adds statistics, details, custom data and file handling around it.
    /// </summary>
    public class Track : IPositionStream, IEnumerable<GnssPosition>, IGeoFeature
    {
        #region Consts
        public const int MaxKmlPositions = 1000;
        /// <summary>
        /// Row limit for quick opening of CSV files: QuickOpenFile reports LargeFile when it
        /// reaches row 301, and ReadMultiTrackFile stops once its row counter passes 300 while
        /// quickOpen is set.
        /// </summary>
        public const int QUICK_OPEN_SIZE = 300;
        private const int FLUSH_TIMEOUT = 1000;       
        /// <summary>
        /// Keys under which the computed statistics live in the stream's store; SetStatistics
        /// writes all of them and the matching getters read them, so a stream cached earlier
        /// reopens with its statistics only while these strings stay the same.
        /// </summary>
        private const string DistanceKey = "dist";
        private const string VerticalDistanceKey = "vertdist";
        private const string GainKey = "gain";
        private const string MinAltKey = "minalt";
        private const string MaxAltKey = "maxalt";        
        private const string StandardDeviationKey = "SDEHE";
        /// <summary>
        /// Keys for the editable details in the stream's store; StoreTrackInfo writes them and the
        /// constructor reads them back, so a Track built over an existing stream regains its name,
        /// description and note. NameKey shares its text with the KML field name NAME but the two
        /// are used independently.
        /// </summary>
        public const string NameKey = "name";
        private const string DescriptionKey = "desc";
        private const string NoteKey = "note";
        
        /// <summary>
        /// StoreTrackInfo also records the file path under PathKey and the elapsed time under
        /// ElapsedTimeKey as a nullable TimeSpan.
        /// </summary>
        private const string PathKey = "path";
        private const string ElapsedTimeKey = "eltime";
        #endregion

        /// <summary>
        /// Gets or sets the index of the next track id to be used when exporting to csv
        /// </summary>
        public static int TrackIndex { get; set; }

        /// <summary>
        /// Represents the schema name for the KML.
        /// </summary>
        private const string TRACK_SCHEMA_NAME = "TrackSchema";

        /// <summary>
        /// Represents the schema id for the KML.
        /// </summary>
        private const string TRACK_SCHEMA_ID = "TrackSchemaId";

        /// <summary>
        /// The name of the custom data for the track's name.
        /// </summary>
        private const string NAME = "name";

        /// <summary>
        /// The name of the custom data for the track's count.
        /// </summary>
        private const string COUNT = "count";

        /// <summary>
        /// The name of the custom data for the track's total distance.
        /// </summary>
        private const string TOTAL_DISTANCE = "totalDistance";

        /// <summary>
        /// The name of the custom data for the track's total time.
        /// </summary>
        private const string TOTAL_ELAPSED = "totalElapsed";

        /// <summary>
        /// The name of the custom data for the track's altitude change.
        /// </summary>
        private const string ALTITUDE_CHANGE = "altitudeChange";

        /// <summary>
        /// The name of the custom data for the track's notes.
        /// </summary>
        private const string NOTES = "note";

        /// <summary>
        /// The prefix for the track id.
        /// </summary>
        public const string TRACK_ID = "jsTrack";

        /// <summary>
        /// Performs saving and file path creation for this track; every Save and CreateFilepath
        /// overload forwards here, and its Saved event is hooked to WhenFeatureIsSaved in the
        /// constructor.
        /// </summary>
        private readonly GeoFeatureHelper<Track> _featureHelper;
        
        /// <summary>
        /// Cached track stats
        /// </summary>
        private TrackStatistics _statistics;
        /// <summary>
        /// Extra name/value pairs gathered from KML ExtendedData or from unrecognised CSV columns.
        /// Keys are unique and the first value for a key wins, because AddCustomData refuses
        /// duplicates; the writers emit them as untyped KML Data elements or into CSV columns with
        /// the same header text.
        /// </summary>
        private readonly Dictionary<string, string> _customData = new Dictionary<string, string>();
       
        #region PropertyCalcultors
        /// <summary>
        /// The cached track distance
        /// </summary>
        private double? _distance;

        /// <summary>
        /// The cached track vertical distance
        /// </summary>
        private double? _verticalDistance;

        /// <summary>
        /// The cached track gain
        /// </summary>
        private double? _gain;

        /// <summary>
        /// The cached track maximum altitude
        /// </summary>
        private double? _maxAlt;

        /// <summary>
        /// The cached track minimum altitude
        /// </summary>
        private double? _minAlt;

        /// <summary>
        /// The cached track's standard deviation
        /// </summary>
        private double? _sdEhe;
        /// <summary>
        /// Process-wide factory shared by every track; setting it changes how all reading methods
        /// here create their cache streams.
        /// </summary>
        private static IPositionStreamProvider _provider;
        #endregion

        /// <summary>
        /// The only storage of positions and of the key-value store; assigned once in the
        /// constructor and never null afterwards, which all the delegating members rely on.
        /// </summary>
        private readonly IPositionStream _internalStream;

        /// <summary>
        /// Creates a new track object from the supplied position stream
        /// </summary>
        /// <param name="positionStream">The position stream.  This is where all positions will be stored, including the positions loaded from KML</param>
        public Track(IPositionStream positionStream)
        {
            // A null stream is refused at once, since every other member dereferences the stream
            // without checking it.
            if (positionStream == null)
            {
                throw new ArgumentNullException("positionStream");
            }

            // The stream must be assigned before the helper is built and before First is read,
            // because First, Count and the statistics getters all read through it.
            _internalStream = positionStream;
            _featureHelper = new GeoFeatureHelper<Track>(this);
            _featureHelper.Saved += WhenFeatureIsSaved;

            // For a stream that already holds positions, the running statistics are seeded from
            // the values persisted in the store so later adds continue from them instead of
            // rescanning every position. LastCoord is set to the stored last position so the next
            // add measures distance from it, while PreviousAltitude stays NaN, so the next
            // position only sets a new baseline for gain and vertical distance. An empty stream
            // leaves _statistics null until the first add.
            if (First != null)
            {
                _statistics = new TrackStatistics(First)
                {
                    LastCoord = Last,
                    Count = Count,
                    Distance = Distance,
                    Gain = Gain,
                    MaxAltitude = MaxAltitude,
                    MinAltitude = MinAltitude,
                    StdDevEhe = StdDevEHE,
                    VerticalDistance = VerticalDistance.Meters,
                };
            }

            // Each detail is applied only when the store has an entry for it, so a brand-new
            // stream leaves Name, Description and Note null and TotalElapsedTime unset.
            String trackName;
            if (_internalStream.KeyValueStore.TryGet(NameKey, KeyValueStubs.StringOut, out trackName))
            {
                Name = trackName;
            }

            String desc;
            if (_internalStream.KeyValueStore.TryGet(DescriptionKey, KeyValueStubs.StringOut, out desc))
            {
                Description = desc;
            }

            String note;
            if (_internalStream.KeyValueStore.TryGet(NoteKey, KeyValueStubs.StringOut, out note))
            {
                Note = note;
            }

            TimeSpan? eltime;
            if (_internalStream.KeyValueStore.TryGet(ElapsedTimeKey, KeyValueStubs.NullableTimeSpanOut, out eltime))
            {
                TotalElapsedTime = eltime;
            }
        }

        /// <summary>
        /// Gets or sets the position stream provider.  If not set, the default instance will be used.
        /// </summary>
        /// <value>
        /// The position stream provider.
        /// </value>
        public static IPositionStreamProvider PositionStreamProvider
        {
            get
            {
                // Not cached: with no provider assigned, every read builds a new default
                // PositionStreamProvider.
                return _provider ?? new PositionStreamProvider();
            }
            set
            {
                _provider = value;
            }

        }
        
        /// <summary>
        /// Gets the distance in meters.
        /// </summary>
        /// <value>
        /// The meters.
        /// </value>
        public GeoDistance Distance
        {
            get
            {
                double? distance;
                // Reads the value SetStatistics stored; a missing key and a stored null both give
                // a default GeoDistance, so an empty track reports the default distance rather
                // than throwing.
                if (_internalStream.KeyValueStore.TryGet(DistanceKey, KeyValueStubs.NullableDoubleOut, out distance))
                {
                    return distance == null ? new GeoDistance() : new GeoDistance(distance.Value);
                }
                else
                {
                    return new GeoDistance();
                }
            }
        }

        /// <summary>
        /// Gets the vertical distance, which represents the absolute change in altitude (it does not factor in movements down)
        /// </summary>
        /// <value>
        /// The meters.
        /// </value>
        public GeoDistance VerticalDistance
        {
            get
            {                
                double? vertDist;
                // The stored value is the sum of absolute altitude steps between consecutive
                // positions, accumulated in AddCoordToStatistics; altitudes 100, 120, 110 give 20
                // + 10 = 30.
                if (_internalStream.KeyValueStore.TryGet(VerticalDistanceKey, KeyValueStubs.NullableDoubleOut, out vertDist))
                {
                    return vertDist == null ? new GeoDistance() : new GeoDistance(vertDist.Value);
                }
                else
                {
                    return new GeoDistance();
                }
            }
        }

        /// <summary>
        /// The Gain for the track. Represents the sum of all altitude increases
        /// </summary>
        /// <value>
        /// The gain.
        /// </value>
        public double Gain
        {
            get
            {
                double? gain;
                // A missing key or null entry yields NaN, not 0, so a track whose statistics were
                // never written can be told apart from one that never climbed. Only rises count:
                // altitudes 100, 120, 110, 130 give 20 + 20 = 40.
                if (_internalStream.KeyValueStore.TryGet(GainKey, KeyValueStubs.NullableDoubleOut, out gain))
                {
                    return gain ?? double.NaN;
                }
                else
                {
                    return double.NaN;
                }
            }
        }

        /// <summary>
        /// Gets the min altitude.
        /// </summary>
        /// <value>
        /// The min altitude.
        /// </value>
        public double MinAltitude
        {
            get
            {
                double? minAlt;
                // NaN when no minimum was stored; the same rule holds for MaxAltitude below.
                if (_internalStream.KeyValueStore.TryGet(MinAltKey, KeyValueStubs.NullableDoubleOut, out minAlt))
                {
                    return minAlt ?? double.NaN;
                }
                else
                {
                    return double.NaN;
                }
            }
        }

        /// <summary>
        /// Gets the maximum altitude.
        /// </summary>
        /// <value>
        /// The maximum altitude.
        /// </value>
        public double MaxAltitude
        {
            get
            {
                double? maxAlt;
                if (_internalStream.KeyValueStore.TryGet(MaxAltKey, KeyValueStubs.NullableDoubleOut, out maxAlt))
                {
                    return maxAlt ?? double.NaN;
                }
                else
                {
                    return double.NaN;
                }
            }                                    
        }

        /// <summary>
        /// Gets the standard deviation EHE.
        /// </summary>
        /// <value>
        /// The standard deviation EHE.
        /// </value>
        public double StdDevEHE
        {
            get
            {
                double? stdDev;
                // Unlike the other statistics, a missing key gives 0.0 here while a stored null
                // gives NaN.
                if (_internalStream.KeyValueStore.TryGet(StandardDeviationKey, KeyValueStubs.NullableDoubleOut, out stdDev))
                {
                    return stdDev ?? double.NaN;
                }
                else
                {
                    return 0.0;
                }
            }           
        }

        /// <summary>
        /// Gets the total elapsed time.
        /// </summary>
        /// <value>
        /// The total elapsed time.
        /// </value>
        public TimeSpan? TotalElapsedTime { get; set; }

        /// <summary>
        /// Gets the total altitude change from the first point to the last point.
        /// </summary>
        /// <value>
        /// The total altitude change.
        /// </value>
        public double AltitudeChange
        {
            get
            {
                // Net change from first to last, not a sum of steps: altitudes 100, 150, 90 give
                // 90 - 100 = -10. An empty or single-position track returns 0 without reading
                // First or Last.
                if (Count < 2)
                {
                    return 0;
                }

                var first = First.SeaLevelAltitude;
                var last = Last.SeaLevelAltitude;
                return last - first;
            }
        }
        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>
        /// The note.
        /// </value>
        public String Note { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public String Description { get; set; }



        /// <summary>
        /// Gets or sets the filepath that the track was made from
        /// </summary>
        /// <value>
        /// The filepath.
        /// </value>
        public String Filepath { get; set; }
        #endregion

        /// <summary>
        /// Saves this the track to the already specified file path.  By default the file path will be null (and thus an exception will be thrown).  If the Filepath isn't explicitly set and you want to save a track to KML, you should use one of the overloads that includes an overwrite AND filepath setting
        /// </summary>
        /// <exception cref="System.InvalidOperationException">No filepath was set for this track</exception>
        public string Save()
        {
            // Save events raised by the helper reach WhenFeatureIsSaved through the handler
            // attached in the constructor.
            return _featureHelper.Save();
        }
        
        private void WhenFeatureIsSaved(object sender, EventArgs e)
        {
            // Details go into the store first so the stream copy synced below carries the current
            // name, note and path. SyncPath() repeats these same three steps.
            StoreTrackInfo();
                    
            // Since this is a KML track, we may have a different stream
            // Invalidate the hash for this file from the dictionary, or we know it has changed
            _fileHashes.Invalidate(Filepath);

            // Saving can change the file's bytes, so the old hash for Filepath was just dropped;
            // Get then computes a fresh hash and the cache path is the file name without extension
            // plus that hash, which is the path GetCachedTrack computes the next time the file is
            // opened.
            var cachePath = Locations.GetCachePath(System.IO.Path.GetFileNameWithoutExtension(Filepath), _fileHashes.Get(Filepath));

            // Sync the cache
            SyncPath(cachePath);
        }

        public void StoreTrackInfo()
        {
            // The property setters never touch the store themselves, so edits to Name,
            // Description, Note, Filepath or TotalElapsedTime made after construction are
            // persisted only when this runs, which happens on save, on SyncPath() and after
            // loading a single-track file.
            _internalStream.KeyValueStore.Set(NameKey, Name, KeyValueStubs.StringIn);
            _internalStream.KeyValueStore.Set(DescriptionKey, Description, KeyValueStubs.StringIn);
            _internalStream.KeyValueStore.Set(NoteKey, Note, KeyValueStubs.StringIn);
            _internalStream.KeyValueStore.Set(PathKey, Filepath, KeyValueStubs.StringIn);
            _internalStream.KeyValueStore.Set(ElapsedTimeKey, TotalElapsedTime, KeyValueStubs.NullableTimeSpanIn);
        }

        /// <summary>
        /// Saves the specified track to a KML file at the specified file path location (can also include file name or directory).
        /// If the filepath is a directory, the filename will be set to the track name.
        /// </summary>
        /// <param name="format">The format to save the feature as.</param>
        /// <returns>Returns the resulting filename </returns>
        public string Save(GeoFeatureFormat format)
        {
            return _featureHelper.Save(format);
        }

        /// <summary>
        /// Saves the specified track to a file path with given overwrite status.  If the track type is KML, the filepath is a directory and will default the filename to the track name.
        /// 
        /// </summary>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="format">The optional format to save the track as</param>
        /// <returns>Returns the filepath of what has been written</returns>
        public string Save(bool overwrite, GeoFeatureFormat format)
        {            
            return _featureHelper.Save(overwrite, format);
        }

        public string Save(bool overwrite)
        {            
            return _featureHelper.Save(overwrite);
        }

        /// <summary>
        /// Creates the filepath for outputting an on-device track
        /// </summary>
        /// <returns></returns>
        public string CreateFilepath()
        {            
            return _featureHelper.CreateFilepath();
        }

        /// <summary>
        /// Creates the filepath.
        /// </summary>
        /// <param name="format">The format of track</param>
        /// <returns></returns>
        public string CreateFilepath(GeoFeatureFormat format)
        {            
            return _featureHelper.CreateFilepath(format);
        }

        /// <summary>
        /// Creates the filepath for outputting an on-device track
        /// </summary>
        /// <param name="directoryPath">The directory path where the track should reside</param>
        /// <param name="useExisting">If true, will use the track's name to generate the new filename and overwrite any exisitng track with the same name.  Otherwise it will use a timestamp plus '-' as the name</param>
        /// <param name="format">The format of track</param>
        /// <returns></returns>
        public string CreateFilepath(string directoryPath, bool useExisting, GeoFeatureFormat format)
        {            
            return _featureHelper.CreateFilepath(directoryPath, useExisting, format);
        }

        /// <summary>
        /// Creates the filepath.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns></returns>
        public string CreateFilepath(string directoryPath)
        {            
            return _featureHelper.CreateFilepath(directoryPath);
        }

        /// <summary>
        /// Creates the filepath with the specified root dir and sensor nav file.
        /// </summary>
        /// <param name="rootDir">The root dir where the file should reside.</param>
        /// <param name="useExisting">If true, will use the track's name to generate the new filename and overwrite any exisitng track with the same name.  Otherwise it will use a timestamp plus '-' as the name</param>
        public string CreateFilepath(string rootDir, bool useExisting)
        {            
            return _featureHelper.CreateFilepath(rootDir, useExisting);
        }

        /// <summary>
        /// Saves the specified track to a file path with given overwrite status.  This assumes the file format is indicated by the filepath extension
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        public void Save(string filepath, bool overwrite)
        {            
            // The helper chooses the format from the extension of filepath; Move uses this
            // overload with overwrite set when the track has no file yet, which then takes
            // filepath as its file so the Saved handler has a path to hash.
            if (string.IsNullOrEmpty(Filepath))
            {
                Filepath = filepath;
            }
            _featureHelper.Save(filepath, overwrite);
        }

        /// <summary>
        /// Determines whether this track can be saved.
        /// </summary>
        /// <returns><c>true</c> if this track has atleast one coordinate; otherwise, <c>false</c>.</returns>
        public bool CanBeSaved()
        {
            if (Count == 0)
            {
                return false;
            }

            return true;
        }
        #region IPosition Stream stuff

        public int Count
        {
            get
            {
                return _internalStream.Count;
            }
        }
        
        /// <summary>
        /// Adds the supplied coordinate object to the coordinate list
        /// </summary>
        /// <param name="position">The coordinate to add.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">position;Coordinate averageTime must be greater than 0</exception>
        public void Add(GnssPosition position)
        {
            // The position reaches the stream before the statistics are touched, so if the
            // stream's Add throws, the statistics and store stay as they were.
            _internalStream.Add(position);

            OnAdd(position);
        }

        /// <summary>
        /// Adds range to the coordinate list
        /// </summary>
        /// <param name="positions">Coordinates to add</param>
        public void AddRange(IEnumerable<GnssPosition> positions)
        {
            // The sequence is enumerated twice, once by the stream and once by OnAddRange, so a
            // lazily generated sequence must yield the same items on both passes or the statistics
            // will not match the stored positions.
            _internalStream.AddRange(positions);
            OnAddRange(positions);
        }

        /// <summary>
        /// Adds range to the coordinate list
        /// </summary>
        /// <param name="positions">Coordinates to add</param>
        public void AddRange(params GnssPosition[] positions)
        {
            // The cast selects the IEnumerable overload; without it overload resolution would pick
            // this params overload again, since an array argument matches GnssPosition[] exactly,
            // and the call would recurse forever.
            AddRange((IEnumerable<GnssPosition>) positions);
        }

        void IPositionStream.Delete()
        {
            // Only the stream is deleted through the interface; the public Delete below also
            // removes the file at Filepath and clears the path.
            _internalStream.Delete();
        }

        public INavigationProvider GetNavigationProvider(NavigationStartPoint startPoint)
        {
            return _internalStream.GetNavigationProvider(startPoint);
        }

        public GnssPosition First
        {
            get
            {
                return _internalStream.First;
            }
        }

        public GnssPosition Last
        {
            get
            {
                return _internalStream.Last;
            }
        }

        /// <summary>
        /// Deletes this track and if it is from a KML file, also deletes the underlying KML file
        /// </summary>
        public bool Delete()
        {

            // Returns true whenever Filepath named an existing file at the start; an IOException
            // from File.Delete is logged and does not change that result or stop the stream
            // cleanup below.
            var deleted = false;
            if (Filepath != null && File.Exists(Filepath))
            {
                try
                {
                    File.Delete(Filepath);
                }
                catch (IOException ioe)
                {
                    App.Logger.Error(ioe.Message, ioe);
                }

                deleted = true;
            }

            // The stream is closed before it is deleted, and Filepath is cleared so any later save
            // has to be given a new path.
            _internalStream.Close();
            _internalStream.Delete();
            Filepath = null;
            return deleted;
        }
        #endregion

        /// <summary>
        /// Adds the custom data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns> <c>true</c> if the custom data was added; otherwise false.</returns>
        public bool AddCustomData(String name, String value)
        {
            // Null or empty names are refused and an existing name is never overwritten: the first
            // value wins and later ones return false, which the KML and CSV readers log as
            // failures.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (!_customData.ContainsKey(name))
            {
                _customData.Add(name, value);
                return true;
            }

            return false;            
        }

        /// <summary>
        /// Called when [positon].  This is not the same as a pure Track position addition, as some implementations are for non-synced addition
        /// </summary>
        /// <param name="item">The position.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">position;Position averageTime must be greater than 0</exception>                
        protected virtual void OnAdd(GnssPosition item)
        {
            // The first position ever added seeds a TrackStatistics with itself as First; after
            // that the same object keeps accumulating. Each single add writes all six statistics
            // back to the store, so adding positions one at a time costs one store write per
            // position.
            if (_statistics == null)
            {               
                _statistics = new TrackStatistics(item);
            }

            AddCoordToStatistics(_statistics, item);
            SetStatistics(_statistics);
        }

        /// <summary>
        /// Decorates the AddRange operation with any processing necessary, derived types should call this before base.AddRange
        /// </summary>
        /// <param name="positions">The position items to add</param>
        /// <exception cref="System.ArgumentOutOfRangeException">position;Position averageTime must be greater than 0</exception>        
        protected virtual void OnAddRange(IEnumerable<GnssPosition> positions)
        {
            // The whole batch is folded into the statistics before a single SetStatistics call, so
            // adding 500 positions at once costs one store write instead of 500. An empty batch on
            // a track with no statistics passes null to SetStatistics, which then writes nothing.
            foreach (var position in positions)
            {
                if (_statistics == null)
                {
                    _statistics = new TrackStatistics(position);                 
                }

                AddCoordToStatistics(_statistics, position);
            }

            SetStatistics(_statistics);
        }
       
        /// <summary>
        /// Gets the custom data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public string GetCustomData(string name)
        {
            // A missing name yields null; a null name makes Dictionary.ContainsKey throw
            // ArgumentNullException.
            if (!_customData.ContainsKey(name))
            {
                return null;
            }

            return _customData[name];
        }

        public event EventHandler Saved
        {
            add
            {
                // Subscribers attach directly to the helper's event, next to this track's own
                // WhenFeatureIsSaved handler, so they are raised by the same save operations.
                _featureHelper.Saved += value;
            }
            remove
            {
                _featureHelper.Saved -= value;
            }
        }

        /// <summary>
        /// Closes the underlying coordinate stream object.  Call this when you're done with the Track to perform cleanup.
        /// </summary>
        public void Close()
        {
            _internalStream.Close();
        }

        public IKeyValueStore KeyValueStore
        {
            get { return _internalStream.KeyValueStore; }
        }

        /// <summary>
        /// Gets the statistics associated with this track.  This could return null if no position has been added
        /// </summary>        
        public TrackStatistics Statistics
        {
            // Null until a position is added or the track is built over a stream that already has
            // positions.
            get { return _statistics; }            
        }
        
        /// <summary>
        /// Calculates the standard deviation EHE in meters.
        /// </summary>
        /// <returns>the standard deviation, in meters.</returns>
        private double CalculateStandardDeviationEHE()
        {
            // Each call triggers a full rescan of the stream through CalculateStatistics before
            // the cached field is read; the altitude and gain calculators below follow the same
            // pattern.
            CalculateStatistics();
            
            if (!_sdEhe.HasValue)
            {
                return double.NaN;
            }

            return _sdEhe.Value;
        }

        /// <summary>
        /// Calculates the maximum altitude.
        /// </summary>
        /// <returns>The maximum altitude (in meters)</returns>
        private double CalculateMaxAltitude()
        {
            CalculateStatistics();
            
            if (!_maxAlt.HasValue)
            {
                return double.NaN;
            }

            return _maxAlt.Value;
        }

        /// <summary>
        /// Calculates the minimum altitude.
        /// </summary>
        /// <returns>The minimum altitude (in meters)</returns>
        private double CalculateMinAltitude()
        {
            CalculateStatistics();
            
            if (!_minAlt.HasValue)
            {
                return double.NaN;
            }

            return _minAlt.Value;
        }

        /// <summary>
        /// Calculates the gain.
        /// </summary>
        /// <returns>Gain in meters</returns>
        private double CalculateGain()
        {
            CalculateStatistics();

            if (!_gain.HasValue)
            {
                return double.NaN;
            }

            return _gain.Value;
        }

        /// <summary>
        /// Clears all the cached calculators values
        /// </summary>
        private void ResetCalculators()
        {
            // Clears the per-value cached fields only; the running TrackStatistics and the store
            // are left as they are.
            _distance = null;
            _verticalDistance = null;
            _gain = null;
            _maxAlt = null;
            _minAlt = null;
            _sdEhe = null;
        }

        /// <summary>
        /// Adds a non-associated coordinate to the coordinate list.  This will just store the coordinate, but will not change the coordinates duration or other qualities of other positions in the list. This list assumes that all coordinates are evenly spaced out in time and only the first averageTime is used to determine the coordinate list's averageTime.
        /// </summary>
        /// <param name="geoPosition">The position to add.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">geoPosition;The averageTime must be greater than 0</exception>
        public void AddCoordinateToCoordinateList(GnssPosition geoPosition)
        {
            // The cached calculator fields are cleared before the add so none of them can hold a
            // value computed before this position; the running statistics and store are still
            // updated through Add.
            ResetCalculators();
            Add(geoPosition);
        }


        /// <summary>
        /// Calculates the distances, altitudes, and standard deviation EHE based on the coordinates in the list
        /// </summary>
        private void CalculateStatistics()
        {
            // An empty track clears the cached fields and returns without writing anything to the
            // store.
            if (Count == 0)
            {
                _distance = null;
                _verticalDistance = null;
                _gain = null;
                _maxAlt = null;
                _minAlt = null;
                _sdEhe = null;
                
                return;
            }
            
            // Unlike OnAddRange this builds a new TrackStatistics by enumerating the whole stream,
            // so the store ends up holding values for exactly the positions stored, at a cost that
            // grows with the track's length; _statistics itself is not replaced.
            TrackStatistics statistics = null;
            foreach (var coord in this)
            {
                if (statistics == null)
                {
                    statistics = new TrackStatistics(coord);
                }
                AddCoordToStatistics(statistics, coord);
            }

            SetStatistics(statistics);
        }

        private void SetStatistics(TrackStatistics statistics)
        {
            try
            {

                // Quietly skips when there is nothing to write; together with the catch below, a
                // failing or missing store never interrupts adding positions, and the getters keep
                // returning whatever was stored last.
                if (_internalStream == null || _internalStream.KeyValueStore == null || statistics == null)
                {
                    return;
                }

                
                // All six values are written every time, including NaN or extreme values, because
                // the store takes nullable doubles and the getters decide how to report them.
                _internalStream.KeyValueStore.Set(MinAltKey, statistics.MinAltitude, KeyValueStubs.NullableDoubleIn);
                _internalStream.KeyValueStore.Set(MaxAltKey, statistics.MaxAltitude, KeyValueStubs.NullableDoubleIn);
                _internalStream.KeyValueStore.Set(VerticalDistanceKey, statistics.VerticalDistance,
                    KeyValueStubs.NullableDoubleIn);
                _internalStream.KeyValueStore.Set(DistanceKey, statistics.Distance.Meters, KeyValueStubs.NullableDoubleIn);
                _internalStream.KeyValueStore.Set(GainKey, statistics.Gain, KeyValueStubs.NullableDoubleIn);
                _internalStream.KeyValueStore.Set(StandardDeviationKey, statistics.StdDevEhe, KeyValueStubs.NullableDoubleIn);
            }
            catch (Exception ex)
            {
                App.Logger.Error(string.Format("Set Statistics Exception {0}", ex.Message));
            }
        }
        #region Internal KML Track to Placemark Generation Methods

        public static void AddCoordToStatistics(TrackStatistics statistics, GnssPosition coord)
        {
            // Folds one position into running statistics in a fixed order: count, accuracy sum,
            // horizontal distance from LastCoord, altitude range, then gain and vertical distance
            // from PreviousAltitude. Callers must pass the same statistics object for every
            // position in track order, since each step compares against the one before. OnAdd,
            // OnAddRange and CalculateStatistics all route through here.
            statistics.Count++;

            // If we dont have an eHPE or, if we have one, it's not nan, we can continue...
            if (!double.IsNaN(statistics.SumSqEhe))
            {                
                // Once SumSqEhe becomes NaN it stays NaN: a single position without an Accuracy
                // object stops all further accuracy accumulation, and StdDevEhe then reports NaN
                // for the whole track.
                if (coord.Accuracy != null)
                {                    
                    // Try to calculate the eHE if it's zero
                    if (coord.TryCalculateEstimatedErrors())
                    {
                        if (coord.Accuracy.EstimatedHorizontalError != null)
                        {
                            // Squares of the estimated horizontal error are summed while StDevN
                            // counts contributors, so StdDevEhe is a root mean square: errors of 3
                            // and 4 give sqrt((9 + 16) / 2), about 3.54.
                            statistics.SumSqEhe += Math.Pow(coord.Accuracy.EstimatedHorizontalError.Value, 2);
                            statistics.StDevN++;
                        }
                    }
                    else
                    {
                        // If we can't calculate the e's we'll default them to 30                                            
                        statistics.SumSqEhe += Math.Pow(30, 2); // Assume terrible accuracy in open terrain
                        statistics.StDevN++;
                    }                    
                }
                else
                {                        
                    // If the point has no accuracy, we can't use it                    
                    statistics.SumSqEhe = double.NaN;
                }
            }

            // Calculate the distance between the two points
            if (statistics.LastCoord == null)
            {
                // The first position only becomes LastCoord; distance starts accumulating with the
                // second one.
                statistics.LastCoord = coord;
            }
            else
            {
                // Each leg is the great-circle distance between consecutive positions, and the
                // track distance is the sum of these legs.
                var distance = GreatCircle.GetDistance(coord, statistics.LastCoord);

                statistics.Distance += distance;
                statistics.LastCoord = coord;
            }


            // A new TrackStatistics starts at MinValue and MaxValue, so any finite altitude
            // replaces both extremes on the first position; a position whose altitude is NaN fails
            // both comparisons and leaves the range unchanged.
            if (coord.SeaLevelAltitude > statistics.MaxAltitude || double.IsNaN(statistics.MaxAltitude))
            {
                statistics.MaxAltitude = coord.SeaLevelAltitude;
            }

            if (coord.SeaLevelAltitude < statistics.MinAltitude || double.IsNaN(statistics.MinAltitude))
            {
                statistics.MinAltitude = coord.SeaLevelAltitude;
            }

            // Compare the last altitude keeping track of any gains
            if (double.IsNaN(statistics.PreviousAltitude))
            {
                // PreviousAltitude starts as NaN in the TrackStatistics constructor, which is how
                // the first altitude is recognised and used only as the baseline.
                statistics.PreviousAltitude = coord.SeaLevelAltitude;
            }
            else
            {                
                // Gain counts rises only, so altitudes 100, 120, 110 add 20 to gain and nothing
                // for the drop.
                if (coord.SeaLevelAltitude > statistics.PreviousAltitude)
                {
                    if (double.IsNaN(statistics.Gain))
                    {
                        statistics.Gain = 0;
                    }

                    statistics.Gain += coord.SeaLevelAltitude - statistics.PreviousAltitude;
                }

                // Vertical distance counts every step up or down: the same altitudes 100, 120, 110
                // add 20 then 10 for a total of 30, while gain from them is 20.
                statistics.VerticalDistance += Math.Abs(statistics.PreviousAltitude - coord.SeaLevelAltitude);
                statistics.PreviousAltitude = coord.SeaLevelAltitude;

            }

        }
        #endregion

        public IEnumerator<GnssPosition> GetEnumerator()
        {
            return _internalStream.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            // Close runs before Dispose, matching the order Delete uses.
            _internalStream.Close();
            _internalStream.Dispose();
        }

        private void SyncPath()
        {
            // Same steps as WhenFeatureIsSaved, used after loading or moving a file so the stream
            // is copied to the cache path keyed by the file's current content hash.
            StoreTrackInfo();
                    
            // Since this is a KML track, we may have a different stream
            // Invalidate the hash for this file from the dictionary, or we know it has changed
            _fileHashes.Invalidate(Filepath);

            var cachePath = Locations.GetCachePath(System.IO.Path.GetFileNameWithoutExtension(Filepath), _fileHashes.Get(Filepath));

            // Sync the cache
            SyncPath(cachePath);
        }

        #region KML Generation

        /// <summary>
        /// Converts this instance to a KML attributed string
        /// </summary>
        /// <returns></returns>
        public String ToKml()
        {
            // A gx:Track is requested by default; CreatePlacemark still falls back to a LineString
            // when the first position has no timestamp.
            return ToKml(TrackType.Track, new[] { this });
        }

        public Task SaveAsync()
        {
            return _featureHelper.SaveAsync();
        }

        public void Move(string newFilepath)
        {
            if (string.IsNullOrEmpty(Filepath))
            {
                // A track that never had a file is written straight to the new path with overwrite
                // set instead of being moved.
                Save(newFilepath, true);
                return;
            }
            
            var oldFilePath = Filepath;
            // File.Move throws when the target already exists or the source is missing, leaving
            // Filepath unchanged; after a move the cache is resynced under the new file name.
            File.Move(oldFilePath, newFilepath);
            Filepath = newFilepath;
            SyncPath();
        }
        #endregion
        
        /// <summary>
        /// Gets the datatype of the feature
        /// </summary>
        public GeometryType Type
        {
            get
            {
                return GeometryType.Line3D;
            }
        }
        
        #region Static Methods

        /// <summary>
        /// Converts a KML or KMZ file to a Track list
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <param name="quickOpen">if set to <c>true</c> [quick open], will take some short cuts on opening the file to expidite opening large files</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>
        /// A list of tracks or null if none are found
        /// </returns>
        /// <exception cref="System.ArgumentNullException">stream</exception>
        /// <exception cref="System.NotSupportedException">KML format not supported or does not contain placemarks.</exception>        
        public static Track[] FromFile(string filepath, bool quickOpen, out FeatureFileType? fileType)
        {
            if (!File.Exists(filepath))
            {
                throw new IOException("File does not exist");
            }

            // The extension is lowercased, so .KML and .Kmz are accepted; .csv is handed to the
            // CSV reader and anything else throws.
            var extension = Path.GetExtension(filepath).ToLower();

            if (!extension.Equals(".kml") && !extension.Equals(".kmz"))
            {
                if (extension.Equals(".csv"))
                {
                    return FromCsvFile(filepath, quickOpen, out fileType);
                }

                throw new IOException("File does not appear to be a .kml or .kmz file");
            }

            // A cached stream found at the path derived from the file's current content hash
            // short-circuits parsing, and is always reported as a single-feature file.
            var cached = GetCachedTrack(filepath);
            if (cached != null)
            {
                fileType = FeatureFileType.SingleFeatureFile;
                return new[] { cached };
            }

            var info = new FileInfo(filepath);
            // Size in mebibytes: a 524,288-byte file gives 0.5, which is above the 0.3 quick-open
            // limit below.
            var mb = info.Length / 1024f / 1024f;

            App.Logger.InfoFormat("Opening {0:N2} mb KML file", mb);
            
            // Exit early if it's a large file
            if (quickOpen && mb > .3)
            {
                // With quickOpen set, a large KML file is not parsed at all; the caller gets null
                // and the LargeFile type.
                fileType = FeatureFileType.LargeFile;
                return null;
            }

            var start = MobileDateTime.Now;
            SharpKml.Engine.KmlFile kmlFile = FileHandler.ReadFile(filepath);

            App.Logger.DebugFormat("Time to deserialize kml: {0} ms", (MobileDateTime.Now.Subtract(start).TotalMilliseconds));

            start = MobileDateTime.Now;
            var tracks = FromKml(kmlFile.Root);
            App.Logger.DebugFormat("Time to create kml from deserialized kml: {0} ms", (MobileDateTime.Now.Subtract(start).TotalMilliseconds));
            
            // See if we just have one track
            if (tracks == null)
            {
                // GetTracksFromKml returns null when the root is neither a known container nor a
                // placemark; that and an empty list both map to NoValidFeatures, but only the list
                // case goes on to return an empty array.
                fileType = FeatureFileType.NoValidFeatures;
                return null;
            }

            if (tracks.Count == 0)
            {
                fileType = FeatureFileType.NoValidFeatures;
            }
            else if (tracks.Count == 1)
            {
                // Only a single-track result gets the file path and a cache sync under the file's
                // hash, which is what GetCachedTrack looks for on the next open.
                fileType = FeatureFileType.SingleFeatureFile;

                tracks[0].Filepath = filepath;
                tracks[0].SyncPath();
            }
            else
            {
                // Tracks from multi-track files keep Filepath null and stay in their randomly
                // named cache streams.
                fileType = FeatureFileType.MultiFeatureFile;
            }

            return tracks.ToArray();
        }

        /// <summary>
        /// Converts a KML stream to a Track objects (populating the coordinate list for each new track)
        /// </summary>
        /// <param name="input">The input stream to load</param>        
        /// <returns>A list of tracks or null if none are found</returns>
        /// <exception cref="System.ArgumentNullException">stream</exception>
        /// <exception cref="System.NotSupportedException">KML format not supported or does not contain placemarks.</exception>        
        public static IList<Track> FromKml(Stream input)
        {          
            var parser = new Parser();
            // A stream that parses to no root element throws NotSupportedException rather than
            // returning null.
            parser.Parse(input);

            if (parser.Root != null)
            {
                return FromKml(parser.Root);
            }

            throw new NotSupportedException("KML format not supported or does not contain placemarks.");
        }

        /// <summary>
        /// Converts a KML file on disk to a Track list
        /// </summary>        
        ///<exception cref="System.NotSupportedException">KML format not supported or does not contain placemarks.</exception>        
        public static IList<Track> FromKml(string kml)
        {
            var parser = new Parser();
            parser.ParseString(kml, false);

            if (parser.Root != null)
            {
                return FromKml(parser.Root);
            }
            
            throw new NotSupportedException("KML format not supported or does not contain placemarks.");            
        }

        internal static IList<Track> FromKml(Element element)
        {            
            var tracks = GetTracksFromKml(element);

            return tracks;
        }
        #endregion

        #region Private KML Processing Methods

        /// <summary>
        /// Gets the tracks from a KmlObject.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The track from the provided XML or an exception if none are available</returns>
        /// <exception cref="System.NotSupportedException">Don't know how to process KML object {0}.</exception>
        private static IList<Track> GetTracksFromKml(Element element)
        {
            // Accepts either a Kml root or a bare feature; in both branches a Document is tried
            // first, then a Placemark, then a Folder, and any other element is logged and gives
            // null rather than an exception.
            var kml = element as Kml;
            if (kml != null)
            {
                // Apparently Kml objects are not instances of any other type
                var document = kml.Feature as Document;
                if (document != null)
                {
                    return GetTracksFromDocument(document);
                }

                App.Logger.Debug("KML does not appear to be a standard Track document");

                var placemark = kml.Feature as Placemark;
                if (placemark != null)
                {
                    var track = CreateTrackFromPlaceMark(placemark, null);
                    // A placemark that CreateTrackFromPlaceMark rejects gives null here, not an
                    // empty list.
                    return track == null ? null : new List<Track>() { track };
                }

                var folder = kml.Feature as Folder;
                if (folder != null)
                {
                    return GetTracksFromFolder(folder, null);
                }
            }
            else
            {
                var document = element as Document;
                if (document != null)
                {
                    return GetTracksFromDocument(document);
                }

                var placemark = element as Placemark;
                if (placemark != null)
                {
                    var track = CreateTrackFromPlaceMark(placemark, null);
                    return track == null ? null : new List<Track>() { track };
                }

                var folder = element as Folder;
                if (folder != null)
                {
                    return GetTracksFromFolder(folder, null);
                }
            }
            App.Logger.Info(string.Format("Failed to import tracks from KML element {0}", element));
            return null;
        }

        /// <summary>
        /// Gets the tracks from a folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="waypointSchema">The waypoint schema.</param>
        /// <returns></returns>
        private static IList<Track> GetTracksFromFolder(Folder folder, Schema waypointSchema)
        {
            // Walks the folder's features depth-first, recursing into nested documents and
            // folders; the schema passed in travels down into nested folders, while nested
            // documents look up their own.
            var list = new List<Track>();
            // Retrieve the features
            foreach (var feature in folder.Features)
            {
                // Retrieve documents
                var document = feature as Document;
                if (document != null)
                {
                    // GetTracksFromDocument always returns a list, so AddRange never receives null
                    // here.
                    list.AddRange(GetTracksFromDocument(document));
                    continue;
                }

                // Retrieve folders
                if (feature is Folder)
                {
                    list.AddRange(GetTracksFromFolder((Folder)feature, waypointSchema));
                    continue;
                }

                // Parse placemarks
                var placemark = feature as Placemark;
                if (placemark != null)
                {
                    // Rejected placemarks are skipped, so a folder with no usable tracks yields an
                    // empty list.
                    var track = CreateTrackFromPlaceMark(placemark, waypointSchema);
                    if (track != null)
                    {
                        list.Add(track);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the tracks from a document.
        /// </summary>
        /// <param name="kmlDoc">The KML doc.</param>
        /// <returns></returns>
        private static IList<Track> GetTracksFromDocument(Document kmlDoc)
        {
            // Retrieve the schema
            var trackSchema = kmlDoc.Schemas.FirstOrDefault(schema =>
            {
                // The schema is recognised only when both its name and its id match the ones
                // CreateTrackSchema writes.
                return schema.Name == TRACK_SCHEMA_NAME && schema.Id == TRACK_SCHEMA_ID;
            });

            if (trackSchema == null)
            {
                // Without the schema tracks are still read, but CreateTrackFromPlaceMark then
                // cannot type the schema data and moves all of it into custom data.
                App.Logger.Debug("KML file does not have a track schema.");
            }

            var list = new List<Track>();
            // Retrieve the features
            foreach (var feature in kmlDoc.Features)
            {                
                // Retrieve folders
                var folder = feature as Folder;
                // Folders receive this document's schema while nested documents search their own;
                // tracks from folders and nested documents come first in the result, followed by
                // this document's own placemarks.
                if (folder != null)
                {
                    list.AddRange(GetTracksFromFolder(folder, trackSchema));
                }

                // Retrieve documents
                var doc = feature as Document;
                if (doc != null)
                {
                    list.AddRange(GetTracksFromDocument(doc));
                }
            }

            // Only placemarks directly in this document are read here; those that give null are
            // filtered out.
            var tracks = kmlDoc.Features.OfType<Placemark>()
                .Select(placemark =>
                {
                    return CreateTrackFromPlaceMark(placemark, trackSchema);
                })
                .Where(waypoint =>
                {
                    return waypoint != null;
                }).ToList();

            list.AddRange(tracks);
            return list;
        }

        /// <summary>
        /// Creates the track from place mark.
        /// </summary>
        /// <param name="placemark">The placemark.</param>
        /// <param name="schema">The schema.</param>
        /// <returns>The waypoint from the placemark.</returns>
        /// <exception cref="System.NotSupportedException">Geometry {0} is not supported.  Currently only Points are supported for track type placemarks. Placemark name: {1}.</exception>        
        private static Track CreateTrackFromPlaceMark(Placemark placemark, Schema schema)
        {            
            // Positions are buffered here and handed to AddRange in batches of 500, so the
            // statistics and store are updated once per batch instead of once per position.
            var coordinates = new List<GnssPosition>(500);
            
            // Start the performance timer.
            var startTime = MobileDateTime.Now;
            var start = startTime;

            // Only gx:Track and LineString geometries are read; for a gx:MultiTrack the
            // placemark's geometry is replaced by its first track, so the placemark passed in is
            // changed, and any other geometry gives null.
            if (!(placemark.Geometry is GxTrack) && !(placemark.Geometry is LineString))
            {
                var mGeo = placemark.Geometry as MultipleTrack;
                if (mGeo != null && mGeo.Tracks != null && mGeo.Tracks.Any())
                {                    
                    App.Logger.InfoFormat("Only the first track in a multi track will be used from placemark {0}", placemark.Name);

                    placemark.Geometry = mGeo.Tracks.First();
                }
                else
                {
                    App.Logger.Warn(string.Format("Invalid track geometry. Placemark {0} does not have track or linestring geometry but is of type {1}", placemark.Name, placemark.Geometry));
                    return null;
                }
            }

            // Create cache dir
                var cachePath = Locations.GetCachePath(ToCacheName(placemark.Name), System.IO.MobilePath.GetRandomFileName());

                IPositionStream stream;
                // Each placemark gets its own stream in the cache folder, named from the sanitised
                // placemark name plus a random file name, so placemarks sharing a name do not
                // share a stream.
                PositionStreamProvider.CreateStream(cachePath, out stream);

                // The placemark name applies first; a name field in the track schema data below
                // can still replace it.
                var track = new Track(stream)
                {
                    Name = placemark.Name
                };

                if (placemark.Description != null)
                {
                    track.Description = placemark.Description.Text;
                }            

            // Are we dealing with a standard kml track
            var kmlTrack = placemark.Geometry as GxTrack;
            // A gx:Track carries times, headings and per-position schema data next to its
            // coordinates, which the LineString branch below lacks.
            if (kmlTrack != null)
            {
                // We need to at least have coordinates
                if (kmlTrack.Coordinates == null)
                {
                    App.Logger.Warn(string.Format("Invalid track geometry. Placemark {0} does not have a vaild coordinates {1}", placemark.Name, placemark.Geometry));
                    return null;
                }

                // current is the shared index that lines up coordinates with When values, angles
                // and per-position SchemaData entries in their lists.
                var current = 0;
                List<Angle> angles = null;
                if (kmlTrack.Angles != null)
                {
                    // Angles and times are copied into lists so they can be reached by index
                    // inside the loop.
                    angles = new List<Angle>(kmlTrack.Angles);
                }

                var times = new List<string>(kmlTrack.When);
                IList<SchemaData> schemaData = null;

                if (kmlTrack.ExtendedData != null && kmlTrack.ExtendedData.SchemaData != null)
                {
                    schemaData = new List<SchemaData>(kmlTrack.ExtendedData.SchemaData);
                }

                foreach (var coord in kmlTrack.Coordinates)
                {
                    // Get the DateTime object
                    object temp;
                    // Time text that Waypoint.TryGetValue cannot parse falls back to
                    // Coordinate.S_NoTimeStamp, so the position is still kept.
                    if (!Waypoint.TryGetValue("datetime", times[current], out temp))
                    {
                        temp = Coordinate.S_NoTimeStamp;
                    }

                    var newCoord = new GnssPosition((DateTime)temp, coord.Latitude, coord.Longitude, coord.Altitude);
                    if (angles != null && angles.Count > 0)
                    {
                        // Only the heading of each angle is kept, as TrueHeading.
                        newCoord.TrueHeading = angles[current].Heading;
                    }

                    if (schemaData != null && schemaData.Count > current)
                    {
                        // Schema data is applied only while an entry exists for this index, so a
                        // shorter SchemaData list leaves later positions with just location,
                        // altitude and time.
                        Coordinate.PopulateCoordinateFromSchemaData(newCoord, schemaData[current]);                        
                    }

                    coordinates.Add(newCoord);

                    // Don't try to add too many track positions at once...it can max out a ton of FD on Oracle
                    if (coordinates.Count == 500)
                    {
                        // A full buffer of 500 is flushed into the track and cleared, keeping
                        // memory and the statistics batch size bounded.
                        track.AddRange(coordinates);
                        coordinates.Clear();
                    }

                    ++current;
                }
            }
            else
            {
                // Reaching here means the geometry is a LineString, which the check above
                // guaranteed.
                var geo = placemark.Geometry as LineString;

                if (geo.Coordinates == null)
                {
                    App.Logger.Warn(string.Format("Invalid track geometry. LineString {0} does not have a vaild coordinates {1}", placemark.Name, placemark.Geometry));
                    return null;
                }

                foreach (var coord in geo.Coordinates)
                {
                    // LineString positions are built without a timestamp or heading.
                    var newCoord = new GnssPosition(coord.Latitude, coord.Longitude, coord.Altitude);
                    coordinates.Add(newCoord);

                    // Don't try to add too many track positions at once...it can max out a ton of FD on Oracle
                    if (coordinates.Count == 500)
                    {                        
                        track.AddRange(coordinates);
                        coordinates.Clear();
                    }
                }
            }

            // Flushes whatever remains from either loop, fewer than 500 positions and possibly
            // none; an empty flush on a track with no statistics makes SetStatistics write
            // nothing.
            track.AddRange(coordinates);
            coordinates.Clear();
            App.Logger.DebugFormat("Time to add readonly coordinates: {0} ms.", (MobileDateTime.Now.Subtract(start).TotalMilliseconds));
            if (placemark.ExtendedData != null)
            {
                // Add any custom data as custom data
                if (placemark.ExtendedData.Data != null)
                {                    
                    // Untyped Data elements go straight into custom data; a duplicate or unnamed
                    // entry is logged and dropped.
                    foreach (var data in placemark.ExtendedData.Data)
                    {
                        if (!track.AddCustomData(data.Name, data.Value))
                        {
                            App.Logger.Warn(string.Format("Failed to add custom data {0}:{1}", data.Name, data.Value));
                        }
                    }
                }

                if (schema != null && placemark.ExtendedData.SchemaData != null)
                {
                    foreach (var schemaData in placemark.ExtendedData.SchemaData)
                    {
                        // Schema data is routed by its URL: an absolute URL whose path is not the
                        // schema id is dumped into custom data, a URL whose fragment is the schema
                        // id is typed through the schema, and anything else is logged as
                        // unsupported.
                        if (schemaData.SchemaUrl.IsAbsoluteUri && schemaData.SchemaUrl.LocalPath != TRACK_SCHEMA_ID)
                        {
                            App.Logger.Debug(string.Format(
                                "Converting schema data {0} to custom data because it is not using the waypoint schema (it's an absolute URI)",
                                schemaData.SchemaUrl));                            
                            // Handle custom schema data...for now just dump it into custom data
                            if (schemaData.SimpleData == null)
                            {
                                continue;
                            }

                            foreach (var sData in schemaData.SimpleData)
                            {
                                track.AddCustomData(sData.Name, sData.Text);                                
                            }
                            continue;
                        }

                        var fragment = schemaData.SchemaUrl.GetFragment();
                        // Handle track schema.  Since schemadatas could be multivauled, this allows multiple
                        if (TRACK_SCHEMA_ID.Equals(fragment))
                        {
                            // Note and name are taken as raw text before any conversion and skip
                            // the schema loop, so they are never run through Waypoint.TryGetValue.
                            foreach (var data in schemaData.SimpleData)
                            {
                                if (data.Name.Equals(NOTES))
                                {
                                    track.Note = data.Text;
                                    continue;
                                }
                                if (data.Name.Equals(NAME))
                                {
                                    track.Name = data.Text;
                                    continue;
                                }

                                // Each remaining value is matched to a schema field by name to
                                // learn its declared type; a value whose name has no field is
                                // silently dropped.
                                foreach (var simpleField in schema.Fields)
                                {
                                    try
                                    {
                                        // Find the matching type for this schema, so that the data can get converted
                                        if (!simpleField.Name.Equals(data.Name) || simpleField.FieldType == null)
                                        {
                                            continue;
                                        }
                                        object value;
                                        // The declared field type selects the converter; a failed
                                        // conversion keeps the raw text as custom data instead.
                                        if (!Waypoint.TryGetValue(simpleField.FieldType, data.Text, out value))
                                        {
                                            App.Logger.Warn(string.Format("Failed to get value {0} of type {1} from {2}", data.Text,
                                                simpleField.FieldType, data.Name));
                                            track.AddCustomData(data.Name, data.Text);
                                            continue;
                                        }

                                        // Don't want to convert null values
                                        if (value == null)
                                        {
                                            continue;
                                        }

                                        // Only totalElapsed is applied to the track; count, total
                                        // distance and altitude change are dropped because the
                                        // track's own statistics come from its positions, and
                                        // unknown names fall into custom data.
                                        switch (data.Name)
                                        {
                                            case NOTES:
                                                track.Note = (String)value;
                                                break;
                                            case NAME:
                                                track.Name = (String)value;
                                                break;
                                            case TOTAL_ELAPSED:
                                                // The cast expects the converter to return a
                                                // TimeSpan for this field; a failed cast is caught
                                                // below and logged, and the next field continues.
                                                track.TotalElapsedTime = (TimeSpan)value;
                                                break;
                                            case ALTITUDE_CHANGE:
                                            case TOTAL_DISTANCE:
                                            case COUNT:
                                                break;
                                            default:
                                                App.Logger.Info(string.Format("Found unknown data in the track schema {0}:{1}",
                                                    data.Name, data.Text));
                                                track.AddCustomData(data.Name, data.Text);
                                                break;

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure is confined to one field; the remaining fields
                                        // and schema data entries are still processed.
                                        App.Logger.Warn(string.Format("Failed to add simpleField {0} because {1}",
                                            simpleField.Name, ex.Message));
                                    }
                                }
                            }
                            continue;
                        }

                        App.Logger.Info(string.Format("Unsupported schema: {0}", fragment));                        
                    }
                }
                else if (placemark.ExtendedData != null && placemark.ExtendedData.SchemaData != null && placemark.ExtendedData.SchemaData.Any())
                {
                    // This should really not happen...some sort of GPS application will write unknown schema data
                    App.Logger.Info(string.Format("Currently only waypoint schema data is supported.  Existing schema data will be converted to custom data (with no schema) on placemark [{0}].", placemark.Name));

                    // Without a recognised track schema, every SimpleData of every SchemaData goes
                    // into custom data whatever its URL.
                    foreach (var sData in placemark.ExtendedData.SchemaData)
                    {
                        foreach (var simpleData in sData.SimpleData)
                        {
                            track.AddCustomData(simpleData.Name, simpleData.Text);
                        }
                    }
                }
            }

            App.Logger.DebugFormat("Time to create track from placemark: {0} ms.", (MobileDateTime.Now.Subtract(startTime).TotalMilliseconds));
            return track;
        }

        #region Track Generation
        
        /// <summary>
        /// Converts this track to KML
        /// </summary>
        /// <param name="type">The type of KML geometry to use</param>
        /// <returns></returns>
        public String ToKml(TrackType type)
        {
            return ToKml(type, new[] { this });
        }
        
        public static string ToKml(IEnumerable<Track> tracks)
        {
            // Exports all tracks as gx:Track geometry, with the same LineString fallback per
            // track.
            return ToKml(TrackType.Track, tracks);
        }

        public static string ToKml(TrackType type, IEnumerable<Track> tracks)
        {
            // Builds one KML Document holding both schemas, one placemark per track that produced
            // one and a single shared style, then serialises it to an XML string.
            var schema = CreateTrackSchema();
            // The coordinate schema is declared alongside the track schema because each gx:Track
            // position carries its own SchemaData.
            var coordSchema = Coordinate.CreateCoordinateSchema();

            var placemarks = new List<Placemark>();
            foreach (var track in tracks)
            {
                var placemark = track.CreatePlacemark(type);
                if (placemark != null)
                {
                    placemarks.Add(placemark);
                }
                else
                {
                    // A track without a placemark is logged and left out while the other tracks
                    // are still exported.
                    App.Logger.Info(string.Format("Failed to add track {0} to KML export", track.Name));
                }
            }

            // Create placemarks for the lot
            var doc = new Document();
            doc.AddSchema(schema);
            doc.AddSchema(coordSchema);

            foreach (Placemark placemark in placemarks)
            {
                doc.AddFeature(placemark);
            }

            // Added once for the whole document; every placemark's StyleUrl points at its id.
            var s = CreateTrackStyle();
            doc.AddStyle(s);

            var kml = new Kml();
            kml.Feature = doc;

            // Serlialize to KML
            var serializer = new Serializer();
            serializer.Serialize(kml);

            var wpKml = serializer.Xml;
            return wpKml;
        }

        public static SharpKml.Dom.Feature ToKmlFeature(string containerName, Track[] tracks, TrackType type)
        {
            // A single-element array returns that track's placemark itself instead of a folder;
            // otherwise usable placemarks are gathered into a folder named containerName.
            var container = new Folder
            {
                Name = containerName,                                
            };

            foreach (var track in tracks)
            {
                // Null tracks and tracks without a placemark are skipped; because the single-track
                // test uses the array length, an array holding one null track returns an empty
                // folder.
                if (track == null)
                {
                    continue;
                }

                var p = track.CreatePlacemark(type);
                if (p == null)
                {
                    continue;
                }

                // If container then just return the feature in the folder, otherwise add it to the folder and return the folder
                 if (tracks.Length == 1)
                {
                    return p;
                }
                container.AddFeature(p);
            }

            return container;
        }
        #endregion        
        #region Styling



        internal static StyleSelector CreateTrackStyle()
        {
            // The balloon labels come from localised resources while the field references point
            // into the track schema, so renaming the schema name or its fields changes what the
            // balloon shows.
            var distanceLabel = Properties.Resources.DistanceColon;
            var notesLabel = Properties.Resources.Notes;

            // The balloon text uses $[schema/field] entity references, so the viewer fills in the
            // name, total distance and notes from each placemark's track schema data.
            var normalBalloonStyle = new Style
            {
                Id = GetBalloonStyleId(),
                Balloon = new BalloonStyle
                {
                    TextColor = new Color32(0xFF, 86, 52, 18),
                    Text = "<![CDATA[         \r\n" +
                           "          <h2>$[" + TRACK_SCHEMA_NAME + "/" + NAME + "]</h2>         \r\n" +
                           "          <b>" + distanceLabel + "</b> $[" + TRACK_SCHEMA_NAME + "/" + TOTAL_DISTANCE + "].<br><br>\r\n" +
                           "          <b>" + notesLabel + "</b><br>$[" + TRACK_SCHEMA_NAME + "/" + NOTES + "]\r\n" +
                           "           <img src='http://www.vendor.example/images/logo.jpg' />\r\n        ]]>"
                },
                Icon = new IconStyle
                {
                    Scale = 1.1,
                    Icon = new IconStyle.IconLink(
                    new Uri("http://maps.google.com/mapfiles/kml/shapes/track.png")),
                    Hotspot = new Hotspot
                    {
                        X = 32,
                        Y = 1
                    }
                },
                Line = new LineStyle
                {
                    Color = new Color32(0xFF, 71, 99, 255),
                    Width = 3
                }
            };

            return normalBalloonStyle;
        }


        #endregion

        #region Placemark Generation

        /// <summary>
        /// Converts the coordinate list to a placemark element.  The geometry type is set by the constructor of this type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException">Only MapGeometryType values of Point or Track is supported</exception>        
        private Placemark CreatePlacemark(TrackType type)
        {
            var eData = CreateTrackExtendedData(TRACK_SCHEMA_ID);

            Geometry geo;
            // Falls back to a LineString when one is requested, when the track is empty or when
            // the first position has no timestamp; Count is tested before First, so an empty track
            // never reads a null First. Later positions without a timestamp get the current time
            // in CreateGxTrack.
            if (type == TrackType.LineString || Count == 0 || !First.TimeStamp.HasValue)
            {
                if (type != TrackType.LineString)
                {
                    App.Logger.Warn("A gx:Track was requested but the track has no TimeStamps, so a LineString will be used"); 
                }
                geo = CreateLineString();                
            }
            else
            {
                geo = CreateGxTrack();
            }
            

            // The id joins the prefix with the static TrackIndex, so an index of 3 gives
            // "jsTrack3"; the relative StyleUrl "#" plus the balloon id matches the style added to
            // the document.
            var placemark = new Placemark
            {
                Name = Name, 
                Id = TRACK_ID + TrackIndex,
                
                Geometry = geo,
                ExtendedData = eData,
                StyleUrl = new Uri("#" + GetBalloonStyleId(), UriKind.Relative)
            };

            if (Description != null)
            {
                placemark.Description = new Description
                {                    
                    Text = Description
                };
            }

            return placemark;
        }

        private LineString CreateLineString()
        {
            var geo = new LineString();
            geo.Coordinates = new CoordinateCollection();
            foreach (var coord in this)
            {
                // Latitude and longitude are narrowed to float and widened back, so exported
                // coordinates keep only about seven significant digits; CreateGxTrack does the
                // same.
                double lat = (float)coord.Latitude;
                double lon = (float)coord.Longitude;
                var alt = coord.SeaLevelAltitude;

                geo.Coordinates.Add(new Vector(lat, lon, alt));
            }

            return geo;
        }

        private GxTrack CreateGxTrack()
        {
            // Every position contributes one coordinate, one angle, one When string and one
            // SchemaData entry, keeping the four lists aligned by index as
            // CreateTrackFromPlaceMark expects when reading the track back.
            var geo = new GxTrack
            {
                ExtendedData = new ExtendedData()
            };
            
            foreach (var coord in this)
            {
                try
                {
                    var lat = (float)coord.Latitude;
                    var lon = (float)coord.Longitude;
                    var alt = coord.SeaLevelAltitude;

                    var vector = new Vector(lat, lon, alt);

                    // Only the heading is written into the angle, with 0 when the position has
                    // none.
                    var heading = coord.TrueHeading == null ? 0 : coord.TrueHeading.Value;
                    var angle = new Angle(0, heading, 0);

                    // Times are written in round-trip "o" format; a position without a timestamp
                    // gets the current local time instead.
                    var time = coord.TimeStamp.HasValue ? coord.TimeStamp.Value.ToString("o") : DateTime.Now.ToString("o");

                    geo.AddCoordinate(vector);
                    geo.AddAngle(angle);
                    geo.AddWhen(time);

                    geo.ExtendedData.AddSchemaData(Coordinate.CreateCoordinateSchemaData(coord));
                }
                catch (OutOfMemoryException oe)
                {
                    // There is nothing to do but keep what has been processed...should log it in the LocManage
                    App.Logger.Error(oe.Message, oe);
                    // After logging, a collection is forced and the loop stops, so the geometry
                    // keeps only the positions handled before memory ran out.
                    GC.Collect();
                    break;
                }
            }
                        
            return geo;
        }


        private static String GetBalloonStyleId()
        {
            // Shared by CreateTrackStyle for the style id and by CreatePlacemark for the StyleUrl,
            // so both always agree.
            return "track-balloon-template";
        }

        /// <summary>
        /// Creates the track extended data.
        /// </summary>
        /// <param name="schemaId">The schema id.</param>        
        /// <returns></returns>
        private ExtendedData CreateTrackExtendedData(string schemaId)
        {
            // Name, count, note and elapsed time are always written as text; total distance and
            // altitude change are written only when non-zero and not NaN. Custom data goes out as
            // untyped Data elements, which the reader collects back into custom data.
            var eData = new ExtendedData();

            // The relative "#" URL gives a fragment equal to the schema id, the form
            // CreateTrackFromPlaceMark accepts for typed reading.
            var data = new SchemaData
            {
                SchemaUrl = new Uri("#" + schemaId, UriKind.Relative)
            };

            data.AddData(new SimpleData
            {
                Name = NAME,
                Text = Name,                                
            });
            data.AddData(new SimpleData
            {
                Name = COUNT,
                Text = Count.ToString(CultureInfo.InvariantCulture),                                
            });
            data.AddData(new SimpleData
            {
                Name = NOTES,
                Text = Note
            });
            // An absent elapsed time is written as the empty text of a null Nullable.
            data.AddData(new SimpleData
            {
                Name = TOTAL_ELAPSED,
                Text = TotalElapsedTime.ToString(),
            });
                
            // These are doubles that are calculated...
            if (Math.Abs(Distance.Meters - 0) > double.Epsilon && !double.IsNaN(Distance.Meters))
            {
                // Invariant culture guarantees a decimal point rather than a comma in the file
                // whatever the current culture.
                data.AddData(new SimpleData
                {
                    Name = TOTAL_DISTANCE,
                    Text = Distance.Meters.ToString(CultureInfo.InvariantCulture),
                });
            }

            // The altitudeChange field is filled from VerticalDistance; on import the reader
            // ignores this field either way.
            if (Math.Abs(VerticalDistance.Meters - 0) > double.Epsilon &&
                !double.IsNaN(VerticalDistance.Meters))
            {
                data.AddData(new SimpleData
                {
                    Name = ALTITUDE_CHANGE,
                    Text = VerticalDistance.Meters.ToString(CultureInfo.InvariantCulture),
                });
            }

               
            foreach (var cd in _customData)
            {
                eData.AddData(new SharpKml.Dom.Data
                {
                    Name = cd.Key,
                    Value = cd.Value
                });
            }


            eData.AddSchemaData(data);

            return eData;
        }


        /// <summary>
        /// Creates the track schema.
        /// </summary>
        /// <returns></returns>
        internal static Schema CreateTrackSchema()
        {
            // Declares the typed fields that CreateTrackFromPlaceMark matches by name when
            // converting SimpleData; each FieldType string is what Waypoint.TryGetValue receives
            // as the type.
            var schema = new Schema();
            schema.Name = TRACK_SCHEMA_NAME;
            schema.Id = TRACK_SCHEMA_ID;

            schema.AddField(new SimpleField
            {
                FieldType = "string",
                Name = NAME
            });
            schema.AddField(new SimpleField
            {
                FieldType = NOTES,
                Name = NOTES
            });
            schema.AddField(new SimpleField
            {
                FieldType = "double",
                Name = TOTAL_DISTANCE
            });
            schema.AddField(new SimpleField
            {
                FieldType = "timespan",
                Name = TOTAL_ELAPSED
            });
            schema.AddField(new SimpleField
            {
                FieldType = "double",
                Name = ALTITUDE_CHANGE
            });
            schema.AddField(new SimpleField
            {
                FieldType = "int",
                Name = COUNT
            });

            return schema;
        }
        #endregion        
#endregion

        /// <summary>
        /// Saves coordinate stream to file location to the explicitly given file location and path.
        /// </summary>       
        /// <param name="streamPath">The coordinate stream path.</param>        
        public void SyncPath(string streamPath)
        {
            // The wrapped stream writes itself to streamPath; WhenFeatureIsSaved and SyncPath()
            // pass the hash-named cache path here.
            _internalStream.SyncPath(streamPath);            
        }

        #region CSV

        #region Private Statics

        /// <summary>
        /// Shared by all tracks: maps a file path to its content hash, computed through
        /// FileIntegrity.GetFileHash on first Get. After a file changes its entry must be
        /// invalidated, as the save and sync paths do, or the old hash would keep naming the cache.
        /// </summary>
        private static LruCache<string, byte[]> _fileHashes = new LruCache<string, byte[]>(FileIntegrity.GetFileHash, 20);
        #endregion
        

        #region Public Methods

		/// <summary>
        /// Saves to CSV file to the supplied filepath and creates an underlying position track for the track
		/// </summary>
		/// <param name="filepath">The filepath to save the csv file to</param>
		/// <param name="overwrite">If true will delete the file if it exists, otherwise will throw an exception</param>
		/// <exception cref="System.IO.IOException"></exception>		
        public void ToCsv(string filepath, bool overwrite)
        {
            // Filepath is set before writing, so the track refers to the CSV path even if the
            // write throws.
            Filepath = filepath;
            ToCsv(filepath, overwrite, new List<Track> { this });
        }

        void ToCsv(string filepath, bool overwrite, String coordinateStreamPath)
        { 
		    // An existing file is deleted only with overwrite set; otherwise an IOException with
		    // no message is thrown before anything is read.
		    if (File.Exists(filepath))
            {
                if (overwrite)
                {
                    File.Delete(filepath);
                }
                else
                {
                    throw new IOException();
                }
            }

            // Open the coordinate stream and have the CSV parser parse it
            using (FileStream fs = new FileStream(coordinateStreamPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader fileStreamReader = new StreamReader(fs))
            {
                // Copies the CSV found at coordinateStreamPath to filepath row for row, replacing
                // values only in the first data row with the track's details, so the row count and
                // columns stay the same.
                var csvParser = new CsvImporter(fileStreamReader, false);
                var reader = csvParser.GetEnumerableExtraction();

                using (StreamWriter fw = new StreamWriter(filepath))
                {
                    var writer = new CsvExporter(fw);

                    // Write out the header
                    writer.WriteHeader(reader.Header);

                    // Get the type column..the detail column may have commas in it
                    // True / false info for determining if we are has added the timestamp, track name, and any custom info on the first row
                    var headers = CsvHelper.CreateCsvHeaders(reader.Header);
                    // Marks whether the first data row, the only one that carries track details,
                    // has been rewritten yet.
                    var hacked = false;

                    // Iterate through the CSV file rows
                    foreach (var row in reader)
                    {
                        if (!hacked)
                        {
                            hacked = true;
                            // We want to reconstruct the row so that it has the info we need, but without changing the row count
                            var temp = new List<KeyValuePair<CsvHeaders, string>>();

                            // We know that the columns all match up to where they need to, but we're just changing the info
                            var heading = 0;
                            // Pairs each parsed header with the value in the same column, so the
                            // rebuilt row has the header's width and AddTrackInfoToRow can address
                            // columns by index.
                            foreach (var header in headers)
                            {
                                // We are just changing the data
                                temp.Add(new KeyValuePair<CsvHeaders, string>(header, row[heading]));
                                heading++;
                            }

                            // Customize the row data
                            AddTrackInfoToRow(temp, reader.Header);

                            // Write the data back out
                            writer.WriteData(CsvHelper.ToRow(temp));
                        }
                        else
                        {
                            // Every row after the first is copied unchanged.
                            writer.WriteData(row);
                        }
                    }
                }
            }
        }

        public IDictionary<string, string> CustomData
        {
            get
            {
                // Returns the live dictionary, not a copy, so changes through it bypass
                // AddCustomData's duplicate and empty-name checks.
                return _customData;
            }
        }

        /// <summary>
        /// Outputs this track in CSV format using the provided header
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="exporter">The exporter.</param>
        public void ToCsv(IList<String> header, CsvExporter exporter)
        {
            // Takes the current static TrackIndex and advances it, so with an index of 2 every row
            // of this track is built with "T2".
            var index = TrackIndex;
            TrackIndex++;

            ToCsv(index, new CsvPayload(header), exporter);
        }

        /// <summary>
        /// Outputs the tracks into multiple tracks using the same header structure in a CSV file
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="tracks">The tracks.</param>
        /// <exception cref="System.IO.IOException"></exception>        
        public static void ToCsv(string filepath, bool overwrite, IList<Track> tracks)
        {
		    // The existence check and optional delete happen here; the overload called below opens
		    // the file with a StreamWriter, which would truncate an existing file.
		    if (File.Exists(filepath))
            {
                if (overwrite)
                {
                    File.Delete(filepath);
                }
                else
                {
                    throw new IOException(String.Format("File {0} already exists", filepath));
                }
            }

            ToCsv(filepath, tracks);
        }

        private static void SavePayload(CsvPayload payload, string filepath)
        {
            using (var fw = new StreamWriter(filepath))
            {
                var csvExporter = new CsvExporter(fw);

                csvExporter.ExportCsvPayload(payload);
            }
        }

        /// <summary>
        /// Converts this instance to CSV.
        /// </summary>
        /// <returns>The privous track instance as CSV text (multi line)</returns>
        /// <exception cref="System.InvalidOperationException">Failed to serialize  + (Count - coordCount) +  coordinates</exception>        
        public CsvPayload ToCsv()
        {
            // Builds a payload with this track's own header; the null index means every row is
            // built with just "T", and TrackIndex is left unchanged.
            var combinedPayload = new CsvPayload(CreateHeader());

            ToCsv(null, combinedPayload, null);

            return combinedPayload;
        }

        public void ToCsv(CsvPayload combinedPayload)
        {
            // Advances the static TrackIndex like the exporter overload, but appends the rows to
            // the given payload.
            var index = TrackIndex;
            TrackIndex++;

            ToCsv(index, combinedPayload, null);
        }

        internal void ToCsv(int? index, CsvPayload csvPayload, CsvExporter exporter)
        {
            var coordCount = 0;
            var indexString = String.Empty;
            if (index != null)
            {
                indexString = index.ToString();
            }

            // The payload's header decides the column order in both output modes, even when rows
            // go straight to the exporter.
            IList<CsvHeaders> headers = CsvHelper.CreateCsvHeaders(csvPayload.Header);

            foreach (var coord in this)
            {
                var data = Coordinate.ToCsvData(coord, headers, "T" + indexString);
                // Only the first row carries the track details, matching what the readers expect
                // when they start a track from its first row.
                if (coordCount == 0)
                {
                    AddTrackInfoToRow(data, csvPayload.Header);
                }

                // With an exporter, rows are written immediately and the payload keeps no data;
                // without one they accumulate in the payload.
                if (exporter != null)
                {
                    exporter.WriteData(CsvHelper.ToRow(data));
                }
                else
                {
                    csvPayload.AddData(CsvHelper.ToRow(data));
                }

                coordCount++;
            }

            // A stream that yields fewer positions than Count throws after enumeration; the rows
            // already produced stay in the exporter or payload.
            if (coordCount != Count)
            {
                throw new InvalidOperationException("Failed to serialize " + (Count - coordCount) + " coordinates");
            }
        }

        /// <summary>
        /// Adds the track info to row data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="rawHeaders">The raw headers.</param>
        private void AddTrackInfoToRow(IList<KeyValuePair<CsvHeaders, string>> data, IList<string> rawHeaders)
        {
            // Only columns the header already has are filled, and SetFirst fills the first column
            // of each kind; details with no column are dropped without a log entry.
            if (Note != null && CsvHelper.HasColumn(data, CsvHeaders.Notes))
            {
                CsvHelper.SetFirst(data, CsvHeaders.Notes, Note);
            }

            if (Name != null && CsvHelper.HasColumn(data, CsvHeaders.Name))
            {
                CsvHelper.SetFirst(data, CsvHeaders.Name, Name);
            }

            if (Description != null && CsvHelper.HasColumn(data, CsvHeaders.Description))
            {
                CsvHelper.SetFirst(data, CsvHeaders.Description, Description);
            }

            if (TotalElapsedTime != null && CsvHelper.HasColumn(data, CsvHeaders.ElapsedTime))
            {
                CsvHelper.SetFirst(data, CsvHeaders.ElapsedTime, TotalElapsedTime.Value.ToString());
            }

            int index;
            foreach (var cd in _customData)
            {
                // Custom data is placed by matching the raw header text exactly: with header Type,
                // Lat, Lon, Rider and custom data Rider=Ann, column 3 becomes an Unknown entry
                // holding Ann; a key with no column is logged instead.
                index = rawHeaders.IndexOf(cd.Key);
                if (index >= 0)
                {
                    data[index] = new KeyValuePair<CsvHeaders, string>(CsvHeaders.Unknown, cd.Value);
                }
                else
                {
                    App.Logger.Warn(string.Format("Unable to add custom data {0}:{1} to output", cd.Key, cd.Value));
                }
            }
        }

        /// <summary>
        /// Outputs the tracks into multiple tracks using the same header structure in a CSV file
        /// </summary>
        /// <param name="filepath">The filepath to save the csv file to</param>
        /// <param name="tracks">The tracks.</param>
        /// <exception cref="System.IO.IOException"></exception>        
        public static void ToCsv(string filepath, IList<Track> tracks)
        {
            // One header is built across all tracks and written once, then each track streams its
            // rows through the same exporter; the payload is used only for its header.
            var header = GeoFeatureHelper<Track>.CreateHeader(tracks);

            var combinedPayload = new CsvPayload(header);

            // Numbering is local to this call and starts at 1, so rows read T1, T2 and so on
            // regardless of the static TrackIndex.
            var index = 1;

            using (var fw = new StreamWriter(filepath))
            {
                var csvExporter = new CsvExporter(fw);

                csvExporter.WriteHeader(header);

                foreach (var track in tracks)
                {
                    track.ToCsv(index, combinedPayload, csvExporter);

                    index++;
                }
            }
        }

        /// <summary>
        /// Creates the header for this track
        /// </summary>
        /// <returns></returns>
        private IList<string> CreateHeader()
        {
            return GeoFeatureHelper<Track>.CreateHeader(new[] { this });
        }
        #endregion

        #region Private CSV Methods

        private static Track[] FromCsvFile(string filepath, bool quickOpen, out FeatureFileType? fileType)
        {
            // Checked again here because this reader is reached through paths other than FromFile.
            if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
            {
                throw new IOException(string.Format("Filepath {0} doesn't exist", filepath));
            }

            return FromCsv(filepath, quickOpen, out fileType);
        }

        private static void LogExtractionErrors(IEnumerable<CsvParseError> parseErrors)
        {
            if (parseErrors == null)
            {
                return;
            }

            foreach (var error in parseErrors)
            {
                // Each error is logged as its first line number and message, then its raw data on
                // the next line.
                App.Logger.Warn(string.Format("CSV PARSE ERROR {1}: {0}{3}{2}",
                                error.Message, error.LineNumbers.FirstOrDefault(), error.Data,
                                Environment.NewLine));
            }
        }

        /// <summary>
        /// Gets the cached track.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns></returns>
        private static Track GetCachedTrack(string filepath)
        {
            IPositionStream stream;
            // The cache path is derived as WhenFeatureIsSaved and SyncPath() derive it, from the
            // file name without extension plus the content hash from _fileHashes, so a file edited
            // since caching hashes to a different path.
            var cachePath = Locations.GetCachePath(Path.GetFileNameWithoutExtension(filepath), _fileHashes.Get(filepath));
            if (File.Exists(cachePath) && !PositionStreamProvider.CreateStream(cachePath, out stream))
            {
                // Filepath is set so that a later save goes back to the source file.
                return new Track(stream) { Filepath = filepath };                
            }

            return null;
        }

        /// <summary>
        /// Converts a CSV file to a Track list
        /// </summary>
        /// <param name="filepath">The filepath of the CSV file to load</param>
        /// <param name="quickOpen">if set to <c>true</c> [quick open], will take some short cuts on opening the file to expidite opening large files</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>Track or null if nothing can be loaded</returns>
        public static Track[] FromCsv(string filepath, bool quickOpen, out FeatureFileType? fileType)
        {
            // Tries the cache first; then, with quickOpen, a single scan either loads a small
            // single-track file, reports a large file with a null result, or finds several tracks.
            // Only that last case, and every open without quickOpen, fall through to the
            // multi-track reader.
            var cached = GetCachedTrack(filepath);
            if (cached != null)
            {
                fileType = FeatureFileType.SingleFeatureFile;
                return new[] { cached };
            }

            if (quickOpen)
            {
                var track = QuickOpenFile(filepath, out fileType);
                if (fileType == FeatureFileType.SingleFeatureFile && fileType != null)
                {
                    return new[] { track };
                }

                if (fileType == FeatureFileType.LargeFile && fileType != null)
                {
                    return null;                    
                }
            }

            return ReadMultiTrackFile(filepath, quickOpen, out fileType);
        }

        private static Track QuickOpenFile(string filepath, out FeatureFileType? fileType)
        {
            // Reads the file up to twice: a first pass counts rows and compares type values,
            // stopping with LargeFile at row 301 or with MultiFeatureFile at the first differing
            // type; the file is read again to build the track only when every row shares the first
            // row's type.
            bool singleTrack = true;
            fileType = null;
            IList<CsvHeaders> headers;

            using (var fr = new StreamReader(filepath))
            {
                var csvParser = new CsvImporter(fr, false);
                var reader = csvParser.GetEnumerableExtraction();

                // If there are garbage rows, log so the user can tell...otherwise it will come out as a corrupted track
                if (reader.ParseErrors != null)
                {
                    // Parse errors are logged before any rows are read, so malformed rows show up
                    // in the log even when the file opens.
                    LogExtractionErrors(reader.ParseErrors);
                }

                headers = CsvHelper.CreateCsvHeaders(reader.Header);

                // Without a Type column every row's type is the empty string, so the file counts
                // as a single track.
                var typeIndex = headers.IndexOf(CsvHeaders.Type);
                String firstType = null;

                var start = Environment.TickCount;

                IList<string> firstRow = null;
                var count = 0;

                foreach (var row in reader)
                {
                    count++;
                    // Returning here leaves fileType as LargeFile, which FromCsv turns into a null
                    // result.
                    if (count > QUICK_OPEN_SIZE)
                    {
                        fileType = FeatureFileType.LargeFile;
                        return null;
                    }

                    if (firstRow == null)
                    {
                        firstRow = row;
                    }

                    // List is regular and filled and if the type doesn't match store off the detail string
                    var type = typeIndex >= 0 ? row[typeIndex] : string.Empty;
                    // A null type value does not end the scan; only a non-null value different
                    // from the first row's type does.
                    if (firstType == null)
                    {
                        firstType = type;
                    }
                    else if (firstType != type && type != null)
                    {
                        singleTrack = false;
                        fileType = FeatureFileType.MultiFeatureFile;
                        break;
                    }
                }

                var endTime = Environment.TickCount - start;

                App.Logger.DebugFormat("Time to read file {0} ms", endTime);
            }

            if (singleTrack)
            {
                // Create cache dir
                var cachePath = Locations.GetCachePath(Path.GetFileNameWithoutExtension(filepath), FileIntegrity.GetFileHash(filepath));

                IPositionStream stream;
                // The stream's cache path is named as GetCachedTrack looks it up, from the file name
                // without extension and a freshly computed content hash.
                PositionStreamProvider.CreateStream(cachePath, out stream);

                var track = new Track(stream);
                var i = 0;
                using (var fr = new StreamReader(filepath))
                {
                    var csvParser = new CsvImporter(fr, false);
                    var reader = csvParser.GetEnumerableExtraction();

                    foreach (var row in reader)
                    {
                        i++;
                        // The first row supplies the track details as well as the first position,
                        // and i is passed on as the row number.
                        if (i == 1)
                        {
                            PopulateTrackInfoFromRow(row, headers, ref track, reader.Header);
                        }
                        // Positions are added one at a time, so each row writes the statistics to
                        // the store; the 300-row limit bounds that cost.
                        track.Add(Coordinate.GetCoordinateFromCsvRow(row, headers, i));
                    }
                }
                fileType = FeatureFileType.SingleFeatureFile;
                return track;
            }

            return null;
        }
        /// <summary>
        /// Reads a csv that may have multiple tracks
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="quickOpen">if set to <c>true</c> [quick open].</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns></returns>
        private static Track[] ReadMultiTrackFile(string filepath, bool quickOpen, out FeatureFileType? fileType)
        {
            // Reads the file once, starting a new track whenever the Type value differs from the
            // previous row's, so rows must be grouped by track: types T1, T1, T2, T1 give three
            // tracks. Positions are buffered and added in batches of 1000.
            var currentChunk = new List<GnssPosition>(1000);

            using (var fs = new StreamReader(filepath))
            {
                var csvParser = new CsvImporter(fs, false);

                App.Logger.Debug("Reading as multi-track csv file");

                var tracks = new List<Track>();
                // Counts rows from 1; it serves as the row number for coordinates and logs and as
                // the quick-open limit counter.
                var coordCount = 1;
                Track currentTrack = null;
                string longestDetailStr = null;

                var reader = csvParser.GetEnumerableExtraction();

                var headers = CsvHelper.CreateCsvHeaders(reader.Header);

                var typeIndex = headers.IndexOf(CsvHeaders.Type);

                foreach (var row in reader)
                {
                    // List is regular and filled and if the type doesn't match store off the detail string
                    var type = typeIndex >= 0 ? row[typeIndex] : string.Empty;

                    // First track
                    if (longestDetailStr == null)
                    {
                        // The first row starts the first track and fixes the type value that later
                        // rows are compared against.
                        longestDetailStr = type;
                        currentTrack = StartNewTrackFromCsvRow(row, headers, reader.Header, quickOpen);
                    }
                    else if (longestDetailStr != type)
                    {
                        // Buffered positions go to the finished track before switching, so none
                        // are lost at the boundary.
                        currentTrack.AddRange(currentChunk);
                        currentChunk.Clear();

                        // Only add tracks that have a name or more than zero coordinates
                        if (currentTrack.Name != null || currentTrack.Count > 0)
                        {
                            // A track is kept only if it has a name or at least one position.
                            tracks.Add(currentTrack);
                        }

                        // The new track's details come from the row that changed the type, which
                        // is also that track's first position.
                        currentTrack = StartNewTrackFromCsvRow(row, headers, reader.Header, quickOpen);

                        longestDetailStr = type;
                    }

                    // Get the coordinate
                    var coord = Coordinate.GetCoordinateFromCsvRow(row, headers, coordCount);

                    if (coord != null)
                    {
                        currentChunk.Add(coord);
                        // We don't want to add too many track positions at once...they should be added in chunks of 1000
                        if (currentChunk.Count == 1000)
                        {                           
                            // A full buffer of 1000 is flushed and cleared, so statistics are
                            // written once per 1000 rows.
                            currentTrack.AddRange(currentChunk);
                            currentChunk.Clear();
                        }
                    }
                    else
                    {
                        // A row that gives no coordinate is joined with commas for the log and
                        // skipped, while the row counter still advances.
                        var rowString = row.Aggregate(String.Empty,
                                                         (current, item) => current + (item + ","));
                        App.Logger.WarnFormat(
                            "Unable to get coordinate from csv row on line {0}.  Row: {1}", coordCount, rowString);
                    }

                    coordCount++;
                    // With quickOpen the read stops after 300 rows and returns only tracks already
                    // completed; the track in progress and its buffered positions are left out,
                    // and both the MultiFeatureFile and LargeFile flags are set.
                    if (coordCount > QUICK_OPEN_SIZE && quickOpen)
                    {
                        fileType = FeatureFileType.MultiFeatureFile | FeatureFileType.LargeFile;
                        return tracks.ToArray();
                    }
                }

                // This is a dangling track....if it is a blank track we should skip it
                // We skip tracks that don't have ANY rows and don't have a name                
                if (currentTrack != null)
                {                    
                    // Buffered positions are flushed first so the name-or-count test below sees
                    // them.
                    if (currentChunk.Count > 0)
                    {
                        currentTrack.AddRange(currentChunk);
                        currentChunk.Clear();
                    }

                    if (currentTrack.Name != null || currentTrack.Count > 0)
                    {
                        tracks.Add(currentTrack);
                    }
                }

                // Parse errors are logged only after a full read; a quick-open return above skips
                // this.
                LogExtractionErrors(reader.ParseErrors);

                // Only exactly one track gives SingleFeatureFile, so zero tracks are reported as
                // MultiFeatureFile.
                fileType = tracks.Count == 1 ? FeatureFileType.SingleFeatureFile : FeatureFileType.MultiFeatureFile;

                if (fileType == FeatureFileType.SingleFeatureFile)
                {
                    // A single track gets the file path and a cache sync under the file's hash, so
                    // GetCachedTrack can find it next time.
                    tracks[0].Filepath = filepath;
                    tracks[0].SyncPath();
                }
                
                return tracks.ToArray();
            }
        }

        /// <summary>
        /// Starts the new track from CSV row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="rawHeader">The raw header.</param>
        /// <param name="quickOpen">if set to <c>true</c> [quick open].</param>
        /// <returns></returns>
        private static Track StartNewTrackFromCsvRow(IList<String> row, IList<CsvHeaders> headers,
                                                     IList<String> rawHeader, bool quickOpen)
        {
            // The name comes from the Name column of the starting row, or is empty when the header
            // has none.
            var nameIndex = headers.IndexOf(CsvHeaders.Name);
            var name = nameIndex >= 0 ? row[nameIndex] : string.Empty;

            // Open a stream to a temporary position stream
            var streamPath = Locations.GetCachePath(ToCacheName(name), System.IO.MobilePath.GetRandomFileName());

            IPositionStream stream;
            // A random file name next to the sanitised track name keeps tracks with equal or empty
            // names in separate streams.
            PositionStreamProvider.CreateStream(streamPath, out stream);

            var track = new Track(stream);

            // Detail string only exists on the first row
            PopulateTrackInfoFromRow(row, headers, ref track, rawHeader);

            return track;
        }

        /// <summary>
        /// Turns a track name into a single file name component for the cache folder.
        /// </summary>
        /// <param name="name">The track name.</param>
        /// <returns>The name with path separators and other invalid file name characters replaced.</returns>
        private static string ToCacheName(string name)
        {
            // Replaces each invalid file-name character and both slash kinds with '_', so
            // "North/South" becomes "North_South". Null or empty names are returned unchanged.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            var invalid = Path.GetInvalidFileNameChars();
            var chars = name.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '/' || chars[i] == '\\')
                {
                    chars[i] = '_';
                }
            }

            var result = new string(chars);
            // A result made only of dots and spaces has its dots replaced, turning ".." into "__",
            // so it cannot name the current or parent folder.
            return result.Trim('.', ' ').Length == 0 ? result.Replace('.', '_') : result;
        }

        /// <summary>
        /// Populates the track info from row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="currentTrack">The current track.</param>
        /// <param name="originalHeader">The original header.</param>
        private static void PopulateTrackInfoFromRow(IList<string> row, IList<CsvHeaders> headers,
                                                     ref Track currentTrack,
                                                        IList<string> originalHeader)
        {
            // Walks the row column by column against the parsed headers, skipping empty cells;
            // column kinds not handled below are ignored.
            var col = 0;

            foreach (var item in row)
            {
                if (String.IsNullOrEmpty(item))
                {
                    col++;
                    continue;
                }

                switch (headers[col])
                {
                    case CsvHeaders.Type:
                        // Check to make sure the type is 
                        if (item[0] != 'T' && item[0] != 't')
                        {
                            // A Type value not starting with T or t is logged and ends processing
                            // of the row, so details in later columns are not read.
                            App.Logger.Warn(String.Format("Row specified an invalid type of {0}", item));
                            return;
                        }
                        break;
                    case CsvHeaders.Description:
                        currentTrack.Description = item;
                        break;
                    case CsvHeaders.Notes:
                        currentTrack.Note = item;
                        break;
                    case CsvHeaders.Name:
                        currentTrack.Name = item;
                        break;
                    case CsvHeaders.ElapsedTime:
                        if (!string.IsNullOrEmpty(item))
                        {
                            // Try to parse a time out of it, otherwise ignore it
                            object temp;
                            // The TimeSpan type name selects the converter; text that fails to
                            // parse is logged and TotalElapsedTime keeps its earlier value.
                            if (Waypoint.TryGetValue(typeof(TimeSpan).Name, item, out temp))
                            {
                                currentTrack.TotalElapsedTime = (TimeSpan?) temp;
                                break;
                            }

                            App.Logger.Warn(String.Format("Failed to parse elapsed time from {0}", item));
                        }
                        break;
                    case CsvHeaders.Unknown:
                        // Store off as custom data
                        if (!currentTrack.AddCustomData(originalHeader[col], item))
                        {
                            // Unknown columns become custom data under their raw header text; a
                            // duplicate key is logged and dropped.
                            App.Logger.Warn(String.Format("Failed to add custom data {0}:{1}", originalHeader[col], item));
                        }
                        break;
                }

                col++;
            }
        }
        #endregion        
#endregion
        #region Statistics objects
        /// <summary>
        /// Mutable accumulator driven by AddCoordToStatistics; one instance per track lives in
        /// _statistics, and CalculateStatistics builds a throwaway one for a full rescan.
        /// </summary>
        public class TrackStatistics
        {
            /// <summary>
            /// Cached result of StdDevEhe; null means it has not been computed or set yet.
            /// </summary>
            private double? _stdDevEhe;

            public TrackStatistics(GnssPosition firstPosition)
            {            
                // The extremes start at MinValue and MaxValue so the first finite altitude
                // replaces both. The position passed in becomes First but is not counted until it
                // is also given to AddCoordToStatistics.
                MaxAltitude = double.MinValue;
                MinAltitude = double.MaxValue;
                // NaN marks that no altitude has been seen yet, so the first position only sets
                // the baseline.
                PreviousAltitude = double.NaN;
                First = firstPosition;
            }

            public double MaxAltitude { get; set; }
            public double MinAltitude { get; set; }

            public double VerticalDistance { get; set; }

            public GeoDistance Distance { get; set; }

            public double Gain { get; set; }

            public double SumSqEhe { get; set; }

            public double StdDevEhe
            {
                get
                {
                    // If our stdev is zero or an expensive operation like a new coords been added we should retest
                    if (_stdDevEhe == null || StDevN > 0)
                    {
                        // Don't count any coordinates that have a zero eHE (since this means they're not foiled)
                        if (StDevN > 0 && !double.IsNaN(SumSqEhe))
                        {
                            // Recomputed on every read while StDevN is above zero, as the square
                            // root of SumSqEhe over StDevN.
                            _stdDevEhe = Math.Sqrt(SumSqEhe / StDevN);
                        }
                        else
                        {
                            // With no contributors, or after SumSqEhe became NaN, the result is
                            // NaN.
                            _stdDevEhe = double.NaN;
                        }

                    }

                    // A value stored through the internal setter is returned unchanged only while
                    // StDevN is zero; once positions contribute, it is recomputed from the sum.
                    return _stdDevEhe.Value;
                }
                internal set
                {
                    _stdDevEhe = value;
                }
            }

            /// <summary>
            /// Number of positions whose accuracy was added to SumSqEhe; it can be lower than
            /// Count.
            /// </summary>
            public int StDevN { get; set; }

            public GnssPosition LastCoord { get; set; }
            public double AltitudeChange
            {
                get
                {
                    if (First != null && LastCoord != null)
                    {
                        // Net change between the first and the latest position: first at 200 m and
                        // latest at 150 m gives -50.
                        return LastCoord.SeaLevelAltitude - First.SeaLevelAltitude;
                    }

                    return 0;
                }
            }


            public GnssPosition First { get; set; }


            /// <summary>
            /// Altitude of the previously folded position; gain and vertical distance are measured
            /// from it.
            /// </summary>
            public double PreviousAltitude { get; set; }

            /// <summary>
            /// Number of positions folded in so far, incremented once per AddCoordToStatistics
            /// call.
            /// </summary>
            public int Count { get; set; }
        }
        #endregion
    }
}
