using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using System.Net;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
	/// <summary>
	/// Factory used to create <see cref="INetworkClient"/>
	/// </summary>
	[Legacy]
	public interface IHttpClientFactory
	{
		/// <summary>
		/// Creates a <see cref="INetworkClient"/>.
		/// </summary>
		/// <param name="type">Type of <see cref="INetworkClient"/>.</param>
		/// <param name="configuration">Optional configuration for the request client (Timeouts, default headers, Authentication Schemes, ...)</param>
		/// <returns></returns>
		INetworkClient Build(HttpClientType type, HttpClientConfiguration configuration = null);

		/// <summary>
		/// Creates a <see cref="INetworkClient"/>.
		/// </summary>
		/// <param name="type">Type of <see cref="INetworkClient"/>.</param>
		/// <param name="connectParams">Connection parameters for the client (Password, UserName, port)</param>
		/// <param name="additionalPorts">Additional ports to authorize in the <see cref="CredentialCache"/></param>
		/// <param name="configuration">Optional configuration for the request client (Timeouts, default headers, Authentication Schemes, ...)</param>
		/// <returns></returns>
		INetworkClient Build(HttpClientType type, ConnectionParameters connectParams, int[] additionalPorts, HttpClientConfiguration configuration = null);

		/// <summary>
		/// Creates a <see cref="INetworkClient"/>.
		/// </summary>
		/// <param name="type">Type of <see cref="INetworkClient"/>.</param>
		/// <param name="cache">Credential Cache used for all the authentication.</param>
		/// <param name="configuration">Optional configuration for the request client (Timeouts, default headers, Authentication Schemes, ...)</param>
		/// <returns></returns>
		INetworkClient Build(HttpClientType type, CredentialCache cache, HttpClientConfiguration configuration = null);
	}
}
