/*
 * Turns a failed response that carries WWW-Authenticate challenges into an exception, and returns
 * silently for success or for failures without challenges. The checks run in a fixed order. With
 * no Basic or Digest credential, it throws UnauthorizedCameraException tagged with the offered
 * scheme. A Digest challenge gives Unauthorized, and a Basic challenge gives Unauthorized or
 * ForbiddenAuthScheme depending on whether a Basic credential exists. Any other challenge gives
 * ForbiddenAuthScheme naming the first scheme. Once a challenge is present, the method always
 * throws.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
    /// <summary>
    /// This class implements the <see cref="IHttpResponseValidator"/> interface to validate if the request was well authenticated.
    /// </summary>
    [Legacy]
    public class AuthenticationValidator : IHttpResponseValidator
    {
        /// <inheritdoc/>
        public void Validate(HttpResponseMessage response, ICredentials credentials)
        {
            // Any non-success status is handled here, not only 401.
            if (!response.IsSuccessStatusCode)
            {
                // 401 Unauthorized
                if (response.Headers.WwwAuthenticate.Any())
                {
                    // When no credential source is given, both lookups yield null through the
                    // null-conditional operator, so the first check below throws. The scheme names
                    // come from the enum's ToString, "Basic" and "Digest".
                    var basicCredentials = credentials?.GetCredential(response.RequestMessage.RequestUri, AuthenticationSchemes.Basic.ToString());
                    var digestCredential = credentials?.GetCredential(response.RequestMessage.RequestUri, AuthenticationSchemes.Digest.ToString());

                    // The order matters: each helper throws when it matches, so a later check runs
                    // only if every earlier one returned.
                    ThrowIfNoCredentialsArePresent(response, basicCredentials, digestCredential);
                    ThrowIfSchemeIsDigest(response);
                    ThrowIfSchemeIsBasic(response, basicCredentials);

                    // Reached only when at least one credential exists and no Basic or Digest
                    // challenge was offered, for example a lone "Negotiate" challenge.
                    throw new NetworkException(NetworkStatusCode.ForbiddenAuthScheme,
                                               $"Authentication scheme proposed by the device is not supported: {response.Headers.WwwAuthenticate.FirstOrDefault()?.Scheme}");
                }
            }
        }

        private static void ThrowIfNoCredentialsArePresent(HttpResponseMessage response, NetworkCredential basicCredential, NetworkCredential digestCredential)
        {
            // Fires only when both lookups failed. A single credential of either scheme skips this
            // check.
            if (basicCredential is null && digestCredential is null)
            {
                AuthenticationSchemes authenticationSchemes;

                // Digest is checked before Basic, so a response offering both is reported as
                // Digest.
                if (IsSchemePresent(response, AuthenticationSchemes.Digest))
                {
                    authenticationSchemes = AuthenticationSchemes.Digest;
                }
                else if (IsSchemePresent(response, AuthenticationSchemes.Basic))
                {
                    authenticationSchemes = AuthenticationSchemes.Basic;
                }
                else
                {
                    // Used when the challenges name neither Digest nor Basic.
                    authenticationSchemes = AuthenticationSchemes.Anonymous;
                }

                throw new UnauthorizedCameraException(NetworkStatusCode.Unauthorized, response.ReasonPhrase)
                {
                    AuthenticationScheme = authenticationSchemes
                };
            }
        }

        private static void ThrowIfSchemeIsDigest(HttpResponseMessage response)
        {
            if (IsSchemePresent(response, AuthenticationSchemes.Digest))
            {
                // Thrown for any Digest challenge once some credential exists, whichever scheme
                // that credential was found under.
                throw new NetworkException(NetworkStatusCode.Unauthorized, response.ReasonPhrase);
            }
        }

        private static void ThrowIfSchemeIsBasic(HttpResponseMessage response, NetworkCredential basicCredential)
        {
            if (IsSchemePresent(response, AuthenticationSchemes.Basic))
            {
                // A Basic credential existed, so the failure is reported as a plain Unauthorized.
                if (basicCredential != null)
                {
                    throw new NetworkException(NetworkStatusCode.Unauthorized, response.ReasonPhrase);
                }

                // Reached when only a Digest credential was found and the device offered Basic.
                throw new NetworkException(NetworkStatusCode.ForbiddenAuthScheme, "Refusing to connect to this unit because the connection is not secure.");
            }
        }

        private static bool IsSchemePresent(HttpResponseMessage response, AuthenticationSchemes scheme)
        {
            // Tolerates null headers, a null collection and null entries, and compares scheme
            // names case-insensitively. The "== true" turns a null result into false.
            return response.Headers?.WwwAuthenticate?.Any(value => string.Equals(value?.Scheme, scheme.ToString(), StringComparison.OrdinalIgnoreCase)) == true;
        }
    }
}
