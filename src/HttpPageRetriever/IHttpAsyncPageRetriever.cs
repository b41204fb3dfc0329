using Lantedor.DeviceIntegration.Protocol.Common.Msg;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.HttpPageRetriever
{
	/// <summary>
	/// Encapsulates the logic for sending page retrieval HTTP request (asynchronous
	/// version).
	/// </summary>
	[Legacy]
	public interface IHttpAsyncPageRetriever
	{
		/// <summary>
		/// Gets the maximum time allowed, in milliseconds, to wait for a response to
		/// an HTTP request.
		/// </summary>
		int HttpRequestTimeout { get; }

		/// <summary>
		/// Gets the maximum time allowed, in milliseconds, to wait during data reception.
		/// </summary>
		int ReadWriteTimeout { get; }

		/// <summary>
		/// Sends an (asynchronous) GET HTTP request.
		/// </summary>
		/// <typeparam name="THttpResponseMsg">
		/// Type of the expected HTTP response message type.
		/// </typeparam>
		/// <param name="requestMsg">The GET Hypertext transfer protocol message.</param>
		/// <param name="ct">Cancellation token to cancel operation.</param>
		/// <returns>The Hypertext transfer protocol (HTTP) response message.</returns>
		Task<THttpResponseMsg> GetWebPageAsync<THttpResponseMsg>(IRequestMsg requestMsg, CancellationToken ct)
			where THttpResponseMsg : IHttpResponseMsg;

		/// <summary>
		/// Sends an (asynchronous) GET HTTP request.
		/// </summary>
		/// <typeparam name="THttpResponseMsg">
		/// Type of the expected HTTP response message type.
		/// </typeparam>
		/// <param name="requestMsg">The GET Hypertext transfer protocol message.</param>
		/// <param name="keepAlive">Flag to indicate if connection should be kept alive after
		/// request to support next call
		///  to GetWebPage with "continue" = true.</param>
		/// <param name="ct">Cancellation token to cancel operation.</param>
		/// <returns>The Hypertext transfer protocol (HTTP) response message.</returns>
		Task<THttpResponseMsg> GetWebPageAsync<THttpResponseMsg>(IRequestMsg requestMsg, bool keepAlive, CancellationToken ct)
			where THttpResponseMsg : IHttpResponseMsg;
	}
}
