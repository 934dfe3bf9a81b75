namespace SELVEREN.Common.Licensing
{
	/// <summary>
	/// Indicates the source of the license information for a given serial number.
	/// </summary>
	public enum LicenseSource
	{
		/// <summary>
		/// The license information was retrieved from the production License Cloud.
		/// </summary>
		Production,
		/// <summary>
		/// The license information was retrieved from the development License Cloud.
		/// </summary>
		Development
	}
}
