/*
 * Fix dimension kinds; Unknown is 0, so it is the default.
 */
namespace SELVEREN.GIS.Positioning
{
	public enum FixType : int
	{
		NotAvailable = 1,
		TwoDimensional = 2,
		ThreeDimensional = 3,
        Unknown = 0
	}
}
