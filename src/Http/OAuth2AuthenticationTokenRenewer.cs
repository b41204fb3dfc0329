/*
 * Attaches a Bearer token from the OAuth2 session to each request, and when the inner chain
 * reports Unauthorized through a NetworkException, invalidates the token and tries once more with
 * a newly fetched one. It depends on an inner layer, such as OAuth2AuthenticationErrorDetector,
 * turning an unauthorized reply into that exception; a 401 response that comes back without an
 * exception is returned without any retry.
 */
#region Using Directives

using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Common.OAuth2;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public sealed class OAuth2AuthenticationTokenRenewer : IHttpClient
    {
        const string BearerAuthenticationScheme = "Bearer";

        readonly IHttpClient m_client;
        readonly IOAuth2Session m_oAuth2Session;

        public OAuth2AuthenticationTokenRenewer(IHttpClient client, IOAuth2Session oAuth2Session)
        {
            Guard.ArgumentNotNull(client, nameof(client));
            Guard.ArgumentNotNull(oAuth2Session, nameof(oAuth2Session));

            m_client = client;
            m_oAuth2Session = oAuth2Session;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct)
        {
            var response = default(HttpResponseMessage);

            try
            {
                response = await SendAuthorizedRequestAsync(request, completionOption, ct);
            }
            catch (NetworkException e) when (e.ExceptionCode == NetworkStatusCode.Unauthorized)
            {
                // Silently invalidate the token; this causes to force to renew the token
                await m_oAuth2Session.InvalidateTokenAsync(ct);

                // A second Unauthorized is not caught here and reaches the caller.
                response = await SendAuthorizedRequestAsync(request, completionOption, ct);
            }

            return response;
        }

        async Task<HttpResponseMessage> SendAuthorizedRequestAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct)
        {
            var token = await m_oAuth2Session.GetTokenAsync(ct);

            // The header is set on the caller's request object and replaces any earlier value, so
            // the retry overwrites the stale token before resending the same request.
            request.Headers.Authorization = new AuthenticationHeaderValue(BearerAuthenticationScheme, token);
            return await m_client.SendAsync(request, completionOption, ct);
        }
    }
}
