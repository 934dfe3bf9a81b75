/*
 * Supplies this device's registration number and checks whether an unlock code fits a given
 * registration number. Together they let the UnlockCode from a LicenseResponse be verified against
 * the result of GetRegistrationNumber.
 */
namespace SELVEREN.Common.Licensing
{
	public interface IRegistrationProvider
	{
		/// <summary>
		/// Gets the registration number for the current device. The registration number is the same as the serial or part number for
		/// the hardware device.
		/// </summary>
		string GetRegistrationNumber();

		/// <summary>
		/// Determines if the given unlock code is valid for the current device.
		/// </summary>
		/// <param name="unlockCode">The 36 digit hexadecimal unlock code calculated for the License Cloud which corresponds to the
		/// specific device with the given registration number.</param>
		/// <returns>Returns true if the given unlock code is valid; false otherwise.</returns>
		bool IsUnlockCodeValid(string registrationNumber, string unlockCode);
	}
}
