/*
 * Innermost layer that performs the real send through a single HttpClient, timing each request
 * with a cancellation token instead of HttpClient's own timeout. Transport failures and timeouts
 * become a NetworkException with UnknownError, while a cancellation requested by the caller
 * propagates unchanged.
 */
#region Using Directives

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public sealed class HttpClientWrapper : IHttpClient
    {
        readonly HttpClient m_client;
        /// <summary>
        /// Fallback timeout for requests that carry none of their own through SetTimeout.
        /// </summary>
        readonly TimeSpan m_requestTimeout;

        public HttpClientWrapper(HttpClientHandler handler, Uri baseAddress,
            HttpClientConfiguration configuration)
        {
            Guard.ArgumentNotNull(handler, nameof(handler));
            Guard.ArgumentNotNull(configuration, nameof(configuration));

            m_requestTimeout = configuration.Timeout;

            // These handler settings are applied before the HttpClient below sends anything, since
            // HttpClientHandler does not accept property changes once it has started sending.
            handler.AllowAutoRedirect = configuration.AllowAutoRedirect;
            handler.PreAuthenticate = configuration.PreAuthenticate;

            // disposeHandler: true gives this wrapper ownership of the handler: disposing the
            // wrapper also disposes the handler passed in.
            m_client = new HttpClient(handler, disposeHandler: true)
            {
                BaseAddress = baseAddress,
                Timeout = Timeout.InfiniteTimeSpan // use our own timeouts
            };

            m_client.DefaultRequestHeaders.ExpectContinue = configuration.ExpectContinue;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct)
        {
            try
            {
                using (CancellationTokenSource cts = GetCancellationTokenSource(request, ct))
                {
                    // HttpClient sends a request message only once, so each send gets a fresh copy
                    // and a resent request (redirect, token retry) goes out again. The address that
                    // HttpClient resolves is handed back to the caller's request.
                    HttpRequestMessage copy = Copy(request);
                    HttpResponseMessage response = await m_client.SendAsync(copy, completionOption, cts.Token);
                    request.RequestUri = copy.RequestUri;
                    return response;
                }
            }
            catch (System.Exception e) when (e is HttpRequestException || (e is TaskCanceledException && !ct.IsCancellationRequested))
            {
                // A TaskCanceledException while the caller's token is still uncancelled means the
                // linked source's timer fired, so the request timed out; it is wrapped with the
                // original as inner exception. Exceptions of other types pass through unchanged.
                throw new NetworkException(NetworkStatusCode.UnknownError, $"Failed to query {request.RequestUri}.", e);
            }
        }

        /// <summary>
        /// Keeps the method, address, headers, content, version and properties, the per-request
        /// timeout among them.
        /// </summary>
        static HttpRequestMessage Copy(HttpRequestMessage request)
        {
            // Content is the same object as in the original request, not a copy of its bytes.
            var copy = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Content = request.Content,
                Version = request.Version
            };

            foreach (var header in request.Headers)
            {
                // Content headers live on the Content object and come along with it; only request
                // headers need copying here.
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            foreach (var property in request.Properties)
            {
                copy.Properties[property.Key] = property.Value;
            }

            return copy;
        }

        CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken ct)
        {
            var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Example: with a 5 s request timeout and a caller token that never fires, the send is
            // cancelled after 5 s; a caller cancel at 2 s stops it sooner. Disposing the source
            // stops its timer.
            cts.CancelAfter(request.GetTimeout() ?? m_requestTimeout);     // if no timeout is configured for the request, use m_requestTimeout
            return cts;
        }
    }
}
