using System.Net.Http;
using System.Net.Http.Headers;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
    /// <summary>
    /// This class defines an INetworkClient for Json.
    /// </summary>
    [Legacy]
    public class JsonHttpClientWrapper : HttpClientWrapperOld
    {
        internal JsonHttpClientWrapper(HttpClientConfiguration configuration) : this(new HttpClientHandler(), configuration) { }

        /// <remarks>
        /// <para> 
        /// Those constructors create a new <see cref="HttpClient"/> with the timeout of the configuration.
        /// To change the value call <see cref="HttpClientWrapperOld.SetTimeout"/>
        /// </para>
        /// <paramref name="handler"/> is used to configure how the connection is created (LowFrame, ...)
        /// </remarks>
        internal JsonHttpClientWrapper(HttpMessageHandler handler, HttpClientConfiguration configuration) : base(handler, configuration)
        {
            // The Accept list is cleared first so that application/json is its only value. Client
            // already exists here because the base constructor has run.
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
    }
}
