/*
 * Legacy check run on an HTTP response together with the request's credentials.
 */
using System.Net;
using System.Net.Http;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
	[Legacy]
	public interface IHttpResponseValidator
	{
		void Validate(HttpResponseMessage response, ICredentials credentials);
	}
}
