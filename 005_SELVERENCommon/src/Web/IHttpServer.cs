/*
 * Checks whether a server is reachable and posts bytes to it, returning the reply text.
 */
namespace SELVEREN.Common.Web
{
	using System;

	public interface IHttpServer
	{
		bool IsAvailable(Uri serverUri);
		string PostData(Uri postUri, byte[] data, int timeout, string contentType);
	}
}
