namespace SELVEREN.Common.Licensing
{
    public class LicenseProvision<T> where T : License, new()
    {
        public LicenseProvision(T license, LicenseState licenseState, string registrationNumber)
            : this(license, licenseState, registrationNumber, serverResponse: null)
        {
        }

        public LicenseProvision(T license, LicenseState licenseState, string registrationNumber, LicenseResponse serverResponse)
        {
            License = license;
            LicenseState = licenseState;
            ServerResponse = serverResponse;
            RegistrationNumber = registrationNumber;
        }

        /// <summary>
        /// License file
        /// </summary>
        public T License { get; private set; }

        /// <summary>
        /// Indicates if the provider did/could provide the valid license.
        /// </summary>
        public LicenseState LicenseState { get; private set; }

        /// <summary>
        /// License provision response.
        /// </summary>
        public LicenseResponse ServerResponse { get; private set; }

        /// <summary>
        /// Registration number (a unique identifying number for this device).
        /// </summary>
        public string RegistrationNumber { get; private set; }
    }
}
