/*
 * Drives a local licence provider against a server that refuses every request and records what it
 * received. A closed port and a silent listener reach the error and timeout paths. The provider
 * reads and writes an XML licence file, asks the licence server using a 16-character registration
 * number, and turns replies into a licence state and a request status. xUnit builds a new
 * LicensingTests for each test, so each test gets its own file, server and request log, all
 * removed again in Dispose.
 */
extern alias lib;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using lib::SELVEREN.Common.Licensing;
using lib::SELVEREN.Common.Web;
using LicenseServerStandIn;
using Xunit;

namespace SELVEREN.Tests.Part005
{
    // The licence a program hands to the provider.
    [XmlRoot("license")]
    public class TestLicense : License
    {
        /// <summary>
        /// The root element name comes from the XmlRoot attribute, and no namespaces are supplied.
        /// </summary>
        public override XmlSerializerNamespaces GetXmlNamespaces() => null;
    }

    // Job 5: licensing stays in force; the licence server stand-in always refuses.
    public sealed class LicensingTests : IDisposable
    {
        /// <summary>
        /// The licence file sits in its own random directory, which Dispose deletes whole.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "p005-lic-" + Path.GetRandomFileName(), "license.xml");
        private readonly RefusingLicenseServer _server = new RefusingLicenseServer();
        private readonly UniqueIdRegistrationProvider _registration = new UniqueIdRegistrationProvider("GNSS", "GnssNav");

        public LicensingTests()
        {
            // From here on, web requests made by the provider go to the recording server.
            _server.UseAsProxy();
        }

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(Path.GetDirectoryName(_file))) Directory.Delete(Path.GetDirectoryName(_file), true);
        }

        private LocalLicenseProvider<TestLicense> NewProvider() =>
            new LocalLicenseProvider<TestLicense>(_file, new LicenseServer(new HttpServer()), _registration);

        [Fact]
        public void RefreshedStoredLicenceIsNotLicensedAndLosesItsCode()
        {
            var provider = NewProvider();
            // The stored licence carries a serial number and an unlock code, so the refresh has
            // something to ask the server about.
            provider.SaveLicense(new TestLicense { SerialNumber = "12345", UnlockCode = "0123ABCD" });

            var provision = provider.GetStoredLicenseProvision(true);

            Assert.Equal(LicenseState.NotLicensed, provision.LicenseState);
            Assert.Equal(LicenseCloudRequestStatus.SerialNumberNotRegistered, provision.ServerResponse.RequestResult.Status);
            // Once the server says the serial is not registered, the unlock code in the stored
            // file is blanked.
            Assert.Equal(string.Empty, provider.GetStoredLicense().UnlockCode);
            string request = Assert.Single(_server.Requests);
            Assert.StartsWith("POST http://licensing.example/unlock/update", request);
            // Exactly one POST is sent, to the update endpoint, with the serial number and the
            // provider's registration number as the form body.
            Assert.EndsWith("serial=12345&regNum=" + provision.RegistrationNumber, request);
            Assert.Equal(16, provision.RegistrationNumber.Length);
        }

        [Fact]
        public void WithoutAStoredLicenceNothingIsAskedAndABlankOneIsSaved()
        {
            // With no file there is no serial to check, so no request is sent. A blank licence
            // holding the new registration number is still written, as a second provider reads it
            // back.
            var provision = NewProvider().GetStoredLicenseProvision(true);

            Assert.Equal(LicenseState.NotLicensed, provision.LicenseState);
            Assert.Empty(_server.Requests);
            Assert.Equal(provision.RegistrationNumber, NewProvider().GetStoredLicense().RegistrationNumber);
        }

        [Fact]
        public void CloudCheckAndActivationAreRefused()
        {
            var provider = NewProvider();
            Assert.Equal(LicenseState.NotLicensed, provider.GetCloudLicenseProvision("12345").LicenseState);
            // Activation posts a registration request whose body carries the GNSS-prefixed
            // registration number. The refusal gives Error, and the licence is not stored.
            Assert.Equal(ActivationResult.Error, provider.ActivateLicense(new TestLicense { SerialNumber = "12345", FirstName = "A" }, new Version(1, 2)));
            Assert.Contains(_server.Requests, r => r.StartsWith("POST http://licensing.example/unlock/register") && r.Contains("regNum1=GNSS"));
            Assert.False(File.Exists(_file) && provider.GetStoredLicense().SerialNumber == "12345");
        }

        [Fact]
        public void WrongUnlockCodeIsRejectedOffline()
        {
            var provider = NewProvider();
            // A wrong unlock code is caught locally and nothing is written to disk. The validator
            // also rejects a code of the wrong form.
            Assert.Equal(ActivationResult.InvalidUnlockCode, provider.ActivateLicense(new TestLicense { SerialNumber = "1" }, "0123ABCD", null));
            Assert.False(File.Exists(_file));
            Assert.False(ActivationValidator.IsUnlockCodeValid("short", "0123ABCD"));
        }

        [Fact]
        public void ServerErrorCodesMapToStatuses()
        {
            // Codes 32, 6 and 9 map to their own statuses and any other code maps to Error. A
            // reply with no error element counts as Success.
            Func<int, LicenseCloudRequestStatus?> find = code => LicenseServer.FindErrorInResponse("<error><errorcode>" + code + "</errorcode></error>");
            Assert.Equal(LicenseCloudRequestStatus.SerialNumberInvalid, find(32));
            Assert.Equal(LicenseCloudRequestStatus.SerialNumberNotActivatedForThisDevice, find(6));
            Assert.Equal(LicenseCloudRequestStatus.MissingRegistrationInfo, find(9));
            Assert.Equal(LicenseCloudRequestStatus.Error, find(99));
            Assert.Equal(LicenseCloudRequestStatus.Success, LicenseServer.FindErrorInResponse("<MessageXML/>"));
        }

        [Fact]
        public void UnreachableServerEndsInError()
        {
            // Starting and stopping a listener on port 0 yields a free port that then refuses
            // connections, so every attempt fails with a WebException.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");

            var response = new LicenseServer(new HttpServer()) { RetryCount = 2, Timeout = 2000 }.GetLicenseInfoFromServer("12345", "GNSS000000000000");

            Assert.Equal(LicenseCloudRequestStatus.Error, response.RequestResult.Status);
            Assert.IsType<WebException>(response.Error);
        }

        [Fact]
        public void SilentServerTimesOut()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // This listener accepts connections but never answers, so a single try with a 300
                // ms timeout ends as TimedOut.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");

                var response = new LicenseServer(new HttpServer()) { RetryCount = 1, Timeout = 300 }.GetLicenseInfoFromServer("12345", "GNSS000000000000");

                Assert.Equal(LicenseCloudRequestStatus.TimedOut, response.RequestResult.Status);
                Assert.True(response.RequestFailed);
            }
            finally
            {
                silent.Stop();
            }
        }
    }

    // Job 9: post to a web server, here the local listener.
    public class HttpServerTests
    {
        [Fact]
        public void PostsDataAndReturnsTheReply()
        {
            using (var server = new RefusingLicenseServer())
            {
                // The server records the request line and the body, joined by a newline, and its
                // refusal text comes back as the reply.
                string reply = new HttpServer().PostData(server.Url, Encoding.UTF8.GetBytes("a=1&b=2"), 5000, "application/x-www-form-urlencoded");

                Assert.Equal(RefusingLicenseServer.Refusal, reply);
                Assert.Equal("POST / HTTP/1.1\na=1&b=2", Assert.Single(server.Requests));
            }
        }
    }
}
