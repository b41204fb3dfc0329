using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Msg;
using Lantedor.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.HttpPageRetriever
{
    /// <summary>
    /// Retrieves data from an html page or an XML web page through http GET requests.
    /// </summary>
    public abstract class HttpAsyncPageRetriever : IHttpAsyncPageRetriever
    {
        #region Constants

        /// <summary>
        /// Both values are in milliseconds, for HttpWebRequest.Timeout and ReadWriteTimeout.
        /// </summary>
        private const int DefaultHttpRequestTimeout = 10000; // ms (= 10 seconds)
        private const int DefaultHttpWriteTimeout = 60000; // ms (= 1 minute)

        #endregion

        #region Properties

        /// <summary>
        /// Gets timeout (in milliseconds) for http requests. This property can be overriden to change the standard timeout for page retrieval
        /// by the http retriever.
        /// </summary>
        public virtual int HttpRequestTimeout => DefaultHttpRequestTimeout;

        /// <summary>
        /// Gets timeout (in milliseconds) for data upload. This property can be overriden to change the standard timeout for post
        /// by the http retriever.
        /// </summary>
        public virtual int ReadWriteTimeout => DefaultHttpWriteTimeout;

        #endregion

        #region Public Functions

        /// <summary>
        /// Gets the web page of the request.
        /// </summary>
        public virtual Task<THttpResponseMsg> GetWebPageAsync<THttpResponseMsg>(IRequestMsg requestMsg, bool keepAlive, CancellationToken ct)
            where THttpResponseMsg : IHttpResponseMsg
        {
            // ProcessException always throws, so a WebException during creation surfaces as a
            // NetworkException instead of a null request.
            HttpWebRequest webRequest = CreateRequest(requestMsg.Uri, requestMsg.ConnectParams, keepAlive);
            return GetWebPageAsync<THttpResponseMsg>(requestMsg, webRequest, ct);
        }

        /// <summary>
        /// Gets the web page of the request using a persistent connection.
        /// </summary>
        public virtual Task<THttpResponseMsg> GetWebPageAsync<THttpResponseMsg>(IRequestMsg requestMsg, CancellationToken ct)
            where THttpResponseMsg : IHttpResponseMsg
        {
            return GetWebPageAsync<THttpResponseMsg>(requestMsg, true, ct);
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Extract a string (page text) from the http response
        /// </summary>
        protected static string ExtractPageTextFromResponse(WebResponse response)
        {
            // declare inside to make it thread-safe
            var done = false;
            StringBuilder pageText = new StringBuilder();
            try
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    var bytesReceivedCount = 0;
                    var buffer = new byte[8192];
                    while (!done)
                    {
                        // Read the next chunk of the response stream
                        if (responseStream != null)
                        {
                            // If the stream is null, the count stays 0 and the loop ends after one
                            // pass with empty text.
                            bytesReceivedCount = responseStream.Read(buffer, 0, buffer.Length);
                        }

                        // Read current bytes from byte string
                        if (bytesReceivedCount != 0)
                        {
                            // ASCII decoding turns every byte above 0x7F into '?'. Because the
                            // decoding is single-byte, decoding each chunk separately cannot split
                            // a character.
                            var currentContent = Encoding.ASCII.GetString(buffer, 0, bytesReceivedCount);
                            pageText.Append(currentContent);
                        }
                        // Check if complete request processed
                        done = bytesReceivedCount <= 0; //should be zero
                    }
                }
            }
            catch (WebException e)
            {
                pageText.Clear();
                pageText.AppendLine("Web exception occurred when trying to get web page. This should not have happened.");
                pageText.Append("Exception: " + e.Message);
                // Rethrown with its status, so that the caller maps it as it maps a failed request.
                throw new WebException(pageText.ToString(), e, e.Status, e.Response);
            }
            finally
            {
                // The response is closed here even though the caller also disposes it.
                response.Close();
            }
            return pageText.ToString();
        }

        protected virtual HttpWebRequest CreateRequest(Uri requestUri, ConnectionParameters connectParams)
        {
            return CreateRequest(requestUri, connectParams, true);
        }

        protected virtual HttpWebRequest CreateRequest(Uri requestUri, ConnectionParameters connectParams, bool keepAlive)
        {
            return CreateRequest(requestUri, connectParams, keepAlive, null);
        }

        protected virtual HttpWebRequest CreateRequest(Uri requestUri, ConnectionParameters connectParams, bool keepAlive, Cookie cookie)
        {
            HttpWebRequest webRequest = null;
            try
            {
                ICredentials credentials = new NetworkCredential(connectParams.Username, connectParams.Password);
                // A Digest-only credential cache is used whenever unsecure connections are
                // disallowed or Digest is configured. Otherwise the plain credential lets the
                // framework answer any scheme, Basic included.
                if (!connectParams.AllowUnsecureConnection || connectParams.AuthScheme == AuthenticationScheme.Digest)
                {
                    var credentialCache = new CredentialCache();
                    credentialCache.Add(requestUri, AuthenticationScheme.Digest.ToString(), (NetworkCredential)credentials);
                    credentials = credentialCache;
                }
                webRequest = (HttpWebRequest)WebRequest.Create(requestUri);
                webRequest.Credentials = credentials;
                webRequest.KeepAlive = keepAlive;
                if (cookie != null)
                {
                    webRequest.CookieContainer = new CookieContainer();
                    webRequest.CookieContainer.Add(cookie);
                }
                webRequest.Timeout = HttpRequestTimeout;
                webRequest.ReadWriteTimeout = ReadWriteTimeout;
                // Pre-authentication is when we automatically send the authentication header as soon as needed,
                // The authentication scheme is used directly without extra information retrieving.                
                webRequest.PreAuthenticate = connectParams.AuthScheme != AuthenticationScheme.Anonymous;
            }
            catch (WebException e)
            {
                HttpAsyncPageRetrieverHelpers.ProcessException(e, connectParams);
            }
            return webRequest;
        }

        protected virtual HttpWebRequest CreateRequest(Uri requestUri, ConnectionParameters connectParams, Cookie cookie)
        {
            return CreateRequest(requestUri, connectParams, true, cookie);
        }

        /// <summary>
        /// Do the HTTP request.
        /// </summary>
        protected virtual async Task<THttpResponseMsg> GetWebPageAsync<THttpResponseMsg>(IRequestMsg requestMsg, HttpWebRequest webRequest, CancellationToken ct)
            where THttpResponseMsg : IHttpResponseMsg
        {
            var responseMsg = default(THttpResponseMsg);
            // A null request, possible only from an overridden CreateRequest, or an already
            // cancelled token returns default(THttpResponseMsg) without sending anything.
            if (webRequest == null || ct.IsCancellationRequested)
            {
                return responseMsg;
            }

            try
            {
                if (requestMsg is IHttpPostRequestMsg postRequest)
                {
                    // The body is read in full first, because ContentLength must be set before the
                    // request stream is opened.
                    byte[] data = await postRequest.Content.ReadAsByteArrayAsync();
                    webRequest.Method = "POST";
                    webRequest.ContentType = postRequest.ContentType;
                    webRequest.ContentLength = data.Length;

                    using (Stream requestStream = await webRequest.GetRequestStreamAsync().NoCapture())
                    {
                        await requestStream.WriteAsync(data, 0, data.Length, ct).NoCapture();
                    }
                }

                using (var webResponse = await GetResponseAsync(webRequest, ct))
                {
                    // Throws InvalidCastException if ParseResultPage returns another message type.
                    responseMsg = (THttpResponseMsg)ParseResultPage(requestMsg, ExtractPageTextFromResponse(webResponse));
                }
                // Runs only after a successful response. It inspects the Authorization header the
                // framework placed on the request.
                HttpAsyncPageRetrieverHelpers.VerifyAuthenticationScheme(requestMsg, webRequest.Headers);
            }
            catch (WebException e)
            {
                HttpAsyncPageRetrieverHelpers.ProcessException(e, requestMsg.ConnectParams);
            }
            catch (OperationCanceledException)
            {
            }

            return responseMsg;
        }


        /// <summary>
        /// Return an http page.
        /// Based on http://msdn.microsoft.com/en-us/library/ms171570(v=VS.100).aspx
        /// </summary>
        private static async Task<HttpWebResponse> GetResponseAsync(WebRequest request, CancellationToken ct)
        {
            // Cancelling aborts the request. The resulting WebException becomes
            // OperationCanceledException only when the token is cancelled, so real network
            // failures still reach ProcessException.
            using (ct.Register(request.Abort))
            {
                try
                {
                    return (HttpWebResponse)await request.GetResponseAsync();
                }
                catch (WebException e) when (ct.IsCancellationRequested)
                {
                    throw new OperationCanceledException(e.Message, e, ct);
                }
            }
        }

        /// <summary>
        /// Subclasses turn the page text into the response message for the request.
        /// </summary>
        protected abstract IHttpResponseMsg ParseResultPage(IRequestMsg requestMsg, string page);

        #endregion
    }
}
