#region Using Directives

using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.DeviceIntegration.Protocol.Common.Exception;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    /// <summary>
    /// Decorator that turns a failed response carrying a WWW-Authenticate header into a typed
    /// exception, based on which credentials the cache holds for the request address.
    /// </summary>
    public sealed class AuthenticationErrorDetector : IHttpClient
    {
        readonly IHttpClient m_client;
        readonly ICredentials m_credentials;

        public AuthenticationErrorDetector(IHttpClient client, ICredentials credentials)
        {
            Guard.ArgumentNotNull(client, nameof(client));
            Guard.ArgumentNotNull(credentials, nameof(credentials));

            m_client = client;
            m_credentials = credentials;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }


        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct)
        {
            HttpResponseMessage response = await m_client.SendAsync(request, completionOption, ct);
            ThrowIfAuthenticationErrorOccurred(response, request);
            return response;
        }

        /// <summary>
        /// True only when the cache has neither Basic nor Digest credentials for this address.
        /// </summary>
        static bool IsCredentialsMissingError(NetworkCredential basicCredentials, NetworkCredential digestCredentials)
        {
            return basicCredentials == null && digestCredentials == null;
        }

        /// <summary>
        /// True when we hold credentials for a scheme the device offers, meaning the credentials
        /// were tried and refused.
        /// </summary>
        static bool IsUnauthorizedAuthenticationError(HttpResponseMessage response, NetworkCredential basicCredentials, NetworkCredential digestCredentials)
        {
            return (digestCredentials != null && IsAuthenticationSchemeSupported(response, AuthenticationSchemes.Digest)) ||
                   (basicCredentials != null && IsAuthenticationSchemeSupported(response, AuthenticationSchemes.Basic));
        }

        /// <summary>
        /// Digest wins over Basic when the device offers both.
        /// </summary>
        static AuthenticationSchemes GetPreferredAuthenticationScheme(HttpResponseMessage response)
        {
            if (IsAuthenticationSchemeSupported(response, AuthenticationSchemes.Digest))
            {
                // If the device sends the Digest authentication scheme in WWW-Authenticate header, we need to use Digest authentication
                return AuthenticationSchemes.Digest;
            }
            else if (IsAuthenticationSchemeSupported(response, AuthenticationSchemes.Basic))
            {
                // If the device sends the Basic authentication scheme in WWW-Authenticate header, we should use Basic authentication
                return AuthenticationSchemes.Basic;
            }

            // The device sends anonymous or a combinaison of schemes
            // Since we currently only support Basic and Digest, we should use anonymous (none of the schemes) to throw an unsupported auth scheme error right away
            // If one day we support more authentication schemes we will need to change this logic
            return AuthenticationSchemes.Anonymous;
        }

        static bool IsAuthenticationSchemeSupported(HttpResponseMessage response, AuthenticationSchemes scheme)
        {
            // Scheme names are compared with the enum names "Digest" and "Basic", ignoring case.
            bool? authenticationSchemeExists = response.Headers?.WwwAuthenticate?.Any(value => string.Equals(value?.Scheme, scheme.ToString(), StringComparison.OrdinalIgnoreCase));
            return authenticationSchemeExists.HasValue && authenticationSchemeExists.Value;
        }

        void ThrowIfAuthenticationErrorOccurred(HttpResponseMessage response, HttpRequestMessage request)
        {
            try
            {
                // Only failures with a challenge header are handled here; other failures pass
                // through unchanged for outer handlers.
                if (!response.IsSuccessStatusCode && response.Headers.WwwAuthenticate.Any())
                {
                    HandleAuthenticationError(request, response);
                }
            }
            catch
            {
                // The response is disposed before rethrowing because the caller never receives it.
                response?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Order matters: missing credentials are reported first so the caller learns which scheme
        /// to configure, then a refused login, then an unsupported scheme.
        /// </summary>
        void HandleAuthenticationError(HttpRequestMessage request, HttpResponseMessage response)
        {
            NetworkCredential basicCredentials = m_credentials.GetCredential(request.RequestUri, AuthenticationSchemes.Basic.ToString());
            NetworkCredential digestCredentials = m_credentials.GetCredential(request.RequestUri, AuthenticationSchemes.Digest.ToString());

            if (IsCredentialsMissingError(basicCredentials, digestCredentials))
            {
                var scheme = GetPreferredAuthenticationScheme(response);
                throw new UnauthorizedCameraException(NetworkStatusCode.Unauthorized, response.ReasonPhrase) { AuthenticationScheme = scheme };
            }

            if (IsUnauthorizedAuthenticationError(response, basicCredentials, digestCredentials))
            {
                throw new NetworkException(NetworkStatusCode.Unauthorized, response.ReasonPhrase);
            }

            // Reached when we hold credentials but the device offers neither Basic nor Digest.
            throw new NetworkException(NetworkStatusCode.ForbiddenAuthScheme, "Refusing to connect, because the authentication scheme proposed by the device is not supported: " +
                                                                              response.Headers.WwwAuthenticate.FirstOrDefault()?.Scheme);
        }
    }
}
