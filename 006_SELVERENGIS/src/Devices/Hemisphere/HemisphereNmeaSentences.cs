/*
 * NMEA sentence types numbered 0 to 12 in alphabetical order; each JascCommand subclass here
 * passes one of them to its base constructor.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public enum HemisphereNmeaSentences
    {
        Dtm = 0,
        Gbs = 1,
        Gga = 2,
        Gll = 3,
        Gns = 4,
        Grs = 5,
        Gsa = 6,
        Gst = 7,
        Gsv = 8,
        Rmc = 9,
        Rre = 10,
        Vtg = 11,
        Zda = 12,
    }
}
