namespace SELVEREN.GIS.Devices.Hemisphere
{
    public enum JMode
    {
        /// <summary>
        /// Logic for using a separate Base and Rover setup
        /// </summary>
        Base = 0x00,

        FixLoc = 0x01,

        /// <summary>
        /// this mode sacrifices update rate for increased GPS accuracy in the presence of significant multipath and/or ionspheric disturbances. Generally this mode will have the lowest maximum update rate achievable with the G2 receiver It can be used with just about any antenna configuration, although it will likely perform best in circumstances with significant multipath and/or ionospheric disturbances. Regardless of the antenna system in use, this mode may still not perform as well as V-Mode in a high mulipath environment.
        /// </summary>
        Forest = 0x02,

        GloFix = 0x03,

        GpsOnly = 0x04,

        L1Only = 0x05,

        Mixed = 0x6,

        NullNmea = 0x07,

        SbasNoRtk = 0x08,

        SbasR = 0x09,

        SureTrack = 0x0A,

        TimeKeep = 0x0B,

        Tunnel = 0x0C,

        GloOff = 0x0D,
    }
}
