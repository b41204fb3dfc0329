using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Handlers
{
    /// <summary>
    /// Provides a delegating handler to manage http connections via <see cref="HttpClientConfiguration"/>.
    /// </summary>
    public class ConfigurationHandler : DelegatingHandler
    {
        private readonly HttpClientConfiguration m_configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationHandler"/> class.
        /// </summary>
        /// <param name="innerHandler">The inner handler to apply.</param>
        /// <param name="configuration">The configuration to apply.</param>
        public ConfigurationHandler(HttpClientHandler innerHandler, HttpClientConfiguration configuration)
        {
            // These values are copied onto the handler before it becomes InnerHandler.
            // HttpClientHandler settings cannot be changed once a request has started.
            m_configuration = configuration;

            innerHandler.AllowAutoRedirect = m_configuration.AllowAutoRedirect;
            innerHandler.PreAuthenticate = m_configuration.PreAuthenticate;

            InnerHandler = innerHandler;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Every request that passes through gets the configured HTTP version, replacing any
            // version the caller set.
            request.Version = m_configuration.Version;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
