/*
 * The contract for the remote license service. One call looks up the license for a serial number
 * on behalf of a registration number. The other activates a License for a registration number and
 * application version. Both return a LicenseResponse, whose RequestFailed and Error report
 * transport problems apart from the parsed license fields.
 */
namespace SELVEREN.Common.Licensing
{
	public interface ILicenseCloud
	{
		/// <summary>
		/// Gets license information for a given serial number from the License Cloud.
		/// </summary>
		/// <param name="serialNumber">The serial number associated with a given license.</param>
		/// <param name="registrationNumber">The registration number of the device wishing to obtain the license.</param>
		/// <returns>An object containing the response, status information, and license properties.</returns>
		LicenseResponse GetLicenseInfoFromServer(string serialNumber, string registrationNumber);

		/// <summary>
		/// Activates the given license by contacting the License Cloud
		/// </summary>
		/// <param name="license">The license to activate.</param>
		/// <param name="registrationNumber">The registration number of the device/computer hardware requesting the license.</param>
		/// <param name="version">The application version associated with the license.</param>
		/// <returns>An object containing the response, status information, and license properties.</returns>
		LicenseResponse ActivateLicense(License license, string registrationNumber, System.Version version);
	}
}
