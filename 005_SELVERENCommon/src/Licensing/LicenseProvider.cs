/*
 * Decides whether a device is licensed by combining a remote licence service with a licence that a
 * subclass stores. Each path gets the device's registration number from the registration provider,
 * queries or activates through the cloud, and turns the returned status into an activation result
 * or a licence state. Changes are persisted through the abstract SaveLicense before returning.
 * Stored licences are also checked offline: an unlock code the registration provider rejects is
 * cleared and saved, and an expiration earlier than the current local time gives an expired state.
 * An unavailable server surfaces as a WebServerUnavailableException rather than as a state.
 */
using System;
using System.Xml.Serialization;

using SELVEREN.Common.Serialization;
using SELVEREN.Common.Web;

namespace SELVEREN.Common.Licensing
{
    /// <summary>
    /// T must be a License with a parameterless constructor, so a fresh licence can be created when
    /// none is stored or supplied.
    /// </summary>
    public abstract class LicenseProvider<T> where T : License, new()
    {
        protected LicenseProvider(ILicenseCloud licenseCloud, IRegistrationProvider registrationProvider)
        {
            if (licenseCloud == null)
                throw new ArgumentNullException("licenseCloud");

            _licenseCloud = licenseCloud;
            _registrationProvider = registrationProvider;

            // The serializer is created once per provider and exposed to subclasses for reading
            // and writing the stored licence.
            Serializer = new XmlSerializer<T>();
        }

        private readonly ILicenseCloud _licenseCloud;
        protected readonly IRegistrationProvider _registrationProvider;

        protected XmlSerializer<T> Serializer { get; private set; }

        public ActivationResult ActivateLicense(T license, Version version)
        {
            if (license == null)
                throw new ArgumentNullException("license");

            // Sends the licence with this device's registration number and the given version; the
            // response status alone decides the result.
            LicenseResponse response = _licenseCloud.ActivateLicense(license, _registrationProvider.GetRegistrationNumber(), version);
            // These four serial-number statuses are reported as InvalidSerialNumber. Every other
            // non-success status becomes a generic Error. Neither case saves anything.
            if (response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberInvalid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotValid ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberToBig ||
                response.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberIsBlank)
            {
                return ActivationResult.InvalidSerialNumber;
            }

            if (response.RequestResult.Status != LicenseCloudRequestStatus.Success)
            {
                return ActivationResult.Error;
            }

            // The licence is updated and saved before the activation count is checked, so a
            // MultipleActivations result still leaves the activated licence in storage.
            license.UpdateFromLicenseResponse(response);
            SaveLicense(license);

            if (response.ActivationCount > 1)
            {
                return ActivationResult.MultipleActivations;
            }

            return ActivationResult.Success;
        }

        public ActivationResult ActivateLicense(T license, string unlockCode, DateTime? expirationDate)
        {
            if (license == null)
                throw new ArgumentNullException("license");
            if (String.IsNullOrEmpty(unlockCode))
                throw new ArgumentNullException("unlockCode");

            // Offline activation: the registration provider must accept the unlock code for this
            // device's registration number. A rejected code leaves the stored licence untouched.
            if (!_registrationProvider.IsUnlockCodeValid(_registrationProvider.GetRegistrationNumber(), unlockCode))
            {
                return ActivationResult.InvalidUnlockCode;
            }

            license.UnlockCode = unlockCode;
            license.Expiration = expirationDate;
            // Saved even when the date has already passed, so an Expired result still records the
            // unlock code. A null expiration never expires.
            SaveLicense(license);

            if (PastExpiry(expirationDate))
            {
                return ActivationResult.Expired;
            }

            return ActivationResult.Success;
        }

        public abstract T GetStoredLicense();
        public abstract void SaveLicense(T license);

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber)
        {
            // The shorter overloads default to no existing licence and to saving the result.
            return GetCloudLicenseProvision(serialNumber, default(T), true);
        }

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber, bool saveState)
        {
            return GetCloudLicenseProvision(serialNumber, default(T), saveState);
        }

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber, T existingLicense)
        {
            return GetCloudLicenseProvision(serialNumber, existingLicense, true);
        }

        public LicenseProvision<T> GetCloudLicenseProvision(string serialNumber, T existingLicense, bool saveState)
        {
            string registrationNumber = _registrationProvider.GetRegistrationNumber();
            LicenseResponse licenseResponse = _licenseCloud.GetLicenseInfoFromServer(serialNumber, registrationNumber);

            // Unavailability is the only status that throws, so callers get a
            // WebServerUnavailableException rather than a provision.
            if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable)
            {
                throw new WebServerUnavailableException("The license server is unavailable.");
            }

            if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotRegistered ||
                licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice)
            {
                // These outcomes carry no licence, since default(T) is null for a class type, and
                // no server response is attached.
                return new LicenseProvision<T>(default(T), LicenseState.NotLicensed, registrationNumber);
            }

            if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.Success)
            {
                // A supplied licence is updated in place; otherwise a new one is seeded with the
                // requested serial number. With saveState false, the updated licence is returned
                // but not persisted.
                T license = existingLicense ?? new T { SerialNumber = serialNumber };
                license.UpdateFromLicenseResponse(licenseResponse);
                if (saveState)
                {
                    SaveLicense(license);
                }

                // Expiry here is judged from the response's expiration date, not from the licence
                // object.
                return GetProvision(license, registrationNumber, licenseResponse);
            }

            if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberInvalid ||
                licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.NoSerialNumber ||
                licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberIsBlank ||
                licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberToBig)
            {
                return new LicenseProvision<T>(default(T), LicenseState.InvalidSerialNumber, registrationNumber, licenseResponse);
            }

            // Any status not handled above counts as not licensed, with the response kept for the
            // caller to inspect.
            return new LicenseProvision<T>(default(T), LicenseState.NotLicensed, registrationNumber, licenseResponse);
        }

        public LicenseProvision<T> GetStoredLicenseProvision()
        {
            return GetStoredLicenseProvision(false);
        }

        public virtual LicenseProvision<T> GetStoredLicenseProvision(bool refreshLicense)
        {
            T license = GetStoredLicense();
            string registrationNumber = _registrationProvider.GetRegistrationNumber();

            // With no stored licence or no serial number, a blank licence holding only the
            // registration number is saved over whatever was stored. The state is NotLicensed, and
            // the server is not contacted.
            if (license == null || string.IsNullOrEmpty(license.SerialNumber))
            {
                T nullLicense = new T { RegistrationNumber = registrationNumber };
                SaveLicense(nullLicense);

                return new LicenseProvision<T>(nullLicense, LicenseState.NotLicensed, registrationNumber);
            }

            LicenseResponse licenseResponse = null;
            // Only a refresh contacts the server; without one, the decision rests on stored data
            // alone.
            if (refreshLicense)
            {
                licenseResponse = _licenseCloud.GetLicenseInfoFromServer(license.SerialNumber, registrationNumber);

                // This check comes before the one for server unavailability. An unregistered
                // serial clears any stored unlock code, so later offline checks also report
                // NotLicensed.
                if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotRegistered ||
                    licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice)
                {
                    if (!string.IsNullOrEmpty(license.UnlockCode))
                    {
                        license.UnlockCode = string.Empty;
                        SaveLicense(license);
                    }
                    return new LicenseProvision<T>(license, LicenseState.NotLicensed, registrationNumber, licenseResponse);
                }

                if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable)
                {
                    throw new WebServerUnavailableException("The license server is unavailable.");
                }

                // Any other status falls through, leaving the stored licence as it was for the
                // offline checks below.
                if (licenseResponse.RequestResult.Status == LicenseCloudRequestStatus.Success)
                {
                    license.UpdateFromLicenseResponse(licenseResponse);
                    SaveLicense(license);
                }
            }

            // An unlock code that is empty or not valid for this registration number is cleared
            // and saved, so the licence stays NotLicensed until it is activated again.
            if (String.IsNullOrEmpty(license.UnlockCode) ||
                !_registrationProvider.IsUnlockCodeValid(registrationNumber, license.UnlockCode))
            {
                license.UnlockCode = string.Empty;
                SaveLicense(license);
                return new LicenseProvision<T>(license, LicenseState.NotLicensed, registrationNumber, licenseResponse);
            }

            // Expiry comes from the stored licence, which a successful refresh has just updated.
            return PastExpiry(license.Expiration) ? 
                new LicenseProvision<T>(license, LicenseState.Expired, registrationNumber, licenseResponse) : 
                new LicenseProvision<T>(license, LicenseState.Active, registrationNumber, licenseResponse);
        }

        private LicenseProvision<T> GetProvision(T license, string registrationNumber, LicenseResponse response)
        {
            return PastExpiry(response.ExpirationDate) ? 
                new LicenseProvision<T>(license, LicenseState.Expired, registrationNumber, response) : 
                new LicenseProvision<T>(license, LicenseState.Active, registrationNumber, response);
        }

        /// <summary>
        /// A null expiry means the licence never expires. Otherwise the current local time must be
        /// strictly later than the expiry, so at the exact expiry instant the licence still counts
        /// as valid.
        /// </summary>
        private static bool PastExpiry(DateTime? expiry)
        {
            if (expiry == null)
            {
                return false;
            }

            return DateTime.Now > expiry.Value;
        }
    }
}
