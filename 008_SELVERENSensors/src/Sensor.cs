/*
 * Reads sensor data on a fixed schedule. Each instance owns a timer that calls the subclass's
 * SendCurrentData every UpdateInterval milliseconds, starting as soon as the constructor sets the
 * interval. Whether the device has sensors is decided once per process from whether a single
 * system file exists. Compass declination is a process-wide value passed straight through to
 * SensorControl. Dispose stops the timer and calls SensorControl.RemoveListener.
 */
using System;
using System.IO;
using System.Threading;

namespace SELVEREN.Sensors
{
    /// <summary>
    /// Acts as a base class for all sensors available on the Windows Mobile platform.
    /// </summary>
    public abstract class Sensor : ISensor
    {
        /// <summary>
        /// Guards _timer so that replacing it in ConfigureTimer and releasing it in Dispose cannot
        /// interleave.
        /// </summary>
        private readonly object _timerLock = new object();
        private Timer _timer;
        private int _updateInterval;

        static Sensor()
        {
            // Both flags depend on this one file, so they are always equal.
            if (File.Exists(@"\Windows\jssensor.dll"))
            {
                HasAccelerometer = true;
                HasCompass = true;
            }
            else
            {
                HasAccelerometer = false;
                HasCompass = false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Sensor class with the specified update interval.
        /// </summary>
        /// <param name="updateInterval">The time interval, in milliseconds, between sensor data reads.</param>
        protected Sensor(int updateInterval)
        {
            // Setting the property enforces the 100 ms minimum and starts the timer here, before
            // any derived constructor body runs, so the first SendCurrentData call can happen on a
            // timer thread before the subclass has finished initializing.
            UpdateInterval = updateInterval;
        }

        /// <summary>
        /// Indicates that the device has an accelerometer.
        /// </summary>
        public static bool HasAccelerometer { get; private set; }

        /// <summary>
        /// Indicate that the device has a compass.
        /// </summary>
        public static bool HasCompass { get; private set; }

        /// <summary>
        /// Gets or sets the time interval, in milliseconds, between each sensor data read.
        /// </summary>
        public int UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                // For example, 50 throws and leaves the previous interval and timer unchanged,
                // while 100 is accepted.
                if (value < 100)
                {
                    throw new SensorException("The update interval cannot be less than 100 milliseconds.");
                }

                _updateInterval = value;
                ConfigureTimer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_timerLock)
                {
                    // Clearing the field lets a repeated Dispose skip the timer.
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }

                SensorControl.RemoveListener();
            }
        }

        private void ConfigureTimer()
        {
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                }

                // A due time of 0 fires the first read at once, then every UpdateInterval ms, so
                // each accepted interval change restarts this schedule.
                _timer = new Timer(WhenTimerTicks, null, 0, UpdateInterval);
            }
        }

        private void WhenTimerTicks(object state)
        {
            // Runs on a thread-pool thread, and if a read takes longer than the interval, the next
            // tick can run at the same time.
            SendCurrentData();
        }

        protected abstract void SendCurrentData();

        /// <summary>
        /// Contains information and settings that apply to the Compass sensor only.
        /// </summary>
        public static class Compass
        {
            /// <summary>
            /// Gets or sets the degrees of easterly or westerly offset from true north that allows you 
            /// to determine the orientation of the device from model and actual geographic north.
            /// </summary>
            public static double MagneticDeclination
            {
                get { return SensorControl.MagneticDeclination; }
                set { SensorControl.MagneticDeclination = value; }
            }
        }
    }
}
