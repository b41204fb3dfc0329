using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
    /// <summary>
    /// This class implements the <see cref="DelegatingHandler"/> to validate the http response.
    /// </summary>
    [Legacy]
    public class ResponseValidationHandler : DelegatingHandler
    {
        private readonly ICredentials m_credentials;
        private readonly List<IHttpResponseValidator> m_httpResponseValidators;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseValidationHandler"/> class.
        /// </summary>
        /// <param name="innerHandler">The inner handler.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="httpResponseValidators">The response validation methods.</param>
        public ResponseValidationHandler(HttpMessageHandler innerHandler, ICredentials credentials, List<IHttpResponseValidator> httpResponseValidators)
            : base(innerHandler)
        {
            // Credentials may be null. They are passed to each validator as they are.
            m_credentials = credentials;
            m_httpResponseValidators = httpResponseValidators;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseValidationHandler"/> class.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="httpResponseValidators">The response validation methods.</param>
        public ResponseValidationHandler(ICredentials credentials, List<IHttpResponseValidator> httpResponseValidators)
        {
            // This constructor leaves InnerHandler unset. It must be assigned before the first
            // send.
            Guard.ArgumentNotNull(httpResponseValidators, nameof(httpResponseValidators));
            m_credentials = credentials;
            m_httpResponseValidators = httpResponseValidators;
        }

        /// <summary>
        /// Sends an HTTP request to the inner handler to send to the server as an asynchronous operation.
        /// </summary>
        /// <param name="request">The HTTP request message to send to the server.</param>
        /// <param name="cancellationToken">A cancellation token to cancel operation.</param>
        /// <returns>
        /// Returns <see cref="Task{HttpResponseMessage}"/>.The task object representing the asynchronous operation.
        /// </returns>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Exceptions from the inner handlers propagate without any validation.
            var httpResponseMessage = await base.SendAsync(request, cancellationToken);

            try
            {
                // Validators run in list order, and the first one that throws stops the rest. Null
                // entries are skipped.
                foreach (IHttpResponseValidator validation in m_httpResponseValidators)
                {
                    validation?.Validate(httpResponseMessage, m_credentials);
                }
            }
            catch
            {
                // The response is disposed because the caller never receives it. The bare throw
                // keeps the original stack trace.
                httpResponseMessage.Dispose();
                throw;
            }

            // The response is returned undisposed, and the caller owns it.
            return httpResponseMessage;
        }
    }
}
