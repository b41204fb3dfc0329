/*
 * Creates INetworkClient wrappers, either plain HTTP or JSON, on top of different HTTP handler
 * setups. The setups are a bare HttpClientHandler, one holding a credential cache (optionally with
 * certificate validation), or a chain that authenticates and validates responses itself. Every
 * public overload replaces a null configuration with one shared default that has
 * pre-authentication turned off. An unknown client type yields null instead of an exception, so
 * callers must check the result.
 */
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Http.Handlers;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
    /// <summary>
    /// Implementation of <see cref="IHttpClientFactory"/>.
    /// </summary>
    [Legacy]
    public class HttpClientFactory : IHttpClientFactory
    {
        /// <summary>
        /// A single instance, shared by every build call that passes no configuration.
        /// </summary>
        private static readonly HttpClientConfiguration s_defaultHttpClientConfiguration = new HttpClientConfiguration().WithPreAuthenticate(false);

        /// <inheritdoc/>
        public INetworkClient Build(HttpClientType type, HttpClientConfiguration configuration = null)
        {
            // Null falls back to the shared default here, before the type switch.
            configuration = configuration ?? s_defaultHttpClientConfiguration;
            switch (type)
            {
                case HttpClientType.Http:
                    return new HttpClientWrapperOld(configuration);
                case HttpClientType.Json:
                    return new JsonHttpClientWrapper(configuration);
                default:
                    // Unknown types return null rather than throwing.
                    return null;
            }
        }

        /// <inheritdoc/>
        public INetworkClient Build(HttpClientType type, ConnectionParameters connectParams, int[] additionalPorts, HttpClientConfiguration configuration = null)
        {
            configuration = configuration ?? s_defaultHttpClientConfiguration;

            // Builds the credential cache from the connection parameters plus the extra ports.
            var credentialCache = CredentialCacheBuilder.BuildCredentialCache(connectParams, additionalPorts);
            // Credentials and certificate checking sit on the HttpClientHandler itself, so
            // challenge handling is left to that handler.
            var httpMessageHandler = BuildHttpMessageHandler(credentialCache, connectParams.CertificateSecurityOptions);

            // Hands the configured handler to the private overload, which chooses the wrapper.
            return Build(type, httpMessageHandler, configuration);
        }

        /// <inheritdoc/>
        public INetworkClient Build(HttpClientType type, CredentialCache cache, HttpClientConfiguration configuration = null)
        {
            configuration = configuration ?? s_defaultHttpClientConfiguration;

            // No certificate callback is set, so the handler's default certificate validation
            // applies.
            var httpMessageHandler = BuildHttpMessageHandler(cache);

            return Build(type, httpMessageHandler, configuration);
        }

        /// <inheritdoc/>
        public INetworkClient BuildWithAuthenticationHandler(HttpClientType type,
                                                             ConnectionParameters connectParams,
                                                             int[] additionalPorts,
                                                             HttpClientConfiguration configuration = null)
        {
            var credentialCache = CredentialCacheBuilder.BuildCredentialCache(connectParams, additionalPorts);

            // Defaulting of a null configuration is left to the overload called here.
            return BuildWithAuthenticationHandler(type, connectParams, credentialCache, configuration);
        }

        /// <inheritdoc/>
        public INetworkClient BuildWithAuthenticationHandler(HttpClientType type,
                                                             ConnectionParameters connectParams,
                                                             CredentialCache cache,
                                                             HttpClientConfiguration configuration = null)
        {
            configuration = configuration ?? s_defaultHttpClientConfiguration;
            // The configuration is needed here too, because ConfigurationHandler inside the chain
            // applies its redirect, pre-authenticate and version settings.
            var httpMessageHandler = BuildHttpMessageHandlerWithAuthenticationHandler(cache, connectParams.CertificateSecurityOptions, configuration);

            return Build(type, httpMessageHandler, configuration);
        }

        /// <summary>
        /// Chooses the wrapper by type around an already built handler. It does not default the
        /// configuration, so callers must pass a non-null one.
        /// </summary>
        private static INetworkClient Build(HttpClientType type, HttpMessageHandler handler, HttpClientConfiguration configuration)
        {
            switch (type)
            {
                case HttpClientType.Http:
                    return new HttpClientWrapperOld(handler, configuration);
                case HttpClientType.Json:
                    return new JsonHttpClientWrapper(handler, configuration);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Build an HttpMessageHandler from its type.
        /// </summary>
        /// <param name="cache">ICredentials</param>
        /// <returns>HttpMessageHandler</returns>
        private static HttpMessageHandler BuildHttpMessageHandler(ICredentials cache)
        {
            // PreAuthenticate is false, so credentials are sent only after the server's challenge.
            return new HttpClientHandler { Credentials = cache, PreAuthenticate = false };
        }

        /// <summary>
        /// Build an HttpMessageHandler from its type.
        /// </summary>
        /// <param name="cache">ICredentials</param>
        /// <param name="certificateSecurityOptions">The certificate security options to apply to this http client.</param>
        /// <returns>HttpMessageHandler</returns>
        private static HttpMessageHandler BuildHttpMessageHandler(ICredentials cache,
                                                                  CertificateSecurityOptions certificateSecurityOptions)
        {
            var certificateValidator = new CertificateValidator(certificateSecurityOptions);

            // Certificate validation is delegated to the validator built from the connection's
            // options.
            return new HttpClientHandler { Credentials = cache, PreAuthenticate = false, ServerCertificateCustomValidationCallback = certificateValidator.CertificateValidation };
        }

        private static HttpMessageHandler BuildHttpMessageHandlerWithAuthenticationHandler(
            ICredentials credentials,
            CertificateSecurityOptions certificateSecurityOptions,
            HttpClientConfiguration configuration)
        {
            var certificateValidator = new CertificateValidator(certificateSecurityOptions);

            // The chain, from outermost to innermost, is ResponseValidationHandler,
            // AuthenticationHandler, ConfigurationHandler, HttpClientHandler. The innermost
            // handler gets no Credentials, so 401 challenges are answered only by
            // AuthenticationHandler's single retry.
            var authenticationHandler = new AuthenticationHandler(
                new ConfigurationHandler(
                    new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = certificateValidator.CertificateValidation,
                    },
                    configuration),
                credentials);

            // AuthenticationValidator is the only validator in this chain.
            var validatorList = new System.Collections.Generic.List<IHttpResponseValidator>
            {
                new AuthenticationValidator(),
            };

            // Validation sees the response after AuthenticationHandler's retry, so a 401 that
            // survives the retry is turned into an exception there.
            return new ResponseValidationHandler(authenticationHandler, credentials, validatorList);
        }
    }
}
