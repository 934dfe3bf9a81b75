using System;
using System.Collections.Generic;
using System.Linq;
using SELVEREN.Common.Core;
using SELVEREN.Common.Logging;

namespace SELVEREN.GIS.Devices
{
    /// <summary>
    /// Receiver manager. Tracks registered receivers.  Can detect receiver type.  Provides
    /// an access point for the current GNSS receiver.
    /// </summary>
    public class GnssReceiverHost : IGnssReceiverHost, IDisposable
    {
        #region Fields

        /// <summary>
        /// Registered receivers.
        /// </summary>
        private readonly List<Type> _registeredReceivers = new List<Type>();
        private readonly IAppServiceProvider _appServiceProvider;
        private readonly ILogger _logger;
        private IGnssDataProvider _dataProvider;
        private IGnssReceiver _current;

        #endregion

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="appServiceProvider"></param>
        public GnssReceiverHost(
            IAppServiceProvider appServiceProvider, ILogger logger)
        {
            _appServiceProvider = appServiceProvider;
            _logger = logger;
            RegisterReceiver<NmeaGnssReceiver>();
        }

        /// <summary>
        /// Register a receiver for data detection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void RegisterReceiver<T>() where T : GnssReceiver
        {
            var receiver = typeof(T);
            if (_registeredReceivers.Contains(receiver))
            {
                return;
            }
            if (_registeredReceivers.Any(registered => registered == receiver))
            {
                return;
            }
            _registeredReceivers.Insert(0, receiver);
            _logger.DebugFormatted("Registered receiver: '{0}'", receiver);
        }

        /// <summary>
        /// Detect then receiver type.  This will attempt to create an appropriate GPS object based on the
        /// data from the input stream.
        /// </summary>
        /// <returns>True if the receiver was detected</returns>
        public bool DetectReceiverType()
        {
            var receiver = DetectReceiverType(_dataProvider, true);
            if (receiver != null)
            {
                _logger.InfoFormatted("setting current receiver to {0}", receiver.ReceiverName);
                Current = receiver;
                return true;
            }
            // Detection failed.  Disable the comm port.
            _dataProvider.Disable();

            return false;
        }

        /// <summary>
        /// Detect then receiver type.  This will attempt to create an appropriate GPS object based on the
        /// data from the input stream.
        /// </summary>
        /// <returns>True if the receiver was detected</returns>
        public IGnssReceiver DetectReceiverType(IGnssDataProvider provider)
        {
            return DetectReceiverType(provider, false);
        }

        /// <summary>
        /// Detect then receiver type.  This will attempt to create an appropriate GPS object based on the
        /// data from the input stream.
        /// </summary>
        /// <returns>True if the receiver was detected</returns>
        public IGnssReceiver DetectReceiverType(IGnssDataProvider provider, bool leaveEnabled)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            IGnssReceiver receiver = null;
            provider.Enable();
            foreach (var type in _registeredReceivers)
            {
                var r = (GnssReceiver)_appServiceProvider.Get(type);
                var result = r.Detect(provider);
                if (result == DetectionResult.Success)
                {
                    _logger.InfoFormatted("Detected receiver type {0}", r);
                    receiver = r;
                    break;
                }
                _logger.DebugFormatted("Failed to detect required data for {0}", r);
                if (result == DetectionResult.ErrorOut)
                {
                    // No point in going on.
                    _logger.WarnFormatted("Detection errored out on {0}", r.ReceiverName);
                    break;
                }
            }
            if (!leaveEnabled)
            {
                provider.Disable();
            }
            return receiver;
        }

        /// <summary>
        /// Return the current receiver
        /// </summary>
        public IGnssReceiver Current
        {
            get
            {
                return _current;
            }
            private set
            {
                var orig = _current;
                if (orig != null)
                {
                    orig.Error -= OnReceiverError;
                }
                _current = value;
                if (orig != _current)
                {
                    if (value != null)
                    {
                        value.Error += OnReceiverError;
                    }
                    // Dispose of the last instance if it is capable
                    var d = orig as GnssReceiver;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                    // Changed. Tell the world about it.
                    RaiseCurrentGnssDeviceChanged();
                }
            }
        }

        private void OnReceiverError(object sender, GnssDeviceErrorEventArgs e)
        {
            RaiseReceiverError(e);
        }

        #region IGnssReceiverHost Members

        /// <summary>
        /// Handle receiver error events.
        /// </summary>
        public event EventHandler<GnssDeviceErrorEventArgs> ReceiverError;

        /// <summary>
        /// Update the active data provider.
        /// </summary>
        /// <param name="dataProvider"></param>
        public void UpdateDataProvider(IGnssDataProvider dataProvider)
        {
            if (dataProvider == null)
            {
                throw new ArgumentNullException("dataProvider");
            }
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// Event handler.  Raised when the current GNSS device is changed.
        /// </summary>
        public event EventHandler CurrentGnssDeviceChanged;

        /// <summary>
        /// Dispose any current GNSS receiver and cleanup.
        /// </summary>
        public void Dispose()
        {
            if (_current != null && _current.IsEnabled)
            {
                _logger.Info("Disposing current receiver connection");
                _current.Disable();
            }
            if (_current != null)
            {
                _current.Error -= OnReceiverError;
            }
            var d = _current as GnssReceiver;
            if (d != null)
            {
                d.Dispose();
            }
            _current = null;
            RaiseCurrentGnssDeviceChanged();
        }

        #endregion

        /// <summary>
        /// Raise the current receiver changed event.
        /// </summary>
        protected virtual void RaiseCurrentGnssDeviceChanged()
        {
            var h = CurrentGnssDeviceChanged;
            if (h != null)
            {
                h(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raise the receiver error event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseReceiverError(GnssDeviceErrorEventArgs e)
        {
            var h = ReceiverError;
            if (h != null)
            {
                h(this, e);
            }
        }
    }
}
