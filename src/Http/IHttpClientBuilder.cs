/*
 * Fluent builder for IHttpClient. Each With method returns a builder, so the base address,
 * configuration, credential cache and handler can be chained before Build.
 */
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using System;
using System.Net;
using System.Net.Http;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
	/// <summary>
	/// An http client builder.
	/// </summary>
	public interface IHttpClientBuilder
	{
		IHttpClient Build();

		IHttpClientBuilder WithBaseAddress(Uri uri);

		IHttpClientBuilder WithConfiguration(HttpClientConfiguration configuration);

		IHttpClientBuilder WithCredentialCache(CredentialCache credentialCache);

		IHttpClientBuilder WithHandler(HttpClientHandler handler);
	}
}
