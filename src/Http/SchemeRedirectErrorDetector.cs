/*
 * Rejects any 3xx response whose absolute Location uses a scheme other than the request's,
 * throwing a NetworkException with SecurityFailure after disposing the response. Relative
 * locations, same-scheme redirects and all non-3xx responses pass through unchanged, leaving any
 * following to other layers.
 */
#region Using Directives

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.DeviceIntegration.Protocol.Common.Exception;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public sealed class SchemeRedirectErrorDetector : IHttpClient
    {
        readonly IHttpClient m_client;

        public SchemeRedirectErrorDetector(IHttpClient client)
        {
            Guard.ArgumentNotNull(client, nameof(client));

            m_client = client;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct)
        {
            var response = await m_client.SendAsync(request, completionOption, ct);
            ThrowIfSchemeRedirectErrorOccurred(response, request);
            return response;
        }

        static void ThrowIfSchemeRedirectErrorOccurred(HttpResponseMessage response, HttpRequestMessage request)
        {
            try
            {
                if (IsRedirectStatusCode((int)response.StatusCode) && IsRedirectingToHttpOrHttps(request, response))
                {
                    throw new NetworkException(NetworkStatusCode.SecurityFailure,
                        $"The device is attempting to redirect to {response.Headers.Location?.Scheme}, " +
                        $"but was enrolled using {request.RequestUri.Scheme}: {request.RequestUri}.");
                }
            }
            catch
            {
                response?.Dispose();
                throw;
            }
        }

        static bool IsRedirectStatusCode(int statusCode)
        {
            // All the redirect status codes are in the range '300-399'
            return statusCode is >= 300 and <= 399;
        }

        static bool IsRedirectingToHttpOrHttps(HttpRequestMessage request, HttpResponseMessage response)
        {
            // A missing Location also yields false, so the response passes.
            if (response.Headers.Location?.IsAbsoluteUri ?? false)
            {
                return response.Headers.Location?.Scheme != request.RequestUri.Scheme;
            }

            // If the uri in the location header is not absolute, we expect the current schema since it is a relative location
            return false;
        }
    }
}
