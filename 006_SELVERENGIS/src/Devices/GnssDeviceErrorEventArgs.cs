/*
 * Carries an error of a GNSS device or data provider, and whether it stops the device.
 */
using System;

namespace SELVEREN.GIS.Devices
{
    public class GnssDeviceErrorEventArgs : EventArgs
    {
        public GnssDeviceErrorEventArgs(Exception exception, bool fatal)
        {
            Exception = exception;
            Fatal = fatal;
        }

        public Exception Exception { get; private set; }

        public bool Fatal { get; private set; }
    }
}
