/*
 * Carries the new baud rate of a receiver after it has been changed.
 */
using System;

namespace SELVEREN.GIS.Devices
{
    public class BuadRateChangedEventArgs : EventArgs
    {
        public BuadRateChangedEventArgs(int baudRate)
        {
            BaudRate = baudRate;
        }

        public int BaudRate { get; private set; }
    }
}
