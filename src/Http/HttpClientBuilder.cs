#region Using Directives

using System;
using System.Net;
using System.Net.Http;

using Lantedor.DeviceIntegration.Protocol.Common.Configuration;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    /// <summary>
    /// Immutable builder: each With method returns a new instance and leaves this one unchanged.
    /// </summary>
    public class HttpClientBuilder : IHttpClientBuilder
    {
        readonly Uri m_baseAddress;
        readonly CredentialCache m_credentialCache;
        HttpClientConfiguration m_configuration;
        HttpClientHandler m_handler;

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
        /// Build assigns the defaults to m_handler and m_configuration, and a handler is owned by
        /// the client it is built into, so calling Build twice on one builder shares a handler
        /// between clients.
        /// </summary>
        public IHttpClient Build()
        {
            m_handler = m_handler ?? new HttpClientHandler();
            // This overwrites any Credentials already set on a supplied handler.
            m_handler.Credentials = m_credentialCache ?? new CredentialCache();
            m_configuration = m_configuration ?? new HttpClientConfiguration();

            // Layers from the outside in: status-code mapping, then redirect following, then the
            // raw HTTP call.
            return new DefaultHttpStatusCodeHandler(
                new HttpRedirector(
                    new HttpClientWrapper(m_handler, m_baseAddress, m_configuration)));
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
