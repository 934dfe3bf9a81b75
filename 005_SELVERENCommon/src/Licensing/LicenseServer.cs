/*
 * Talks to a remote licensing service over HTTP through an injected IHttpServer. Activation posts
 * the holder's details with the registration number split into four 4-character parts, while a
 * license check posts the serial and the whole registration number. Both go through PostToServer,
 * which UTF-8 encodes a form-urlencoded body, makes up to RetryCount attempts and classifies the
 * XML reply with FindErrorInResponse. Each result is wrapped in a LicenseResponse together with
 * the serial and registration numbers that were sent.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace SELVEREN.Common.Licensing
{
    /// <summary>
    /// Represents a web service for validating license for customer specific software.
    /// </summary>
    public class LicenseServer : ILicenseCloud
    {
        /// <summary>
        /// Every request goes through this transport; the constructor rejects null, so it is always
        /// set.
        /// </summary>
        readonly Web.IHttpServer _httpServer;

        #region Static Fields and Constants

        /// <summary>
        /// Represents the URL for activating a license.
        /// </summary>
        public static readonly Uri ActivateUrl = new Uri("http://licensing.example/unlock/register");

        /// <summary>
        /// Represents the URL for checking a license.
        /// </summary>
        public static readonly Uri CheckUrl = new Uri("http://licensing.example/unlock/update");

        /// <summary>
        /// Represents the credentials required to login to the license FTP
        /// site.
        /// </summary>
        public static readonly NetworkCredential FtpCredentials =
            new NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");

      #endregion

      #region Constructors and Destructors

      /// <summary>
      /// Creates an instance of the <see cref="LicenseServer"/> class.
      /// </summary>
      public LicenseServer(Web.IHttpServer httpServer)
      {
          if (httpServer == null) throw new ArgumentNullException("httpServer");

          _httpServer = httpServer;
        // Defaults are three attempts per request and a timeout of 5000, passed to PostData
        // unchanged. HttpServer uses that value as WebRequest.Timeout, which is in milliseconds.
        RetryCount = 3;
        Timeout = 5000;
      }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the number of retries.
        /// </summary>
        public Int32 RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the timeout for retrying.
        /// </summary>
        public Int32 Timeout { get; set; }

        #endregion

        #region Implementation of ILicenseCloud

        /// <summary>
        /// Activates the license on the remote server.
        /// </summary>
        /// <param name="license">Represents the <see cref="License"/> to activate.</param>
        /// <param name="registrationNumber">Represents the registration number to pass to the license server.</param>
        /// <param name="version">The version of the assembly being registered.</param>
        public LicenseResponse ActivateLicense(License license, String registrationNumber, Version version)
        {
            LicenseCloudRequestResult result = PostLicenseActivationToServer(license, registrationNumber, version);

            // The serial number comes from the license that was sent, not from the server reply.
            var response = new LicenseResponse(result, license.SerialNumber, registrationNumber);

            return response;
        }

        /// <summary>
        /// Gets the license type for the specified serial and registration numbers.
        /// </summary>
        /// <param name="serialNumber">The serial number of the license.</param>
        /// <param name="registrationNumber">The registration number for the license.</param>
        /// <returns>An instance of <see cref="LicenseResponse"/> contain the result and contents of query.</returns>
        public LicenseResponse GetLicenseInfoFromServer(String serialNumber, String registrationNumber)
        {
            // This path always uses LicenseSource.Production, so devmode=1 is not appended here.
            LicenseCloudRequestResult result = PostLicenseCheckToServer(serialNumber, registrationNumber, LicenseSource.Production);

            var response = new LicenseResponse(result, serialNumber, registrationNumber);

            return response;
        }

        /// <summary>
        /// Looks for an error in the server response contents.
        /// </summary>
        /// <param name="serverResponse">The server response contents to parse.</param>
        /// <returns>The error code found in the response, or
        /// <see cref="LicenseCloudRequestStatus.NoError"/> when there is none.</returns>
        public static LicenseCloudRequestStatus? FindErrorInResponse(String serverResponse)
        {
            int errorCode;
            // Scans forward for the first <error> element and then for an <errorcode> inside it. A
            // reply with no <error>, or with an <error> that has no <errorcode>, counts as
            // NoError. Malformed XML or a non-integer code throws instead of returning a status.
            using (XmlReader xReader = XmlReader.Create(new StringReader(serverResponse)))
            {
                //parse response with XmlReader
                if (!xReader.EOF && xReader.ReadToFollowing(@"error"))
                {
                    if (xReader.ReadToDescendant(@"errorcode"))
                    {
                        //the <errorcode> is a descendent of <error>
                        errorCode = xReader.ReadElementContentAsInt();
                        // Example: code 28 maps to SerialNumberToBig just like 2, and code 32 maps
                        // to SerialNumberInvalid just like 3.
                        switch (errorCode)
                        {
                            case 1:
                                return LicenseCloudRequestStatus.SerialNumberIsBlank;
                            case 2:
                            case 28:
                                return LicenseCloudRequestStatus.SerialNumberToBig;
                            case 3:
                            case 32:
                                return LicenseCloudRequestStatus.SerialNumberInvalid;
                            case 4:
                                return LicenseCloudRequestStatus.SerialNumberNotRegistered;
                            case 6:
                                return LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice;
                            default:
                                // Codes 7 through 14, and also 33, mean missing registration info.
                                // Any other unlisted code, such as 5 or 15, becomes the generic
                                // Error.
                                if ((errorCode > 6 && errorCode < 15) || errorCode == 33)
                                {
                                    return LicenseCloudRequestStatus.MissingRegistrationInfo;
                                }

                                return LicenseCloudRequestStatus.Error;
                        }
                    }
                }

                return LicenseCloudRequestStatus.NoError;
            }
        }
        
        private LicenseCloudRequestResult PostLicenseActivationToServer(License license, String registationNumber, Version version)
        {
            // The registration number must have at least 16 characters; a shorter one throws
            // ArgumentOutOfRangeException here, before any request is sent.
            String reg1 = registationNumber.Substring(0, 4);
            String reg2 = registationNumber.Substring(4, 4);
            String reg3 = registationNumber.Substring(8, 4);
            String reg4 = registationNumber.Substring(12, 4);

            var postData = new StringBuilder();
            postData.AppendFormat("fname={0}", license.FirstName);
            postData.AppendFormat("&lname={0}", license.LastName);
            postData.AppendFormat("&company={0}", license.Company);
            postData.AppendFormat("&address={0}", license.Address);
            postData.AppendFormat("&city={0}", license.City);
            postData.AppendFormat("&state={0}", license.State);
            postData.AppendFormat("&zip={0}", license.ZipCode);
            postData.AppendFormat("&country={0}", license.Country);
            postData.AppendFormat("&email={0}", license.EmailAddress);
            // The confirmation field repeats the same email address, so both fields always match.
            postData.AppendFormat("&email_conf={0}", license.EmailAddress);
            postData.AppendFormat("&serial={0}", license.SerialNumber);
            postData.AppendFormat("&regNum1={0}", reg1);
            postData.AppendFormat("&regNum2={0}", reg2);
            postData.AppendFormat("&regNum3={0}", reg3);
            postData.AppendFormat("&regNum4={0}", reg4);
            // The version is formatted with Version.ToString, for example 1.2.3.4.
            postData.AppendFormat("&version={0}", version);

            return PostToServer(ActivateUrl, postData.ToString());
        }

        private LicenseCloudRequestResult PostPluginLicenseActivationToServer(String serial, String registration, String pluginSerial, String pluginRegistration)
        {
            String reg1 = registration.Substring(0, 4);
            String reg2 = registration.Substring(4, 4);
            String reg3 = registration.Substring(8, 4);
            String reg4 = registration.Substring(12, 4);

            // The plugin registration number needs the same 16-character minimum. Its four parts
            // are posted after plugSerial under the same regNum1 to regNum4 names used for the
            // product number.
            String plugReg1 = pluginRegistration.Substring(0, 4);
            String plugReg2 = pluginRegistration.Substring(4, 4);
            String plugReg3 = pluginRegistration.Substring(8, 4);
            String plugReg4 = pluginRegistration.Substring(12, 4);

            var sb = new StringBuilder();
            sb.AppendFormat("serial={0}", serial);
            sb.AppendFormat("&regNum1={0}", reg1);
            sb.AppendFormat("&regNum2={0}", reg2);
            sb.AppendFormat("&regNum3={0}", reg3);
            sb.AppendFormat("&regNum4={0}", reg4);
            sb.AppendFormat("&plugSerial={0}", pluginSerial);
            sb.AppendFormat("&regNum1={0}", plugReg1);
            sb.AppendFormat("&regNum2={0}", plugReg2);
            sb.AppendFormat("&regNum3={0}", plugReg3);
            sb.AppendFormat("&regNum4={0}", plugReg4);

            return PostToServer(ActivateUrl, sb.ToString());
        }

        private LicenseCloudRequestResult PostLicenseCheckToServer(String serialNumber, String registrationNumber, LicenseSource licenseSource)
        {
            // Unlike activation, the check sends the registration number whole, in a single regNum
            // field.
            var postData = "serial=" + serialNumber + "&regNum=" + registrationNumber;

            if (licenseSource == LicenseSource.Development)
            {
                postData += "&devmode=1";
            }

            return PostToServer(CheckUrl, postData);
        }

        private LicenseCloudRequestResult PostToServer(Uri url, String postData)
        {
            Byte[] data = Encoding.UTF8.GetBytes(postData);
            String serverResponse;

            // retryIndex counts attempts from 1, so a RetryCount of 3 means at most three posts. A
            // RetryCount of zero or less skips the loop entirely.
            for (int retryIndex = 1; retryIndex <= RetryCount; retryIndex++)
            {
                try
                {
                    serverResponse = _httpServer.PostData(url, data, Timeout, @"application/x-www-form-urlencoded");

                    // A null or empty reply counts as success, since there is no XML to inspect.
                    if (String.IsNullOrEmpty(serverResponse))
                    {
                        return new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, serverResponse);
                    }

                    //parse response with XmlReader
                    LicenseCloudRequestStatus? errorOccurred = FindErrorInResponse(serverResponse);
                    // The status comes from FindErrorInResponse. If parsing the reply throws, the
                    // general catch below retries the request like any network failure.
                    return errorOccurred.HasValue ? new LicenseCloudRequestResult(errorOccurred.Value, serverResponse) : new LicenseCloudRequestResult(LicenseCloudRequestStatus.NoError, serverResponse);
                }
                catch (Exception ex) when (ex is TimeoutException || (ex as WebException)?.Status == WebExceptionStatus.Timeout)
                {
                    // Timeouts, whether a TimeoutException or a WebException with Timeout status,
                    // are retried until the last attempt, which reports TimedOut.
                    if (retryIndex != RetryCount)
                    {
                        continue;
                    }

                    serverResponse = String.Empty;
                    return new LicenseCloudRequestResult(LicenseCloudRequestStatus.TimedOut, serverResponse);
                }
                catch (Exception ex)
                {
                    // Any other exception is retried in the same way; on the last attempt it is
                    // returned inside the result instead of being rethrown.
                    if (retryIndex != RetryCount)
                    {
                        continue;
                    }

                    serverResponse = String.Empty;
                    return new LicenseCloudRequestResult(LicenseCloudRequestStatus.Error, serverResponse, ex);
                }
            }

            // Reached only when the loop never runs, that is when RetryCount is below 1.
            serverResponse = String.Empty;
            return new LicenseCloudRequestResult(LicenseCloudRequestStatus.Error, serverResponse);
        }

        #endregion
    }
}
