using System;

namespace SELVEREN.Common.Licensing
{
    /// <summary>
    /// Validates that an activation key was derived from a registration key.
    /// </summary>
    public static class ActivationValidator
    {
        /// <summary>
        /// Determines if an Activation Key is valid based on the matching Registration Key.
        /// </summary>
        /// <param name="registrationCode">The registration key.</param>
        /// <param name="activationCode">The activation key.</param>
        /// <returns><c>true</c> if the Activation Key is valid based on the Registration Key, <c>false</c> otherwise.</returns>
        public static bool IsUnlockCodeValid(string registrationCode, string activationCode)
        {
            try
            {
                var crypt = new CryptoSharp();

                // Encrypt the registration code.
                string encryptedRegistrationCode = crypt.Encrypt(registrationCode);

                // Decrypt the activation code (with the encrypted registration code appended).
                // It should equal the registration code.
                string decryptedRegistrationCode =
                    crypt.Decrypt(encryptedRegistrationCode.Substring(0, 40) + activationCode);

                return activationCode == encryptedRegistrationCode.Substring(40) &&
                       decryptedRegistrationCode == registrationCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
