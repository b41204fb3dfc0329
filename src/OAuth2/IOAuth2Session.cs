using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2
{
	/// <summary>
	/// Represents an OAuth2 session usable by multiple async operation.
	/// </summary>
	public interface IOAuth2Session : IDisposable
	{
		/// <summary>
		/// Return a valid OAuth authorization token.
		/// </summary>
		Task<string> GetTokenAsync(CancellationToken ct);

		/// <summary>
		/// Discards the current token so the next GetTokenAsync call returns a fresh one.
		/// </summary>
		Task InvalidateTokenAsync(CancellationToken ct);
	}
}
