/*
 * Carries a newly received position to handlers, fixed at construction.
 */
using System;

namespace SELVEREN.GIS.Positioning
{
    public class GnssPositionReceivedEventArgs : EventArgs
    {
        public GnssPositionReceivedEventArgs(GnssPosition position)
        {
            Position = position;
        }

        public GnssPosition Position { get; private set; }
    }
}
