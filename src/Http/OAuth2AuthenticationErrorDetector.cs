#region Using Directives

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.DeviceIntegration.Protocol.Common.Exception;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    /// <summary>
    /// For devices using bearer tokens: any failure that carries a challenge header becomes an
    /// exception, either Unauthorized for Bearer or ForbiddenAuthScheme for any other scheme.
    /// </summary>
    public sealed class OAuth2AuthenticationErrorDetector : IHttpClient
    {
        const string BearerAuthenticationScheme = "Bearer";

        readonly IHttpClient m_client;

        public OAuth2AuthenticationErrorDetector(IHttpClient client)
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

            ThrowIfUnauthorizedResponse(response);

            return response;
        }


        static void ThrowIfUnauthorizedResponse(HttpResponseMessage response)
        {
            try
            {
                // Used to make sure we don't have more than the unauthorized authentication scheme in WWW-Authenticate Header
                if (!response.IsSuccessStatusCode && response.Headers.WwwAuthenticate.Any())
                {
                    // This throws for Bearer, so the throw that follows is reached only for other
                    // schemes.
                    ThrowIfAuthenticationSchemeIsBearer(response);

                    // There is no authentication scheme supported; throw a forbidden error
                    throw new NetworkException(NetworkStatusCode.ForbiddenAuthScheme, "Refusing to connect, because the authentication scheme proposed by the device is not supported: " +
                                                                                      response.Headers.WwwAuthenticate.FirstOrDefault()?.Scheme);
                }
            }
            catch
            {
                // Disposed here because the caller never receives the response.
                response?.Dispose();
                throw;
            }
        }

        static void ThrowIfAuthenticationSchemeIsBearer(HttpResponseMessage response)
        {
            if (IsAuthenticationSchemeSupported(response, BearerAuthenticationScheme))
            {
                // When Bearer authentication scheme is supported, an unauthorized camera exception must be thrown by the setup decorator
                // so that the camera can expose the right setup variables in the CameraConfigResult
                throw new NetworkException(NetworkStatusCode.Unauthorized, response.ReasonPhrase);
            }
        }

        static bool IsAuthenticationSchemeSupported(HttpResponseMessage response, string scheme)
        {
            bool? authenticationSchemeExists = response.Headers?.WwwAuthenticate?.Any(value => string.Equals(value?.Scheme, scheme, StringComparison.OrdinalIgnoreCase));
            return authenticationSchemeExists.HasValue && authenticationSchemeExists.Value;
        }
    }
}
