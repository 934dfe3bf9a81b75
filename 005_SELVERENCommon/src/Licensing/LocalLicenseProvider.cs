/*
 * Stores the licence as an XML file at a fixed path, giving LicenseProvider the persistence it
 * leaves abstract. Reading returns null for a missing or unreadable file, which the base class
 * treats as not licensed. Writing creates the folder first and uses the licence's own XML
 * namespaces when it supplies any.
 */
using System;
using System.IO;
using System.Xml;

namespace SELVEREN.Common.Licensing
{
    public class LocalLicenseProvider<T> : LicenseProvider<T> where T : License, new()
    {
        public LocalLicenseProvider(string licenseFilePath, ILicenseCloud licenseCloud, IRegistrationProvider registrationProvider)
            : base(licenseCloud, registrationProvider)
        {
            if (String.IsNullOrEmpty(licenseFilePath))
                throw new ArgumentNullException("licenseFilePath");

            _licenseFilePath = licenseFilePath;
        }

        private readonly string _licenseFilePath;

        public override T GetStoredLicense()
        {
            if (File.Exists(_licenseFilePath))
            {
                // I/O, XML and deserialization failures all give null; other exceptions propagate
                // to the caller.
                try
                {
                    // Sanitize runs on the file before it is deserialized, called on a throwaway
                    // instance because no licence has been read yet.
                    new T().Sanitize(_licenseFilePath);
                    using (var streamReader = new StreamReader(_licenseFilePath))
                    {
                        return Serializer.Deserialize(streamReader);
                    }
                }
                catch (IOException) {}
                catch (XmlException) {}
                catch (InvalidOperationException) {}
            }

            return default(T);
        }

        public override void SaveLicense(T license)
        {
            string directory = Path.GetDirectoryName(_licenseFilePath);
            // A bare file name has no directory part, so no folder is created and the file lands
            // in the current directory.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            System.Xml.Serialization.XmlSerializerNamespaces xmlns = license.GetXmlNamespaces();
            if (xmlns == null)
            {
                Serializer.Serialize(_licenseFilePath, license);
            }
            else
            {
                Serializer.Serialize(_licenseFilePath, license, xmlns);
            }
        }
    }
}
