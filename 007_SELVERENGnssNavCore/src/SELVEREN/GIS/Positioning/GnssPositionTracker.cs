/*
 * Records the positions a GNSS device reports into a track. A position is dropped when its PDOP is over
 * the threshold, or when it is nearer than the minimum time or the minimum distance to the last kept one;
 * the rest are added to the track. While it runs it keeps the backlight on and the device from suspending.
 */
using System;
using System.Power;
using SELVEREN.GIS.Devices;
using SELVEREN.GIS.Geometry;
using SELVEREN.GIS.Units;
using SELVEREN.GnssNav.Core.Data;

namespace SELVEREN.GIS.Positioning
{
    public class GnssPositionTracker : IDisposable
    {
        private readonly IGnssDevice _device;
        private GnssPosition _last;

        public GnssPositionTracker(IGnssDevice device, Track track)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (track == null) throw new ArgumentNullException("track");
            _device = device;
            Track = track;
            PdopThreshold = double.MaxValue;
        }

        public Track Track { get; private set; }

        public bool IsRunning { get; private set; }

        public double PdopThreshold { get; set; }

        public TimeSpan? MinimumTime { get; set; }

        public GeoDistance? MinimumDistance { get; set; }

        public bool PreventBacklightDim { get; set; }

        public bool PreventDeviceSuspend { get; set; }

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            if (PreventBacklightDim) PowerManagement.SetBacklightOn();
            _device.GnssPositionReceived += OnPositionReceived;
        }

        public void Stop()
        {
            if (!IsRunning) return;
            _device.GnssPositionReceived -= OnPositionReceived;
            IsRunning = false;
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnPositionReceived(object sender, GnssPositionReceivedEventArgs e)
        {
            if (PreventDeviceSuspend || PreventBacklightDim) PowerManagement.ResetIdleTimer();

            var position = e.Position;
            if (position == null || !IsWanted(position)) return;

            Track.Add(position);
            _last = position;
        }

        private bool IsWanted(GnssPosition position)
        {
            var pdop = position.Accuracy != null ? position.Accuracy.PositionalDilution : null;
            if (pdop.HasValue && pdop.Value > PdopThreshold) return false;
            if (_last == null) return true;

            var time = position.TimeStamp ?? position.ReceiveTime;
            var lastTime = _last.TimeStamp ?? _last.ReceiveTime;
            if (MinimumTime.HasValue && time.HasValue && lastTime.HasValue && time.Value - lastTime.Value < MinimumTime.Value)
                return false;

            return !MinimumDistance.HasValue || !(GreatCircle.GetDistance(_last, position) < MinimumDistance.Value);
        }
    }
}
