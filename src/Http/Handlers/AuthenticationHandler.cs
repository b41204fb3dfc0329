/*
 * Sends each request once, and on a 401 resends the same request object once with an Authorization
 * header. Digest is tried first, then Basic. A scheme is used only when the credential source has
 * a credential for the request URI under that scheme name and the response offers a challenge of
 * that scheme. The first response is disposed before the retry, and the retry's response is
 * returned as is, so a second 401 reaches the caller unchanged.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Handlers
{
    /// <summary>
    /// This class provides a delegating handler to authenticate the outgoing request.
    /// </summary>
    public class AuthenticationHandler : DelegatingHandler
    {
        /// <summary>
        /// Queried per request with the request URI and a scheme name, so different endpoints and
        /// schemes can resolve to different credentials.
        /// </summary>
        private readonly ICredentials m_credentials;

        public AuthenticationHandler(HttpMessageHandler innerHandler, ICredentials credentials)
            : base(innerHandler)
        {
            m_credentials = credentials;
        }

        /// <inheritdoc />
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The first attempt goes out with whatever Authorization header the caller set, if
            // any.
            var httpResponseMessage = await base.SendAsync(request, cancellationToken);

            if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Attempt digest authentication.
                var credentials = m_credentials.GetCredential(request.RequestUri, "Digest");
                // Matches the scheme case-insensitively and uses only the first Digest challenge
                // when several are offered.
                var authenticateHeaderValue = httpResponseMessage.Headers.WwwAuthenticate.FirstOrDefault(h => string.Equals(h.Scheme, "Digest", StringComparison.OrdinalIgnoreCase));

                // Both a Digest credential and a Digest challenge are required. Otherwise control
                // falls through to the Basic attempt.
                if (credentials != null && authenticateHeaderValue != null)
                {
                    var parser = new DigestAuthenticationChallengeParser();
                    // The parser reads the challenge's parameter string. The result builds the
                    // header value from the credential, the request URI and the HTTP method name,
                    // so these must match the request being resent.
                    var authorizationValue = parser.Parse(authenticateHeaderValue.Parameter)
                                                   .GetAuthorization(credentials, request.RequestUri, request.Method.Method);

                    request.Headers.Authorization = new AuthenticationHeaderValue("Digest", authorizationValue);
                    // Releases the rejected response before the same request is sent again.
                    httpResponseMessage.Dispose();
                    // Returns the retried response without inspecting it again, so at most one
                    // retry happens per call.
                    return await base.SendAsync(request, cancellationToken);
                }
                
                // Attempt basic authentication.
                credentials = m_credentials.GetCredential(request.RequestUri, "Basic");
                // Uses the same case-insensitive, first-match lookup as the Digest branch.
                authenticateHeaderValue = httpResponseMessage.Headers.WwwAuthenticate.FirstOrDefault(h => string.Equals(h.Scheme, "Basic", StringComparison.OrdinalIgnoreCase));

                if (credentials != null && authenticateHeaderValue != null)
                {
                    var parser = new BasicAuthenticationChallenge();

                    // The Basic token needs no challenge parameters, so only the credential is
                    // used.
                    var authorizationValue = parser.GetAuthorization(credentials);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authorizationValue);
                    httpResponseMessage.Dispose();
                    return await base.SendAsync(request, cancellationToken);
                }
            }

            // Reached for any non-401 status, or for a 401 where neither scheme has both a
            // credential and a challenge.
            return httpResponseMessage;
        }
    }
}
