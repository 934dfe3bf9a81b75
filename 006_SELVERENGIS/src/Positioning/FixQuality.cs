/*
 * Fix quality codes 0 to 9; Invalid is 0, so an unset value reads as Invalid.
 */
namespace SELVEREN.GIS.Positioning
{
	public enum FixQuality : int
	{
		Invalid         = 0,
		GPS             = 1,
		DGPS            = 2,
		PPS             = 3,
		RTK             = 4,
		RTKFloat        = 5,
		DeadReckoning   = 6,
		Manual          = 7,
        Simulation      = 8,
        WAAS            = 9
	}
}
