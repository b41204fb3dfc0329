using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Msg;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
    /// <summary>
    /// This class provides a generic way to handle the web camera operation. 
    /// </summary>
    [Legacy]
    public abstract class AbstractWebClient : IWebClient
    {
        /// <summary>
        /// Gets the client.
        /// </summary>
        public INetworkClient NetworkClient { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractWebClient"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when<paramref name="client"/> is null.</exception>
        protected AbstractWebClient(INetworkClient client)
        {
            // NetworkClient is never null after construction. This instance disposes it in
            // Dispose(bool).
            Guard.ArgumentNotNull(client, nameof(client));

            NetworkClient = client;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            // This keeps the standard dispose pattern, so a finalizer added by a derived class is
            // skipped after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        public async Task<THttpResponseMsg> GetAsync<THttpResponseMsg>(IRequestMsg requestMsg, CancellationToken ct) where THttpResponseMsg : IHttpResponseMsg
        {
            Guard.ArgumentNotNull(requestMsg, nameof(requestMsg));
            Guard.ArgumentNotNull(ct, nameof(ct));

            // Only the absolute form of requestMsg.Uri is sent. Exceptions thrown by NetworkClient
            // reach the caller unchanged.
            string resultPage = await NetworkClient.GetAsync(requestMsg.Uri.AbsoluteUri, ct);

            // The cast throws InvalidCastException if ParseResultPage returns another type. A null
            // result passes the cast when THttpResponseMsg is a reference type.
            return (THttpResponseMsg)ParseResultPage(requestMsg, resultPage);
        }

        /// <inheritdoc/>
        public void SetTimeout(int timeout)
        {
            NetworkClient.SetTimeout(timeout);
        }

        /// <summary>
        /// Parses the result page.
        /// </summary>
        /// <param name="requestMsg">The request message.</param>
        /// <param name="page">The page.</param>
        protected abstract IHttpResponseMsg ParseResultPage(IRequestMsg requestMsg, string page);

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NetworkClient?.Dispose();
            }
        }
    }
}
