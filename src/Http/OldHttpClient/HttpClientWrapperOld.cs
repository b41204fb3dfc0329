using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
    /// <summary>
    /// This class defines an INetworkClient using HttpClientWrapperOld.
    /// </summary>
    [Legacy]
    public class HttpClientWrapperOld : INetworkClient
    {
        /// <summary>
        /// The handler created here belongs to the HttpClient and is disposed together with it.
        /// </summary>
        internal HttpClientWrapperOld(HttpClientConfiguration configuration) : this(new HttpClientHandler(), configuration) { }

        /// <remarks>
        /// Those constructors create a new <see cref="HttpClient"/> with the timeout of the configuration.
        /// To change the value call <see cref="SetTimeout"/>
        /// </remarks>
        /// <param name="handler"> is used to configure how the connection is created (LowFrame, ...)</param>
        /// <param name="configuration">The configuration to apply.</param>
        internal HttpClientWrapperOld(HttpMessageHandler handler, HttpClientConfiguration configuration)
        {
            Guard.ArgumentNotNull(handler, nameof(handler));
            Guard.ArgumentNotNull(configuration, nameof(configuration));

            Configuration = configuration;
            // HttpClient disposes the handler when the client is disposed, so a handler passed in
            // must not be shared with another client.
            Client = new HttpClient(handler)
            {
                Timeout = configuration.Timeout
            };
        }

        protected HttpClient Client { get; }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        protected HttpClientConfiguration Configuration { get; }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the stream asynchronous.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        /// <returns>
        /// A task with the result of the stream asynchronous.
        /// </returns>
        public Task<Stream> GetStreamAsync(Uri requestUri)
        {
            // Unlike GetAsync and PostAsync, failures here are not mapped to NetworkException. A
            // non-success status throws HttpRequestException.
            return Client.GetStreamAsync(requestUri);
        }

        /// <summary>
        /// Sends a GET request to the specified Uri as an asynchronous operation using an HTTP
        /// completion option and a cancellation token.
        /// </summary>
        /// <param name="path">The request URI.</param>
        /// <param name="ct">The Cancellation token to cancel operation.</param>
        /// <returns>The task object representing the asynchronous operation. The returned value in the task contains the string received in the response.</returns>
        /// <exception> Thrown when connection fail to the specified Uri or the Uri is invalid. </exception>
        /// <exception cref="OperationCanceledException">Thrown when the service request is canceled.</exception>
        public async Task<string> GetAsync(string path, CancellationToken ct)
        {
            HttpResponseMessage response;

            try
            {
                // TaskCanceledException covers both an elapsed Timeout and cancellation through
                // ct, and both are reported as RequestTimeout.
                response = await Client.GetAsync(path, ct);
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    response.Dispose();
                    return result;
                }
            }
            catch (TaskCanceledException e)
            {
                throw new NetworkException(NetworkStatusCode.RequestTimeout, $"Request to {path} has timed out.", e);
            }
            catch (HttpRequestException e)
            {
                throw new NetworkException(NetworkStatusCode.UnknownError, $"Failed to query {path}.", e);
            }

            // This is reached only for a non-success status. Every path above either returns or
            // throws, so response is always assigned here.
            var httpStatusCode = response.StatusCode;
            var reasonPhrase = response.ReasonPhrase;
            response.Dispose();

            // Statuses without a case, such as 403 or 500, map to UnknownError. The reason phrase
            // may be null.
            switch (httpStatusCode)
            {
                case HttpStatusCode.BadRequest:
                    throw new NetworkException(NetworkStatusCode.BadRequest, reasonPhrase);

                case HttpStatusCode.Unauthorized:
                    throw new NetworkException(NetworkStatusCode.Unauthorized, reasonPhrase);

                case HttpStatusCode.NotFound:
                    throw new NetworkException(NetworkStatusCode.NotFound, reasonPhrase);

                case HttpStatusCode.RequestTimeout:
                    throw new NetworkException(NetworkStatusCode.RequestTimeout, reasonPhrase);

                default:
                    throw new NetworkException(NetworkStatusCode.UnknownError, reasonPhrase);
            }
        }

        /// <summary>
        /// Specifies the request's timeout (in seconds).
        /// </summary>
        /// <param name="timeout">The maximum amount of time a request is allowed to take. Ex: 3s (3000ms).</param>
        public void SetTimeout(int timeout)
        {
            // The value is in seconds, so 3 gives a three-second timeout. HttpClient rejects a
            // Timeout change after its first request has been sent.
            Client.Timeout = TimeSpan.FromSeconds(timeout);
        }

        /// <summary>
        /// On success the response is returned undisposed, and the caller must dispose it.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string path, HttpContent content, CancellationToken ct)
        {
            HttpResponseMessage response;

            try
            {
                // new Uri(path) requires an absolute URI. A relative path throws
                // UriFormatException, which the catches below do not handle.
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(path))
                {
                    Version = Configuration.Version,
                    Content = content
                };

                response = await Client.SendAsync(request, ct);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }
            }
            catch (TaskCanceledException e)
            {
                throw new NetworkException(NetworkStatusCode.RequestTimeout, $"Request to {path} has timed out.", e);
            }
            catch (HttpRequestException e)
            {
                throw new NetworkException(NetworkStatusCode.UnknownError, $"Failed to query {path}.", e);
            }

            // The status mapping below matches the one in GetAsync.
            var httpStatusCode = response.StatusCode;
            var reasonPhrase = response.ReasonPhrase;
            response.Dispose();

            switch (httpStatusCode)
            {
                case HttpStatusCode.BadRequest:
                    throw new NetworkException(NetworkStatusCode.BadRequest, reasonPhrase);

                case HttpStatusCode.Unauthorized:
                    throw new NetworkException(NetworkStatusCode.Unauthorized, reasonPhrase);

                case HttpStatusCode.NotFound:
                    throw new NetworkException(NetworkStatusCode.NotFound, reasonPhrase);

                case HttpStatusCode.RequestTimeout:
                    throw new NetworkException(NetworkStatusCode.RequestTimeout, reasonPhrase);

                default:
                    throw new NetworkException(NetworkStatusCode.UnknownError, reasonPhrase);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the client also disposes the handler given to the constructor.
                Client.Dispose();
            }
        }
    }
}
