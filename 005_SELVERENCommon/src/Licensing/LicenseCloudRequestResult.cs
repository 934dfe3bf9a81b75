/*
 * The outcome of one request to the licence service: its status, the raw reply text and, for a
 * failed request, the exception that ended it.
 */
using System;

namespace SELVEREN.Common.Licensing
{
    public class LicenseCloudRequestResult
    {
        public LicenseCloudRequestResult(LicenseCloudRequestStatus status, string response)
            : this(status, response, null)
        {
        }

        public LicenseCloudRequestResult(LicenseCloudRequestStatus status, string response, Exception exception)
        {
            Status = status;
            Response = response;
            Exception = exception;
        }

        public LicenseCloudRequestStatus Status { get; private set; }

        public string Response { get; private set; }

        public Exception Exception { get; private set; }
    }
}
