/*
 * Builds a device registration number by appending a salted device id, with its hyphens removed,
 * to a fixed token. Unlock-code checks are handed to ActivationValidator.
 */
using System;

namespace SELVEREN.Common.Licensing
{
    public class UniqueIdRegistrationProvider : IRegistrationProvider
    {
        private readonly string _token;
        private readonly string _salt;

        public UniqueIdRegistrationProvider(string token, string salt)
        {
            // Only the token is checked, and an empty token also throws ArgumentNullException; a
            // null or empty salt is passed on unchanged.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            _token = token;
            _salt = salt;
        }

        public string GetRegistrationNumber()
        {
            // With token "AB" and an id of "12-34", this returns "AB1234".
            return _token + GetUniqueId(_salt).Replace("-", string.Empty);
        }

        private string GetUniqueId(string salt)
        {
            var idGenerator = new WindowsCEIdGenerator();

            return idGenerator.GetUniqueId(salt);
        }

        public bool IsUnlockCodeValid(string registrationNumber, string unlockCode)
        {
            return ActivationValidator.IsUnlockCodeValid(registrationNumber, unlockCode);
        }
    }
}
