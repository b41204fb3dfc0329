/*
 * Disposable client that asynchronously fetches an OAuth2 token response and can be cancelled
 * through a token.
 */
using Lantedor.DeviceIntegration.Protocol.Common.OAuth2.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2
{
	public interface IOAuth2Client: IDisposable
	{
		Task<OAuth2TokenResponse> GetTokenAsync(CancellationToken ct);
	}
}
