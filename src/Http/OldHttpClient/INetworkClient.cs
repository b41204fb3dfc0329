/*
 * Legacy disposable HTTP client offering GET as a stream or string, POST of HttpContent and a
 * settable timeout. Only the path-based calls take cancellation tokens.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
	[Legacy]
	public interface INetworkClient : IDisposable
	{
		Task<Stream> GetStreamAsync(Uri requestUri);

		Task<string> GetAsync(string path, CancellationToken ct);

		Task<HttpResponseMessage> PostAsync(string path, HttpContent content, CancellationToken ct);

		void SetTimeout(int timeout);
	}
}
