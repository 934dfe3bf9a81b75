/*
 * Carries a receiver's new position status to handlers, fixed at construction.
 */
using System;

namespace SELVEREN.GIS.Positioning
{
    public class GnssPositionStatusChangedEventArgs : EventArgs
    {
        public GnssPositionStatusChangedEventArgs(GnssPositionStatus positionStatus)
        {
            Status = positionStatus;
        }

        public GnssPositionStatus Status { get; private set; }
    }
}
