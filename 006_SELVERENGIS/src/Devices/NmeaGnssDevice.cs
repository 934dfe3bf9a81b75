/*
 * Base of the receivers: a GNSS device that reads NMEA 0183 from its data provider. Raw chunks
 * are split into lines (a partial line waits for the next chunk), each line's checksum is checked
 * and the sentence parsed with NmeaString. The sentences of one epoch, from one GGA to the next,
 * are folded into a GnssPosition (accuracy from GSA/GBS/GST/RRE, course and speed from VTG) and
 * satellite info (GSA + GSV), which are published when the next epoch begins. Fix quality and
 * status changes are raised as they happen.
 */
namespace SELVEREN.GIS.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;
    using SELVEREN.GIS.Nmea;
    using SELVEREN.GIS.Positioning;
    using SELVEREN.GIS.Units;

    /// <summary>
    /// Parsing state is guarded by _parseLock while events are raised outside it, on the thread
    /// that calls ProcessRawNmeaData.
    /// </summary>
    public abstract class NmeaGnssDevice : INmeaGnssDevice, IDisposable
    {
        /// <summary>
        /// Guards the line buffer, the epoch lists, _epochPosition and _lastEpochTime.
        /// </summary>
        private readonly object _parseLock = new object();
        /// <summary>
        /// Holds text after the last '\n', a partial sentence waiting for the next chunk.
        /// </summary>
        private readonly StringBuilder _lineBuffer = new StringBuilder();
        private readonly List<NmeaStringGsa> _epochGsa = new List<NmeaStringGsa>();
        private readonly List<NmeaStringGsv> _epochGsv = new List<NmeaStringGsv>();
        /// <summary>
        /// Null before the first GGA and after Disable; sentences arriving then are still raised
        /// through NmeaReceived but are not folded into any position.
        /// </summary>
        private GnssPosition _epochPosition;
        /// <summary>
        /// Time of the previous GGA; InternalDisable does not reset it, so the first rate after
        /// re-enabling is measured against the last time before disabling.
        /// </summary>
        private DateTime? _lastEpochTime;
        private GnssPositionStatus _status = GnssPositionStatus.Disabled;

        public event EventHandler<GnssDeviceErrorEventArgs> Error;
        public event EventHandler<GnssFixQualityChangedEventArgs> GnssFixQualityChanged;
        public event EventHandler<GnssPositionReceivedEventArgs> GnssPositionReceived;
        public event EventHandler<GnssPositionStatusChangedEventArgs> GnssPositionStatusChanged;
        public event EventHandler<GnssSatelliteInfoReceivedEventArgs> GnssSatelliteInfoReceived;
        public event EventHandler<NmeaEventArgs> GgaReceived;
        public event EventHandler<NmeaEventArgs> NmeaChecksumFailed;
        public event EventHandler<NmeaEventArgs> NmeaParseFailed;
        public event EventHandler<NmeaEventArgs> NmeaReceived;

        public IGnssDataProvider DataProvider { get; protected set; }

        public ReceiverUpdateRates EstimatedUpdateRate { get; private set; }

        /// <summary>
        /// FixQuality and FixType hold the last published values and are the baseline for change
        /// detection.
        /// </summary>
        public FixQuality FixQuality { get; private set; }

        public FixType FixType { get; private set; }

        public GnssPosition Position { get; private set; }

        public GnssSatelliteInfo SatelliteInfo { get; private set; }

        public GnssPositionStatus Status { get { return _status; } }

        public bool IsEnabled { get { return DataProvider != null && DataProvider.IsEnabled; } }

        public void Enable()
        {
            InternalEnable();
        }

        public void Disable()
        {
            InternalDisable();
        }

        /// <summary>
        /// Enable runs on the thread pool, so status events from it are raised on a pool thread.
        /// </summary>
        public Task EnableAsync()
        {
            return Task.Run(new Action(Enable));
        }

        public Task DisableAsync()
        {
            return Task.Run(new Action(Disable));
        }

        /// <summary>
        /// Opens the data provider; the status is NoData until the first sentences arrive.
        /// </summary>
        protected virtual void InternalEnable()
        {
            // Skipped when the provider is already open, so repeated calls do not reopen it.
            if (DataProvider != null && !DataProvider.IsEnabled)
                DataProvider.Enable();
            // Only a Disabled status moves to NoData; a device that is already Ready keeps its
            // status.
            if (_status == GnssPositionStatus.Disabled)
                SetStatus(GnssPositionStatus.NoData);
        }

        protected virtual void InternalDisable()
        {
            if (DataProvider != null && DataProvider.IsEnabled)
                DataProvider.Disable();
            lock (_parseLock)
            {
                _lineBuffer.Length = 0;
                // The pending epoch is dropped without being published, and the partial line with
                // it.
                StartEpoch(null);
            }
            SetStatus(GnssPositionStatus.Disabled);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Splits the chunk into sentences and processes each complete one.
        /// </summary>
        protected void ProcessRawNmeaData(GnssDataReceivedEventArgs e)
        {
            // Lines are split under the lock but processed after it, so no event handler runs
            // while the lock is held.
            var lines = new List<string>();
            lock (_parseLock)
            {
                if (e.ResetMessageOrder)
                    _lineBuffer.Length = 0;
                if (e.Data != null)
                {
                    // Each byte becomes one char; Data takes precedence over DecodedString when
                    // both are set.
                    foreach (var b in e.Data)
                        _lineBuffer.Append((char)b);
                }
                else if (e.DecodedString != null)
                {
                    _lineBuffer.Append(e.DecodedString);
                }

                var text = _lineBuffer.ToString();
                var start = 0;
                int end;
                // For a buffer "$GPGGA...*5B\r\n$GPG" one line "$GPGGA...*5B" is taken and "$GPG"
                // stays buffered.
                while ((end = text.IndexOf('\n', start)) >= 0)
                {
                    // Trimming removes the '\r' and any NULs; lines that end up empty are skipped
                    // below.
                    lines.Add(text.Substring(start, end - start).Trim('\r', '\n', '\0'));
                    start = end + 1;
                }
                _lineBuffer.Remove(0, start);
            }
            foreach (var line in lines)
            {
                if (line.Length > 0)
                    ProcessSentence(line);
            }
        }

        private void ProcessSentence(string line)
        {
            var lines = new List<string> { line };
            var star = line.LastIndexOf('*');
            // The '*' must be third from last, so exactly two checksum characters follow it; a
            // sentence without a checksum is rejected here.
            if (!line.StartsWith("$") || star < 0 || star != line.Length - 3)
            {
                RaiseNmeaParseFailed(new NmeaEventArgs(null, lines) { Message = "Not an NMEA sentence" });
                return;
            }

            NmeaString parsed;
            try
            {
                if (!NmeaString.HasValidChecksum(line))
                {
                    RaiseNmeaChecksumFailed(new NmeaEventArgs(null, lines) { Message = "Checksum failed" });
                    return;
                }
                // A checksum failure is reported separately from a parse failure and stops
                // processing before parsing.
                if (!NmeaString.TryParseString(line, out parsed))
                    parsed = null;
            }
            catch (ArgumentException)
            {
                // An ArgumentException while checking or parsing counts as a parse failure.
                parsed = null;
            }
            if (parsed == null)
            {
                RaiseNmeaParseFailed(new NmeaEventArgs(null, lines) { Message = "Failed to parse" });
                return;
            }

            // Message restores the line end, giving the sentence as it came off the wire.
            var args = new NmeaEventArgs(parsed, lines) { Message = line + "\r\n" };
            RaiseNmeaReceived(args);

            GnssPosition completed = null;
            GnssSatelliteInfo satellites = null;
            lock (_parseLock)
            {
                // A GGA closes the previous epoch and opens the next, so each position is
                // published only when the following GGA arrives, after every sentence that came
                // after its own GGA.
                var gga = parsed as NmeaStringGga;
                if (gga != null)
                {
                    completed = CompleteEpoch(out satellites);
                    StartEpoch(gga);
                }
                else if (_epochPosition != null)
                {
                    FoldIntoEpoch(parsed);
                }
            }
            // Order of events: NmeaReceived, GgaReceived, then the previous epoch's satellite info
            // and position.
            if (parsed is NmeaStringGga)
                Raise(GgaReceived, args);
            if (satellites != null)
            {
                SatelliteInfo = satellites;
                Raise(GnssSatelliteInfoReceived, new GnssSatelliteInfoReceivedEventArgs(satellites));
            }
            // Null on the first GGA, when there was no previous epoch to publish.
            if (completed != null)
                RaiseGnssPositionReceived(new GnssPositionReceivedEventArgs(completed));
        }

        private void StartEpoch(NmeaStringGga gga)
        {
            _epochGsa.Clear();
            _epochGsv.Clear();
            _epochPosition = null;
            if (gga == null)
                return;

            // A GGA without a UTC time is stamped with the current clock.
            var time = gga.UtcTime ?? DateTime.UtcNow;
            // GGA times 10:00:00.0 and 10:00:00.2 give 200 ms; an equal or earlier time leaves the
            // estimate unchanged but still becomes the last time.
            if (_lastEpochTime.HasValue && time > _lastEpochTime.Value)
                EstimatedUpdateRate = ReceiverUpdateRateExtensions.FromMilliseconds((time - _lastEpochTime.Value).TotalMilliseconds);
            _lastEpochTime = time;

            var position = new GnssPosition(time, gga.Latitude ?? String.Empty, gga.Longitude ?? String.Empty, gga.NorthSouthIndicator, gga.EastWestIndicator, gga.MslAltitude)
            {
                FixQuality = gga.FixQuality,
                SatellitesInFix = gga.SatelitesUsed ?? 0,
                GeoidalAltitude = gga.GeoidSeparation,
                Accuracy = new GnssPositionAccuracy(gga.Hdop, null, null),
                ReceiveTime = DateTime.UtcNow
            };
            // Without a GSA in the epoch, a valid fix counts as three-dimensional.
            position.FixType = position.FixQuality == FixQuality.Invalid ? FixType.NotAvailable : FixType.ThreeDimensional;
            _epochPosition = position;
        }

        private void FoldIntoEpoch(NmeaString parsed)
        {
            var position = _epochPosition;
            if (parsed is NmeaStringGsa gsa)
            {
                _epochGsa.Add(gsa);
                // Only the epoch's first GSA sets accuracy and fix type; later ones contribute
                // only to the satellite info.
                if (_epochGsa.Count == 1)
                {
                    position.Accuracy.UpdateFromGsa(gsa);
                    position.FixType = gsa.FixType;
                }
            }
            else if (parsed is NmeaStringGsv gsv)
            {
                _epochGsv.Add(gsv);
            }
            else if (parsed is NmeaStringGbs gbs)
            {
                position.Accuracy.UpdateFromGbs(gbs);
            }
            else if (parsed is NmeaStringGst gst)
            {
                position.Accuracy.UpdateFromGst(gst);
            }
            else if (parsed is NmeaStringRre rre)
            {
                position.Accuracy.UpdateFromRre(rre);
            }
            else if (parsed is NmeaStringVtg vtg)
            {
                position.TrueHeading = vtg.TrueCourse;
                position.MagneticHeading = vtg.MagneticCourse;
                // Without a metric speed the position keeps the speed it was created with.
                if (vtg.MetricSpeed.HasValue)
                    position.Speed = new Speed { KilometersPerHour = vtg.MetricSpeed.Value };
            }
        }

        private GnssPosition CompleteEpoch(out GnssSatelliteInfo satellites)
        {
            // Null when the epoch had neither GSA nor GSV, so the previous SatelliteInfo stays
            // current.
            satellites = _epochGsv.Count > 0 || _epochGsa.Count > 0
                ? new GnssSatelliteInfo(_epochGsa, _epochGsv)
                : null;
            return _epochPosition;
        }

        private void SetStatus(GnssPositionStatus status)
        {
            // No event is raised when the status is unchanged.
            if (_status == status)
                return;
            _status = status;
            Raise(GnssPositionStatusChanged, new GnssPositionStatusChangedEventArgs(status));
        }

        protected virtual bool RaiseError(GnssDeviceErrorEventArgs args)
        {
            return Raise(Error, args);
        }

        protected virtual bool RaiseNmeaParseFailed(NmeaEventArgs args)
        {
            return Raise(NmeaParseFailed, args);
        }

        protected virtual bool RaiseNmeaChecksumFailed(NmeaEventArgs args)
        {
            return Raise(NmeaChecksumFailed, args);
        }

        protected void RaiseNmeaReceived(NmeaEventArgs args)
        {
            Raise(NmeaReceived, args);
        }

        /// <summary>
        /// Makes the position current, raises a fix quality change and the status it implies,
        /// then the position itself.
        /// </summary>
        protected void RaiseGnssPositionReceived(GnssPositionReceivedEventArgs args)
        {
            var position = args.Position;
            Position = position;
            // Compared against the last published values, so only a change raises
            // GnssFixQualityChanged.
            if (position.FixQuality != FixQuality || position.FixType != FixType)
            {
                FixQuality = position.FixQuality;
                FixType = position.FixType;
                Raise(GnssFixQualityChanged, new GnssFixQualityChangedEventArgs(FixQuality, FixType));
            }
            // A published position without a fix moves the status to Initializing, e.g. from
            // NoData on the first position.
            var hasFix = position.FixQuality != FixQuality.Invalid && position.FixType != FixType.NotAvailable;
            SetStatus(hasFix ? GnssPositionStatus.Ready : GnssPositionStatus.Initializing);
            Raise(GnssPositionReceived, args);
        }

        /// <summary>
        /// The delegate arrives as a parameter, so the null check and the call use the same
        /// handlers; handlers run synchronously, and a handler's exception propagates to the
        /// caller.
        /// </summary>
        private bool Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler == null)
                return false;
            handler(this, args);
            return true;
        }
    }
}
