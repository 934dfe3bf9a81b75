/*
 * Position status values; Disabled is 0 and is the default.
 */
namespace SELVEREN.GIS.Positioning
{
	public enum GnssPositionStatus : int
	{
        Disabled        = 0,
		Ready			= 1,
		Initializing	= 2,
		NoData			= 3,
        Unknown         = 4
	}
}
