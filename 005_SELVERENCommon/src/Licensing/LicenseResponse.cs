/*
 * Turns one license-server request result into a LicenseResponse. The constructor parses the reply
 * text as XML and copies partNumber, unlock, expiration and unitCount from the
 * MessageXML/registration element into read-only properties. An absent element leaves its property
 * null, or 0 for ActivationCount. A MessageXML reply that has no registration element is passed to
 * LicenseServer.FindErrorInResponse. RequestFailed looks only at the request status, not at the
 * parsed content.
 */
using System;
using System.Globalization;
using System.Xml;
using SELVEREN.Common.Licensing;
using SELVEREN.Common.Logging;
using SELVEREN.Common.Web;

namespace SELVEREN.Common.Licensing
{
	public class LicenseResponse
	{
		public LicenseResponse(LicenseCloudRequestResult result, string serialNumber, string registrationNumber)
		{
			RequestResult = result;
			SerialNumber = serialNumber;
			RegistrationNumber = registrationNumber;
			if (!string.IsNullOrEmpty(result.Response))
			{
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					// Clearing the resolver stops LoadXml from fetching any external DTD or entity
					// named in the reply. Malformed text is rethrown as a
					// LicenseResponseException.
					xmlDocument.XmlResolver = null;
					xmlDocument.LoadXml(result.Response);
					ResponseXml = xmlDocument;
				}
				catch (XmlException innerException)
				{
					throw new LicenseResponseException("Unable to convert license response to xml.", innerException);
				}
			}
			if (ResponseXml != null)
			{
				// The path is relative to the document node, so the root element must be
				// MessageXML. Any other root leaves every license property unset.
				XmlNode xmlNode = ResponseXml.SelectSingleNode("MessageXML/registration");
				if (xmlNode != null)
				{
					XmlNode xmlNode2 = xmlNode.SelectSingleNode("partNumber");
					if ((xmlNode2 != null) && (xmlNode2.FirstChild != null))
					{
						PartNumber = xmlNode2.FirstChild.Value;
					}
					XmlNode xmlNode3 = xmlNode.SelectSingleNode("unlock");
					if ((xmlNode3 != null) && (xmlNode3.FirstChild != null))
					{
						UnlockCode = xmlNode3.FirstChild.Value;
					}
					XmlNode xmlNode4 = xmlNode.SelectSingleNode("expiration");
					if ((xmlNode4 != null) && (xmlNode4.FirstChild != null) && !string.IsNullOrEmpty(xmlNode4.FirstChild.Value))
					{
						// Surrounding spaces are trimmed, but the text must then match the
						// yyyy-MM-dd pattern exactly. Otherwise ParseExact throws a
						// FormatException, which leaves the constructor.
						ExpirationDate = new DateTime?(DateTime.ParseExact(xmlNode4.FirstChild.Value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture));
					}
					XmlNode xmlNode5 = xmlNode.SelectSingleNode("unitCount");
					if ((xmlNode5 != null) && (xmlNode5.FirstChild != null) && !string.IsNullOrEmpty(xmlNode5.FirstChild.Value))
					{
						// Non-numeric text is ignored and ActivationCount keeps its default of 0.
						// int.Parse reads the text with the current culture.
						try
						{
							int num = int.Parse(xmlNode5.FirstChild.Value);
							ActivationCount = num;
						}
						catch (FormatException)
						{
						}
					}
				}
				else if (ResponseXml.SelectSingleNode("MessageXML") != null)
				{
					LicenseServer.FindErrorInResponse(result.Response);
				}
			}
		}

		public LicenseCloudRequestResult RequestResult { get; private set; }
		public int ActivationCount { get; private set; }
		public Exception Error
		{
			get { return RequestResult.Exception; }
		}
		public DateTime? ExpirationDate { get; private set; }
		public string PartNumber { get; private set; }
		public string RegistrationNumber { get; private set; }

		public bool RequestFailed
		{
			get
			{
				// Only these three statuses count as failure. Server-reported outcomes such as
				// LicenseExpired or SerialNumberInvalid return false.
				return ((this.RequestResult.Status == LicenseCloudRequestStatus.ServerUnavailable) || (this.RequestResult.Status == LicenseCloudRequestStatus.Error)) || (this.RequestResult.Status == LicenseCloudRequestStatus.TimedOut);
			}
		}
		public XmlDocument ResponseXml { get; private set; }
		public string SerialNumber { get; private set; }
		public string UnlockCode { get; private set; }
	}
}
