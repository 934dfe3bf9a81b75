namespace SELVEREN.Common
{
    /// <summary>
    /// Represents device's connection status.
    /// </summary>
    public static class ConnectionStatus
    {
        /// <summary>
        /// Specifies whether the device is currently connected to the internet.
        /// </summary>
        public static bool InternetConnectionActive
        {
            get
            {
                var state = new InternetConnectionState();
                const int description = 0;
                var connected = NativeMethods.InternetGetConnectedState(ref state, description);
                return connected;
            }
        }
    }
}
