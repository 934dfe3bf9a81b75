namespace SELVEREN.GIS.Devices
{
    public enum ReceiverUpdateRates
    {
        /// <summary>
        /// Zero updates per second (paused) Received by poll only.
        /// </summary>
        Zero = 0,

        /// <summary>
        /// One updates per second.
        /// </summary>
        One = 1,

        /// <summary>
        /// Two updates per second.
        /// </summary>
        Two = 2,

        /// <summary>
        /// Four updates per second.
        /// </summary>
        Four = 4,

        /// <summary>
        /// Five updates per second.
        /// </summary>
        Five = 5,

        /// <summary>
        /// Ten updates per second.
        /// </summary>
        Ten = 10,

        /// <summary>
        /// Twenty updates per second.
        /// </summary>
        Twenty = 20,

        /// <summary>
        /// additional option 0.2 Hz for Hemisphere VS131
        /// </summary>
        FiveSeconds = 55
    }
}
