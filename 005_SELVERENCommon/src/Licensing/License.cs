/*
 * Abstract base for license data that XmlSerializer maps to and from lowercase XML elements.
 * Derived classes supply the XML namespaces and may override the clean-up hooks. A server response
 * updates four of its fields through UpdateFromLicenseResponse.
 */
using System.Xml.Serialization;
using System;

namespace SELVEREN.Common.Licensing
{
    public abstract class License
    {
        [XmlElement("address")]
        public string Address { get; set; }

        [XmlElement("city")]
        public string City { get; set; }

        [XmlElement("company")]
        public string Company { get; set; }

        [XmlElement("country")]
        public string Country { get; set; }

        [XmlElement("emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Nullable so that a license without an expiry can be represented; the XML element is
        /// named expr, not after the property.
        /// </summary>
        [XmlElement("expr")]
        public DateTime? Expiration { get; set; }

        [XmlElement("firstName")]
        public string FirstName { get; set; }

        [XmlElement("lastName")]
        public string LastName { get; set; }

        [XmlElement("partNumber")]
        public string PartNumber { get; set; }

        [XmlElement("serialNumber")]
        public string SerialNumber { get; set; }

        [XmlElement("state")]
        public string State { get; set; }

        [XmlElement("unlockCode")]
        public string UnlockCode { get; set; }

        [XmlElement("zipCode")]
        public string ZipCode { get; set; }

        [XmlElement("registrationNumber")]
        public string RegistrationNumber { get; set; }

        public abstract XmlSerializerNamespaces GetXmlNamespaces(); // Get XML Namespaces.

        /// <summary>
        /// The base version does nothing; a derived license can override it to adjust the file at
        /// filePath.
        /// </summary>
        public virtual void Sanitize(string filePath)
        {
        }

        /// <summary>
        /// The base version returns contents unchanged, so sanitizing is a no-op unless a derived
        /// class overrides it.
        /// </summary>
        public virtual string SanitizeContents(string contents)
        {
            return contents;
        }

        /// <summary>
        /// Overwrites the four fields with the response values as given, nulls included, so a value
        /// missing from the response clears the stored one. A null response throws
        /// NullReferenceException.
        /// </summary>
        public virtual void UpdateFromLicenseResponse(LicenseResponse response)
        {
            Expiration = response.ExpirationDate;
            UnlockCode = response.UnlockCode;
            PartNumber = response.PartNumber;
            RegistrationNumber = response.RegistrationNumber;
        }
    }
}
