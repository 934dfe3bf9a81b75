/*
 * The status of a license service request, with explicit integer values: NoError is 0 and Error is
 * -1.
 */
namespace SELVEREN.Common.Licensing
{
	public enum LicenseCloudRequestStatus
	{
		/// <summary>
		/// Error connecting to server.  E.g. 404 page not found.
		/// </summary>
		Error = -1,
		NoError = 0,
		Success = NoError,
		NoSerialNumber = 1,
		SerialNumberToBig = 2,
		SerialNumberInvalid = 3,
		SerialNumberNotRegistered = 4,
		LicenseExpired = 5,
		SerialNumberNotActivatedForThisDevice = 6,
		WarningInstalledSerialNumOnMoreThanOneDevice = 7,
		SerialNumberIsBlank = 16,
		RegistrationNumberIsBlank = 17,
		SerialNumberNotValid = 32,
		/// <summary>
		/// TimedOut, ServerUnavailable and Error are the statuses that
		/// LicenseResponse.RequestFailed treats as failure.
		/// </summary>
		TimedOut = 33,
		ServerUnavailable = 34,
		/// <summary>
		/// No way to determine what device is seeking to obtain/activate the license.
		/// </summary>
		MissingRegistrationInfo = 35
	}
}
