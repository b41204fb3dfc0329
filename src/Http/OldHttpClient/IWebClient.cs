using System;
using Lantedor.DeviceIntegration.Protocol.Common.Msg;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
	/// <summary>
	/// Encapsulates the logic for sending page retrieval HTTP request (asynchronous
	/// version).
	/// </summary>
	[Legacy]
	public interface IWebClient : IDisposable
	{
		/// <summary>
		/// Gets access to the underlying read-only HTTP network client.
		/// </summary>
		INetworkClient NetworkClient { get; }

		/// <summary>
		/// Sends an (asynchronous) GET HTTP request.
		/// </summary>
		/// <typeparam name="THttpResponseMsg">
		/// Type of the expected HTTP response message type (read-only).
		/// </typeparam>
		/// <param name="requestMsg">The GET Hypertext transfer protocol message (read-only).</param>
		/// <param name="ct">Cancellation token to cancel operation.</param>
		/// <returns>The Hypertext transfer protocol (HTTP) response message (read-only).</returns>
		Task<THttpResponseMsg> GetAsync<THttpResponseMsg>(IRequestMsg requestMsg, CancellationToken ct) where THttpResponseMsg : IHttpResponseMsg;

		/// <summary>
		/// Sets timeout.
		/// </summary>
		/// <param name="timeout">Timeout value.</param>
		void SetTimeout(int timeout);
	}
}
