/*
 * Follows at most one HTTP redirect: if the inner client's response is one of the listed 3xx codes
 * and carries a Location header, the same request object is pointed at the new address and sent
 * once more. The second response is returned as it is, even when it is itself a redirect, leaving
 * that to outer layers.
 */
#region Using Directives

using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public sealed class HttpRedirector : IHttpClient
    {
        readonly IHttpClient m_client;

        public HttpRedirector(IHttpClient client)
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
            if (ShouldRedirectRequest(response))
            {
                // A relative Location is resolved against the current request address. The request
                // is resent with its address changed in place.
                request.RequestUri = response.Headers.Location.IsAbsoluteUri ?
                    response.Headers.Location :
                    new Uri(request.RequestUri, response.Headers.Location);
                // Only the second response goes back to the caller, so the first is disposed here.
                response.Dispose();
                response = await m_client.SendAsync(request, completionOption, ct);
            }

            // The caller receives the response from re-directed request or from the original response
            // if no redirection was done.
            return response;
        }

        /// <summary>
        /// Only 300, 301, 302, 303, 305 and 307 count, so 304 and 308 are never followed. A listed
        /// code without a Location header is returned unchanged.
        /// </summary>
        static bool ShouldRedirectRequest(HttpResponseMessage response)
        {
            return (response.StatusCode == HttpStatusCode.MultipleChoices ||
                    response.StatusCode == HttpStatusCode.MovedPermanently ||
                    response.StatusCode == HttpStatusCode.Found ||
                    response.StatusCode == HttpStatusCode.SeeOther ||
                    response.StatusCode == HttpStatusCode.UseProxy ||
                    response.StatusCode == HttpStatusCode.TemporaryRedirect) &&
                   response.Headers.Contains("Location");
        }
    }
}
