/*
 * The overall license condition, in which Active is the valid state.
 */
namespace SELVEREN.Common.Licensing
{
	public enum LicenseState
	{
		/// <summary>
		/// The license is activated (valid).
		/// </summary>
		Active,
		NotLicensed,
		Expired,
		InvalidSerialNumber
	}
}
