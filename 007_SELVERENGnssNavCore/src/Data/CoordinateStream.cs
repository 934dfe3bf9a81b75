/*
 * Stores a position track as CSV rows in one file and serves its first point, its last point and
 * all its points. Open creates the file with a localized header when it is new or empty, and the
 * track is then writable. An existing non-empty file opens read-only: its header is parsed and its
 * rows may be scanned to set the count and endpoints. Add writes each point either directly
 * through the exporter or through a queue that one background task drains, and Close completes
 * that queue and waits for it before releasing the streams. Enumeration replays a small in-memory
 * cache when that cache holds the whole track; otherwise it rereads the file through a separate
 * read handle.
 */
namespace SELVEREN.GnssNav.Core.Data
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using SELVEREN.GIS.Positioning;
    using SELVEREN.GnssNav.Core.Csv;

    public class CoordinateStream : IEnumerable<GnssPosition>, IDisposable
    {
        #region Constants

        private const int FLUSH_TIMEOUT = 500;

        #endregion

        /// <summary>
        /// Guards creation and retirement of the background queue together with _isRunning, and the
        /// cache on the queued-write path, since callers and the writer task both touch them.
        /// </summary>
        private readonly object _gate = new object();

        private IList<CsvHeaders> _csvHeaders;

        private CsvExporter _exporter;

        private CsvImporter _importer;

        private readonly string _originalFilepath;

        private IList<string> _rawHeader;

        private StreamReader _reader;

        private FileStream _stream;

        private StreamWriter _writer;

        /// <summary>
        /// Holds the number of rows in the track; Int32.MaxValue marks a count that is unknown
        /// because the file was not fully read, and it still lets Start and End pass their empty
        /// checks.
        /// </summary>
        private int _count;

        private GnssPosition _end;

        private GnssPosition _start;

        private bool _isRunning;

        private bool _isReadonly;

        private bool _isOpened;

        /// <summary>
        /// Set when Add had to open the file itself; the background writer then closes the track
        /// once its queue is drained.
        /// </summary>
        private bool _autoOpened;

        /// <summary>
        /// Holds added points while it still mirrors the whole track (_cacheHasCompleteStream), so
        /// enumeration can skip rereading the file.
        /// </summary>
        private Queue<GnssPosition> _inMemoryCache = new Queue<GnssPosition>();

        /// <summary>
        /// Exists only while the writer task runs; that task sets it back to null when it ends.
        /// </summary>
        private BlockingCollection<GnssPosition> _blockingCollection;

        /// <summary>
        /// Signalled by the writer task as its last step, so Close can wait for queued rows to
        /// reach the file.
        /// </summary>
        private readonly AutoResetEvent _blockingEvent = new AutoResetEvent(false);

        private bool _syncWrite = false;

        private bool _cacheHasCompleteStream = false;

        /// <summary>
        /// Shares the source's open stream, reader, writer, parsers and endpoints rather than
        /// opening new ones; the open, read-only and write-mode flags and the cache are not copied,
        /// so the copy starts with IsOpened false.
        /// </summary>
        public CoordinateStream(CoordinateStream stream)
        {
            this._csvHeaders = stream._csvHeaders;
            this._exporter = stream._exporter;
            this._importer = stream._importer;
            this._originalFilepath = stream._originalFilepath;
            this._rawHeader = stream._rawHeader;
            this._reader = stream._reader;
            this._stream = stream._stream;
            this._writer = stream._writer;
            this._count = stream._count;
            this._end = stream._end;
            this._start = stream._start;
        }

        public CoordinateStream(string filepath)
        {
            _originalFilepath = filepath;
        }

        #region Public methods

        public string CoordinateStreamPath
        {
            get { return _originalFilepath; }
        }

        public virtual void Open()
        {
            this.Open(false);
        }

        public virtual void Open(bool synchronizeWrite)
        {
            this.Open(synchronizeWrite, true);
        }

        public virtual void Open(bool synchronizeWrite, int readLines)
        {
            Open(synchronizeWrite, true, readLines);
        }

        public virtual void Open(bool synchronizeWrite, bool read)
        {
            Open(synchronizeWrite, read, Int32.MaxValue);
        }

        /// <summary>
        /// The second flag is passed in the readFile position of the four-argument overload, so
        /// Open() and Open(bool) read the whole file, while synchronizeWrite sets the write mode.
        /// </summary>
        private void Open(bool synchronizeWrite, bool isSynchronous, int maxLinesRead)
        {
            Open(FileAccess.ReadWrite, synchronizeWrite, isSynchronous, maxLinesRead);
        }

        public void Open(FileAccess access)
        {
            Open(access, false, true, Int32.MaxValue);
        }

        public void Open(FileAccess access, int maxLinesToRead)
        {
            Open(access, false, true, maxLinesToRead);
        }

        public virtual void Open(FileAccess access, bool isSynchronous, bool readFile, int lines)
        {
            // With read-write access, other handles may only read, which still lets Enumerator
            // open its own read handle; read-only or write-only access also lets other handles
            // write.
            var share = access == FileAccess.ReadWrite ? FileShare.Read : FileShare.ReadWrite;
            _isOpened = true;

            // Checked before OpenOrCreate, since after that call the file always exists.
            var fileExists = File.Exists(_originalFilepath);
            _stream = File.Open(_originalFilepath, FileMode.OpenOrCreate, access, share);

            if (access == FileAccess.Write || access == FileAccess.ReadWrite)
            {
                _writer = new StreamWriter(_stream);
                _exporter = new CsvExporter(_writer);
            }
            if (access == FileAccess.Read || access == FileAccess.ReadWrite)
            {
                _reader = new StreamReader(_stream);
                _importer = new CsvImporter(_reader, false);
            }

            // A new, unreadable or empty file gets a fresh localized header and the default column
            // mapping and starts writable; the empty cache then counts as the complete track. A
            // write-only handle on a file with rows appends after them and writes no header.
            if ((!fileExists) || !_stream.CanRead || (_stream.Length <= 0))
            {
                _rawHeader = CsvHelper.CreateLocalizedCsvHeader();
                if (_exporter != null)
                {
                    if (_stream.Length > 0)
                        _stream.Seek(0, SeekOrigin.End);
                    else
                        _exporter.WriteHeader(_rawHeader);
                }
                _csvHeaders = CsvHelper.DefaultCsvHeader;

                _isReadonly = false;
                _cacheHasCompleteStream = true;
            }
            else
            {
                // An existing file keeps its own header, and the column mapping is built from it.
                _rawHeader = _importer.GetHeader();

                _isReadonly = true; // Disable editing
                _csvHeaders = CsvHelper.CreateCsvHeaders(_rawHeader);
                _count = 0;

                if (readFile && lines > 0)
                {
                    Read(lines);
                }
                else
                {
                    // Without a read the size is unknown, so the count becomes Int32.MaxValue
                    // instead of zero, which keeps Start and End from reporting an empty track.
                    _count = Int32.MaxValue;
                }
            }

            _syncWrite = isSynchronous;
        }

        public void Read()
        {
            Read(Int32.MaxValue);
        }

        /// <summary>
        /// Walks the rows once, counting them, keeping the first row as _start and the last as
        /// _end, then logs timing and row parse errors.
        /// </summary>
        private void Read(int lines)
        {
            _cacheHasCompleteStream = false;
            _count = 0;
            int starttime = Environment.TickCount;
            EnumerableCsvExtraction extraction = _importer.GetEnumerableExtraction();
            int sectime = Environment.TickCount - starttime;
            App.Logger.DebugFormat("Time to get CSV extraction: {0} ms", sectime);

            GnssPosition lastPosition = null;

            foreach (IList<string> row in extraction)
            {
                _count++;
                var coordinate = Coordinate.GetCoordinateFromCsvRow(row, _csvHeaders, _count + 1);

                if (_count == 1)
                {
                    _start = coordinate;
                }
                // OnAdd fires only during a bounded read; the full Read() passes Int32.MaxValue
                // and skips it.
                if ((lines < Int32.MaxValue) && (lines > 0) && (coordinate != null))
                {
                    OnAdd(coordinate);
                }
                // Reading stops once more than lines rows have been seen: _end stays unset and the
                // count becomes Int32.MaxValue. For example, lines = 100 stops on row 101, after
                // that row has already gone to OnAdd.
                if (Count > lines)
                {
                    sectime = Environment.TickCount - starttime;
                    App.Logger.DebugFormat("Time to read {1} lines of CSV extraction: {0} ms", sectime, Count);
                    _count = Int32.MaxValue;
                    return;
                }

                lastPosition = coordinate;
            }
            _end = lastPosition;

            sectime = Environment.TickCount - starttime;
            App.Logger.DebugFormat("Time to read {1} lines of CSV extraction: {0} ms", sectime, Count);


            // Reached only when the loop runs to the end; an early stop returns before any errors
            // are logged.
            foreach (CsvParseError err in extraction.ParseErrors)
            {
                App.Logger.ErrorFormat("CSV parse error when reading coordinate stream at line {1}: {0} ", err.Message, err.LineNumbers);
            }
        }

        public virtual void Close()
        {
            if (!_isOpened)
            {
                return;
            }

            // Cleared first so that any later Close, including the one the writer task makes for
            // an auto-opened track, returns at once.
            _isOpened = false;

            bool flushed = false;
            lock(_gate)
            {
                if (_blockingCollection != null)
                {
                    // CompleteAdding lets the writer's consuming loop end after the rows already
                    // queued; the wait is capped at one second.
                    _blockingCollection.CompleteAdding();
                    flushed = true;
                }
            }
            if (flushed)
            {
                _blockingEvent.WaitOne(1000);
            }

            lock (_gate)
            {
                if (_blockingCollection != null)
                {
                    _blockingCollection.Dispose();
                    _blockingCollection = null;
                }
            }

            // The writer is closed before the reader and the stream so that its buffered text is
            // written to the file first.
            if (_writer != null)
            {
                _writer.Close();
            }
            if (_reader != null)
            {
                _reader.Close();
            }
            if (_stream != null)
            {
                _stream.Close();
            }
            _stream = null;
            _writer = null;
            _reader = null;
            _importer = null;
            _exporter = null;
        }

        public bool IsOpened
        {
            get { return _isOpened; }
        }

        public bool IsReadonly
        {
            get { return _isReadonly; }
        }

        public GnssPosition Start
        {
            get
            {
                // A count below one means nothing was read or added; an Int32.MaxValue count from
                // a partial or skipped read passes this check.
                if (Count < 1)
                {
                    return null;
                }
                if (_start != null)
                {
                    return _start;
                }

                // With no known first point, queued rows are pushed to the file and the first row
                // is read back through a new Enumerator; if the file still has no rows, the first
                // queued point is returned instead.
                lock (_gate)
                {
                    Flush();
                    var coordinate = _start ?? (_start = this.FirstOrDefault());
                    if (coordinate == null)
                    {
                        var queued = _blockingCollection != null ? _blockingCollection.Count : 0;
                        App.Logger.ErrorFormat("Requested first coordinate but file has not been written.  Buffer count {0}", queued);
                        if (queued > 0)
                        {
                            return _blockingCollection.FirstOrDefault();
                        }
                    }
                    return coordinate;
                }
            }
        }

        public GnssPosition End
        {
            get
            {
                if ((_end == null) && (Count < 1))
                {
                    return null;
                }
                return _end ?? (_end = Enumerable.Last(this));
            }
        }

        public int? Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Deletes the track
        /// </summary>
        public void Dispose()
        {
            // Clears the cache so that no points stay in memory once the file is removed.
            _cacheHasCompleteStream = false;
            _inMemoryCache.Clear();

            Delete();
        }

        public void DeleteCoordinateStream()
        {
            Delete();
        }

        /// <summary>
        /// Deletes the coordinate stream and also closes the file
        /// </summary>
        public virtual void Delete()
        {
            // Close releases this object's handle before the delete; an IOException from the
            // delete is logged, not rethrown.
            Close();
            if (File.Exists(_originalFilepath))
            {
                try
                {
                    File.Delete(_originalFilepath);
                }
                catch (IOException ioe)
                {
                    App.Logger.Error(ioe.Message, ioe);
                }
            }
        }

        public IEnumerator<GnssPosition> GetEnumerator()
        {
            // The cache is used only while it holds every point, which the count comparison
            // confirms; otherwise rows are reread from the file.
            if (_cacheHasCompleteStream && (Count == _inMemoryCache.Count))
            {
                return _inMemoryCache.GetEnumerator();
            }
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// LINQ calls made through IEnumerable&lt;GnssPosition&gt;, such as FirstOrDefault in
        /// Start, come here and always reread the file.
        /// </summary>
        IEnumerator<GnssPosition> IEnumerable<GnssPosition>.GetEnumerator()
        {
            return new Enumerator(this);
        }

        public GnssPosition First()
        {
            return Start;
        }

        public GnssPosition Last()
        {
            return End;
        }

        public bool Synchronized
        {
            get { return _syncWrite; }
            set { _syncWrite = value; }
        }

        public void Add(GnssPosition item)
        {
            this.Add(item, true);
        }

        public void Add(GnssPosition item, bool write)
        {
            // Any file that opens with existing content is read-only, so Add works only on a track
            // that started empty.
            if (this.IsReadonly)
            {
                throw new InvalidOperationException("This track is readonly");
            }

            // Opens with read-write access and queued writes, and records this so the writer task
            // closes the file once drained.
            if (!this.IsOpened)
            {
                _autoOpened = true;
                this.Open();
            }

            // The first point added to an empty track becomes the start; every added point becomes
            // the end.
            if ((_start == null) && (Count == 0))
            {
                _start = item;
            }
            _end = item;

            if (write)
            {
                // Writes on the calling thread and returns early, which is why OnAdd is called
                // here and not at the end.
                if (this.Synchronized)
                {
                    var pairs = Coordinate.ToCsvData(item, _csvHeaders);
                    _exporter.WriteData(CsvHelper.ToRow(pairs));
                    _count++;
                    OnAdd(item);
                    return;
                }
                lock (_gate)
                {
                    // The cache takes written points only while it is still complete; after it
                    // passes 50 points it is emptied, and enumeration rereads the file from then
                    // on.
                    if (_cacheHasCompleteStream)
                    {
                        _inMemoryCache.Enqueue(item);
                        if (_inMemoryCache.Count > 50)
                        {
                            _inMemoryCache.Clear();
                            _cacheHasCompleteStream = false;
                        }
                    }

                    // Only one writer task runs at a time; the first queued point creates the
                    // queue and starts the task.
                    if (!_isRunning)
                    {
                        _isRunning = true;
                        _blockingCollection = new BlockingCollection<GnssPosition>(new ConcurrentQueue<GnssPosition>());

                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                _blockingEvent.Reset();

                                // Blocks while the queue is empty and ends only after
                                // CompleteAdding once every queued point is taken, so rows are
                                // written in queue order.
                                foreach (GnssPosition item2 in _blockingCollection.GetConsumingEnumerable())
                                {
                                    var pairs2 = Coordinate.ToCsvData(item2, _csvHeaders);
                                    lock (_gate)
                                    {
                                        _exporter.WriteData(CsvHelper.ToRow(pairs2));
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                App.Logger.Error(exc.Message, exc);
                            }
                            finally
                            {
                                // Resetting _isRunning and the queue under the lock makes the next
                                // Add start a new writer; the event is set last, so Close's wait
                                // returns only after this cleanup.
                                lock (_gate)
                                {
                                    _isRunning = false;
                                    _blockingCollection = null;
                                }
                                if (_autoOpened)
                                {
                                    Close();
                                }
                                _blockingEvent.Set();
                            }
                        }, CancellationToken.None, TaskCreationOptions.PreferFairness, TaskScheduler.Default);
                    }
                    _blockingCollection.Add(item);
                    // The count rises when a point is queued, before that point reaches the file.
                    _count++;
                }
            }
            else
            {
                // Unwritten points live only in the cache, which then counts as the whole track;
                // past 300 points the oldest is dropped and the cache is no longer complete, while
                // Count still includes every point.
                _inMemoryCache.Enqueue(item);
                _cacheHasCompleteStream = true;

                if (_inMemoryCache.Count > 300)
                {
                    _cacheHasCompleteStream = false;
                    _inMemoryCache.Dequeue();
                }

                _count++;
            }

            OnAdd(item);
        }

        /// <summary>
        /// Wait for writer buffer to be empty
        /// </summary>
        public void Flush()
        {
            if (_writer != null)
            {
                var starttime = Environment.TickCount;

                // Copied to a local because the writer task can set the field to null at any
                // moment.
                var tempBlockingCollection = _blockingCollection;
                if (tempBlockingCollection != null)
                {
                    GnssPosition item;
                    // Queued points are taken and written on the calling thread while the writer
                    // task may still be writing others, so file order can differ from add order.
                    while (tempBlockingCollection.TryTake(out item))
                    {
                        App.Logger.Warn("Stealing from blocking collection. Coordinates could be out of sync.");
                        var pairs = Coordinate.ToCsvData(item, _csvHeaders);
                        lock (_gate)
                        {
                            _exporter.WriteData(CsvHelper.ToRow(pairs));
                        }
                    }
                }
        
                lock (_gate)
                {
                    _writer.Flush();
                }
            }
            else
            {
                App.Logger.Info("Flush called on coordinate stream but it was not open");
            }
        }

        #region Virtual methods

        /// <summary>
        /// Called once for each added point and for each row of a bounded Read; does nothing in
        /// this class.
        /// </summary>
        protected virtual void OnAdd(GnssPosition item)
        {
        }

        #endregion

        #endregion


        /// <summary>
        /// Reads rows through its own read-only FileStream opened with FileShare.ReadWrite, so it
        /// works while the track holds the file open for writing. Each row is mapped with the
        /// track's column mapping, or the default header when it has none, and line number -1.
        /// </summary>
        internal class Enumerator : IEnumerator<GnssPosition>
        {
            private readonly IList<CsvHeaders> _csvHeaders;

            private readonly IEnumerator<IList<string>> _csvEnumerator;

            private readonly EnumerableCsvExtraction _extraction;

            private readonly StreamReader _importStream;

            private readonly FileStream _fstream;

            public Enumerator(CoordinateStream track)
            {
                _csvHeaders = track._csvHeaders ?? CsvHelper.DefaultCsvHeader;
                _fstream = new FileStream(track.CoordinateStreamPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
                _importStream = new StreamReader(_fstream);

                var csvImporter = new CsvImporter(_importStream, false);
                _extraction = csvImporter.GetEnumerableExtraction();
                _csvEnumerator = _extraction.GetEnumerator();

            }

            /// <summary>
            /// Disposes the row enumerator before the reader and the file it reads from.
            /// </summary>
            public void Dispose()
            {
                _csvEnumerator.Dispose();
                _importStream.Dispose();
                _fstream.Dispose();
            }

            public bool MoveNext()
            {
                return _csvEnumerator.MoveNext();
            }

            public void Reset()
            {
                _csvEnumerator.Reset();
            }

            public GnssPosition Current
            {
                get
                {
                    return Coordinate.GetCoordinateFromCsvRow(_csvEnumerator.Current, _csvHeaders, -1);
                }
            }

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            GnssPosition IEnumerator<GnssPosition>.Current
            {
                get { return this.Current; }
            }
        }
    }
}
