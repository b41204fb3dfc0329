/*
 * Builder whose With methods each return a new builder holding the earlier settings plus the one
 * changed value, so one builder can be branched without affecting others. Build assembles three
 * layers: HttpClientWrapper does the actual send with timeouts, HttpRedirector follows at most one
 * redirect, and DefaultHttpStatusCodeHandler on the outside converts the final non-success status
 * into a NetworkException. Settings never given fall back to a new handler, an empty credential
 * cache and a default configuration.
 */
#region Using Directives

using System;
using System.Net;
using System.Net.Http;

using Lantedor.DeviceIntegration.Protocol.Common.Configuration;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public class HttpClientBuilder : IHttpClientBuilder
    {
        readonly Uri m_baseAddress;
        readonly CredentialCache m_credentialCache;
        readonly HttpClientConfiguration m_configuration;
        readonly HttpClientHandler m_handler;

        /// <summary>
        /// Starts with every setting null; Build supplies the defaults.
        /// </summary>
        public HttpClientBuilder()
        {
        }

        private HttpClientBuilder(HttpClientConfiguration config, CredentialCache cache, Uri uri, HttpClientHandler handler)
        {
            m_configuration = config;
            m_credentialCache = cache;
            m_baseAddress = uri;
            m_handler = handler;
        }

        /// <summary>
        /// Builds a client and leaves the builder unchanged; without a handler from WithHandler,
        /// each client gets a new handler of its own.
        /// </summary>
        public IHttpClient Build()
        {
            var handler = m_handler ?? new HttpClientHandler();
            // Credentials are written onto the handler object itself, so a handler given through
            // WithHandler is changed in place. The built client takes ownership of that handler
            // and disposes it together with itself.
            handler.Credentials = m_credentialCache ?? new CredentialCache();
            var configuration = m_configuration ?? new HttpClientConfiguration();

            return new DefaultHttpStatusCodeHandler(
                new HttpRedirector(
                    new HttpClientWrapper(handler, m_baseAddress, configuration)));
        }

        public IHttpClientBuilder WithBaseAddress(Uri uri)
        {
            return new HttpClientBuilder(m_configuration, m_credentialCache, uri, m_handler);
        }

        public IHttpClientBuilder WithConfiguration(HttpClientConfiguration configuration)
        {
            return new HttpClientBuilder(configuration, m_credentialCache, m_baseAddress, m_handler);
        }

        public IHttpClientBuilder WithCredentialCache(CredentialCache credentialCache)
        {
            return new HttpClientBuilder(m_configuration, credentialCache, m_baseAddress, m_handler);
        }

        public IHttpClientBuilder WithHandler(HttpClientHandler handler)
        {
            return new HttpClientBuilder(m_configuration, m_credentialCache, m_baseAddress, handler);
        }
    }
}
