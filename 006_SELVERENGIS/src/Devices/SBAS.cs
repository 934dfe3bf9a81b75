namespace SELVEREN.GIS.Devices
{
    /// <summary>
    /// Defines different Satellite Based Augmentation Systems.
    /// </summary>
    public enum SBAS
    {
        /// <summary>
        /// Automatic
        /// </summary>
        Auto=0,

        /// <summary>
        /// EGNOS
        /// </summary>
        EGNOS=1,

        /// <summary>
        /// GAGAN
        /// </summary>
        GAGAN=2,

        /// <summary>
        /// MSAS
        /// </summary>
        MSAS=3,

        /// <summary>
        /// SDCM
        /// </summary>
        SDCM=4,

        /// <summary>
        /// WAAS
        /// </summary>
        WAAS=5,

        /// <summary>
        /// None
        /// </summary>
        None = 6
    }
}
