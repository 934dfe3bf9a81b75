/*
 * Binary message identifiers whose values match their numbers, e.g. Bin65 is 65; Handler is 0.
 */
namespace SELVEREN.GIS.Devices.Hemisphere
{
    public enum HemisphereBinaryMessages
    {
        Handler = 0,
        Bin1 = 1,
        Bin65 = 65,
        Bin66 = 66,
        Bin76 = 76,
        Bin95 = 95,
        Bin96 = 96
    }

}
