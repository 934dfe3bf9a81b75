namespace SELVEREN.GIS.Nmea
{
    public enum NmeaTalker
    {

        /* GPS and SBAS */
        Gp = 0x00,

        /* Glonass, GPS and SBAS */
        Gn = 0x01,

        /* Glonass */
        Gl = 0x02
    }
}
