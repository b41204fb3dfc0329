/*
 * Wraps another IHttpClient and turns every non-success response into a NetworkException, passing
 * successful responses through unchanged. The response is checked after the inner send and
 * disposed before the exception leaves, so callers only own responses they actually receive. In
 * the chain HttpClientBuilder assembles, HttpRedirector sits underneath, so a 3xx that reaches
 * this layer is one it did not follow (no Location header, or a second redirect in a row) and is
 * reported as NotFound.
 */
#region Using Directives

using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


using Lantedor.DeviceIntegration.Protocol.Common.Exception;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public sealed class DefaultHttpStatusCodeHandler : IHttpClient
    {
        readonly IHttpClient m_client;

        public DefaultHttpStatusCodeHandler(IHttpClient client)
        {
            Guard.ArgumentNotNull(client, nameof(client));

            m_client = client;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken ct)
        {
            var response = await m_client.SendAsync(request, completionOption, ct);
            ThrowIfUnsuccessfulStatusCodeErrorOccurred(response);
            return response;
        }

        /// <summary>
        /// HandleStatusCodeError throws in every case, so whenever this branch runs the catch
        /// disposes the response and rethrows the original exception.
        /// </summary>
        static void ThrowIfUnsuccessfulStatusCodeErrorOccurred(HttpResponseMessage response)
        {
            try
            {
                if (!response.IsSuccessStatusCode)
                {
                    HandleStatusCodeError(response);
                }
            }
            catch
            {
                response?.Dispose();
                throw;
            }
        }

        static void HandleStatusCodeError(HttpResponseMessage response)
        {
            // Codes not listed, such as 304 Not Modified, 403 Forbidden or any 5xx, fall to
            // UnknownError, still carrying the server's reason phrase.
            switch (response.StatusCode)
            {
                //redirect responses
                case HttpStatusCode.MultipleChoices:
                case HttpStatusCode.MovedPermanently:
                case HttpStatusCode.Found:
                case HttpStatusCode.SeeOther:
                case HttpStatusCode.UseProxy:
                case HttpStatusCode.TemporaryRedirect:
                    throw new NetworkException(NetworkStatusCode.NotFound, response.ReasonPhrase);

                // client error responses
                case HttpStatusCode.RequestTimeout:
                    throw new NetworkException(NetworkStatusCode.RequestTimeout, response.ReasonPhrase);
                case HttpStatusCode.BadRequest:
                    throw new NetworkException(NetworkStatusCode.BadRequest, response.ReasonPhrase);
                case HttpStatusCode.NotFound:
                    throw new NetworkException(NetworkStatusCode.NotFound, response.ReasonPhrase);
                case HttpStatusCode.Unauthorized:
                    throw new NetworkException(NetworkStatusCode.Unauthorized, response.ReasonPhrase);

                default:
                    throw new NetworkException(NetworkStatusCode.UnknownError, response.ReasonPhrase);
            }
        }
    }
}
