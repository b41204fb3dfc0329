/*
 * Disposable HTTP client abstraction with a single send method, so the completion option and
 * cancellation are chosen per request.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
	/// <summary>
	/// A http client.
	/// </summary>
	public interface IHttpClient : IDisposable
	{
		Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct);
	}
}
