namespace SELVEREN.GIS.Devices
{
    /// <summary>
    /// Defines available baud rates for teh GPS device.
    /// </summary>
    public enum BaudRate
    {
        /// <summary>
        /// Baud rate unknown or unspecified.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Baud rate 4800bps
        /// </summary>
        B4800 = 4800,

        /// <summary>
        /// Baud rate 9600bps
        /// </summary>
        B9600 = 9600,

        /// <summary>
        /// Baud rate 19200bps
        /// </summary>
        B19200 = 19200,

        /// <summary>
        /// Baud rate 38400bps
        /// </summary>
        B38400 = 38400,

        /// <summary>
        /// Baud rate 57600bps
        /// </summary>
        B57600 = 57600,

        /// <summary>
        /// Baud rate 115200bps
        /// </summary>
        B115200 = 115200
    }

}
