/*
 * The device's unique id, salted per application. On Windows CE this came from the device id; here
 * it is the SHA1 hash of this machine's own id (/etc/machine-id, else the host name) and the salt.
 * The first six bytes are given as dash-separated hex ("0A-1B-..."), 12 digits once the dashes are
 * removed, so a 4-character token makes the 16-character registration number.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SELVEREN.Common.Licensing
{
    public class WindowsCEIdGenerator
    {
        private const string MachineIdPath = "/etc/machine-id";

        public string GetUniqueId(string salt)
        {
            string machineId = File.Exists(MachineIdPath) ? File.ReadAllText(MachineIdPath).Trim() : Environment.MachineName;

            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(machineId + salt));
                return BitConverter.ToString(hash, 0, 6);
            }
        }
    }
}
