/*
 * Exercises the legacy HTTP stack against a camera started by Device: the client built by
 * HttpClientFactory, an AbstractWebClient subclass and an HttpAsyncPageRetriever subclass, and the
 * NetworkException codes they raise for timeouts, refused logins and HTTP statuses. PageRequest
 * sends every call to the camera's /page path. Both subclasses turn the returned page into a
 * dictionary through Parse, so tests read values such as Name and Resolution by key. RetrieveAsync
 * builds a new retriever for each call, so the timeout and cancellation token it gets apply to
 * that call alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;
using Lantedor.DeviceIntegration.Protocol.Common.Http;
using Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient;
using Lantedor.DeviceIntegration.Protocol.Common.HttpPageRetriever;
using Lantedor.DeviceIntegration.Protocol.Common.Msg;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    public class LegacyClientTests
    {
        class PageRequest : RequestMsg
        {
            /// <summary>
            /// Because "/page" starts with a slash, the Uri constructor replaces any path of the
            /// base address, so the request always goes to /page on the camera's host and port.
            /// </summary>
            protected override Uri BuildUri() => new Uri(ConnectParams.BuildHttpUri(), "/page");
        }

        sealed class PostPageRequest : PageRequest, IHttpPostRequestMsg
        {
            /// <summary>
            /// Declared as text/plain with a settable body; the page retriever test sends
            /// Name=Front through it and expects the camera's stored name to change.
            /// </summary>
            public string ContentType => Http.ContentType.TextPlain.GetString();

            public HttpContent Content { get; set; }
        }

        /// <summary>
        /// Splits the page into key/value pairs with AssociativeResponseParser and keys them by
        /// name; ToDictionary throws if a key appears twice, so a page that repeats a name fails to
        /// parse.
        /// </summary>
        static IHttpResponseMsg Parse(string page) => new HttpResponseMsg<Dictionary<string, string>>
        {
            ParamValuePairList = AssociativeResponseParser.GetEntries(page).ToDictionary(e => e.Item1, e => e.Item2)
        };

        sealed class ParametersWebClient : AbstractWebClient
        {
            public ParametersWebClient(INetworkClient client) : base(client)
            {
            }

            /// <summary>
            /// Uses the same Parse as the page retriever, so both paths produce the same
            /// dictionary-backed response.
            /// </summary>
            protected override IHttpResponseMsg ParseResultPage(IRequestMsg requestMsg, string page) => Parse(page);
        }

        sealed class ParametersPageRetriever : HttpAsyncPageRetriever
        {
            /// <summary>
            /// Set once by the constructor; RetrieveAsync passes 10000 unless told otherwise, and
            /// the timeout test passes 500 so that an unanswered request fails quickly.
            /// </summary>
            public override int HttpRequestTimeout { get; }

            public ParametersPageRetriever(int timeout = 10000)
            {
                HttpRequestTimeout = timeout;
            }

            protected override IHttpResponseMsg ParseResultPage(IRequestMsg requestMsg, string page) => Parse(page);

            /// <summary>
            /// Exposes the protected ExtractPageTextFromResponse so a test can hand it a response
            /// whose body cannot be read.
            /// </summary>
            public static string Extract(WebResponse response) => ExtractPageTextFromResponse(response);
        }

        /// <summary>
        /// A response whose body read fails as a timed-out read does on the .NET Framework.
        /// </summary>
        sealed class TimedOutResponse : WebResponse
        {
            sealed class TimedOutStream : MemoryStream
            {
                /// <summary>
                /// Every read throws, so the first attempt to read the body fails, and the test
                /// expects the WebException to reach it with its Timeout status.
                /// </summary>
                public override int Read(byte[] buffer, int offset, int count) => throw new WebException("The operation has timed out.", WebExceptionStatus.Timeout);
            }

            public override Stream GetResponseStream() => new TimedOutStream();
        }

        /// <summary>
        /// With an already-cancelled token the tests expect this to return null instead of
        /// throwing.
        /// </summary>
        static Task<HttpResponseMsg<Dictionary<string, string>>> RetrieveAsync(ConnectionParameters parameters, CancellationToken ct = default, int timeout = 10000) =>
            new ParametersPageRetriever(timeout).GetWebPageAsync<HttpResponseMsg<Dictionary<string, string>>>(new PageRequest { ConnectParams = parameters }, ct);

        [Fact]
        public async Task NetworkClient_GetsPostsAndStreamsThroughTheAuthenticationHandler()
        {
            // The first assertion expects the page of a newly started camera to read Name=Camera
            // and Resolution=1920x1080, one pair per CRLF-ended line.
            using var camera = Device.Start();
            string address = Device.Parameters(camera).BuildHttpUri().AbsoluteUri;
            using var client = new HttpClientFactory().BuildWithAuthenticationHandler(HttpClientType.Json, Device.Parameters(camera), new int[0]);

            Assert.Equal("Name=Camera\r\nResolution=1920x1080\r\n", await client.GetAsync(address, CancellationToken.None));
            // Posting Name=Front changes the camera's stored Name, which the stream read below
            // then sees at the start of the page.
            using (var response = await client.PostAsync(address, new StringContent("Name=Front"), CancellationToken.None))
            {
                Assert.Equal("Front", camera.Parameters["Name"]);
            }
            using var reader = new StreamReader(await client.GetStreamAsync(new Uri(address)));
            Assert.StartsWith("Name=Front", await reader.ReadToEndAsync());
        }

        [Fact]
        public async Task NetworkClientAndPageRetriever_TimeOut()
        {
            // The test expects requests to this port to end only by timing out: the client with
            // SetTimeout(1) and a retriever with a 500 timeout must both report RequestTimeout.
            await Device.WithSilentDeviceAsync(async port =>
            {
                using var client = new HttpClientFactory().Build(HttpClientType.Http);
                client.SetTimeout(1);
                var parameters = new ConnectionParameters { HostAddress = "127.0.0.1", CommandPort = (ushort)port, Password = Device.Secure(Device.Password) };

                Assert.Equal(NetworkStatusCode.RequestTimeout, await Device.ErrorCodeAsync(() => client.GetAsync($"http://127.0.0.1:{port}/", CancellationToken.None)));
                Assert.Equal(NetworkStatusCode.RequestTimeout, await Device.ErrorCodeAsync(() => RetrieveAsync(parameters, timeout: 500)));
            });
        }

        /// <summary>
        /// Each row gives the camera's scheme, the password (null selects an empty
        /// CredentialCache), whether unsecure logins are allowed, and the expected code and
        /// exception type. A Basic camera is refused as ForbiddenAuthScheme unless unsecure logins
        /// are allowed, after which a wrong password gives Unauthorized; the Bearer row gives
        /// ForbiddenAuthScheme; only the empty-cache row raises UnauthorizedCameraException.
        /// </summary>
        [Theory]
        [InlineData("Digest", null, false, NetworkStatusCode.Unauthorized, true)]
        [InlineData("Digest", "wrong", false, NetworkStatusCode.Unauthorized, false)]
        [InlineData("Basic", Device.Password, false, NetworkStatusCode.ForbiddenAuthScheme, false)]
        [InlineData("Basic", "wrong", true, NetworkStatusCode.Unauthorized, false)]
        [InlineData("Bearer", Device.Password, false, NetworkStatusCode.ForbiddenAuthScheme, false)]
        public async Task AuthenticationValidator_TypesTheRefusedLogin(string scheme, string password, bool allowUnsecure,
            NetworkStatusCode code, bool cameraException)
        {
            using var camera = Device.Start(scheme);
            // A null password still puts Device.Password into the parameters; in that row the
            // credentials come from the empty CredentialCache chosen below.
            var parameters = Device.Parameters(camera, password ?? Device.Password, AuthenticationScheme.Basic, allowUnsecure);
            var factory = new HttpClientFactory();
            using var client = password == null
                ? factory.BuildWithAuthenticationHandler(HttpClientType.Http, parameters, new CredentialCache())
                : factory.BuildWithAuthenticationHandler(HttpClientType.Http, parameters, new int[0]);

            var error = await Assert.ThrowsAnyAsync<NetworkException>(() => client.GetAsync(parameters.BuildHttpUri().AbsoluteUri, CancellationToken.None));

            // Comparing one tuple checks the code and the exception type together, so a failure
            // shows both values.
            Assert.Equal((code, cameraException), (error.ExceptionCode, error is UnauthorizedCameraException));
        }

        [Fact]
        public async Task WebClient_ParsesTheRequestedPage()
        {
            using var camera = Device.Start();
            var parameters = Device.Parameters(camera);
            // The client's credentials come from a cache built from the same parameters used for
            // the request.
            using var webClient = new ParametersWebClient(new HttpClientFactory().Build(HttpClientType.Http, CredentialCacheBuilder.BuildCredentialCache(parameters)));

            var response = await webClient.GetAsync<HttpResponseMsg<Dictionary<string, string>>>(new PageRequest { ConnectParams = parameters }, CancellationToken.None);

            Assert.Equal("1920x1080", response.ParamValuePairList["Resolution"]);
        }

        [Fact]
        public async Task PageRetriever_GetsAndPosts_AndReturnsDefaultWhenCancelled()
        {
            using var camera = Device.Start();
            var parameters = Device.Parameters(camera);

            Assert.Equal("Camera", (await RetrieveAsync(parameters)).ParamValuePairList["Name"]);

            var post = new PostPageRequest { ConnectParams = parameters, Content = new StringContent("Name=Front", Encoding.ASCII) };
            var posted = await new ParametersPageRetriever().GetWebPageAsync<HttpResponseMsg<Dictionary<string, string>>>(post, CancellationToken.None);
            Assert.Equal("Front", posted.ParamValuePairList["Name"]);

            // GetWebPageAsync returns default for a cancelled token, which for this reference type
            // is null.
            Assert.Null(await RetrieveAsync(parameters, new CancellationToken(true)));
            Assert.Equal(WebExceptionStatus.Timeout, Assert.Throws<WebException>(() => ParametersPageRetriever.Extract(new TimedOutResponse())).Status);
        }

        /// <summary>
        /// Only the third row succeeds: a Basic camera is reached when the parameters ask for Basic
        /// and also allow unsecure logins. Asking for Basic without that, or for Digest, gives
        /// ForbiddenAuthScheme, and a wrong Digest password gives Unauthorized.
        /// </summary>
        [Theory]
        [InlineData("Basic", Device.Password, AuthenticationScheme.Basic, false, NetworkStatusCode.ForbiddenAuthScheme)]
        [InlineData("Basic", Device.Password, AuthenticationScheme.Digest, true, NetworkStatusCode.ForbiddenAuthScheme)]
        [InlineData("Basic", Device.Password, AuthenticationScheme.Basic, true, null)]
        [InlineData("Digest", "wrong", AuthenticationScheme.Digest, false, NetworkStatusCode.Unauthorized)]
        public async Task PageRetriever_ChoosesCredentialsBySecuritySettings(string scheme, string password,
            AuthenticationScheme authScheme, bool allowUnsecure, NetworkStatusCode? code)
        {
            using var camera = Device.Start(scheme);
            var parameters = Device.Parameters(camera, password, authScheme, allowUnsecure);

            // A null expected code means the request must succeed and return the camera's name.
            if (code == null)
            {
                Assert.Equal("Camera", (await RetrieveAsync(parameters)).ParamValuePairList["Name"]);
            }
            else
            {
                Assert.Equal(code, await Device.ErrorCodeAsync(() => RetrieveAsync(parameters)));
            }
        }

        /// <summary>
        /// The same status through the built client, the legacy client's GET and POST, and the page
        /// retriever. A 401 is the camera refusing a wrong password.
        /// </summary>
        [Theory]
        [InlineData(400, NetworkStatusCode.BadRequest, NetworkStatusCode.BadRequest, NetworkStatusCode.BadRequest, NetworkStatusCode.BadRequest)]
        [InlineData(401, NetworkStatusCode.Unauthorized, NetworkStatusCode.Unauthorized, NetworkStatusCode.Unauthorized, NetworkStatusCode.Unauthorized)]
        [InlineData(404, NetworkStatusCode.NotFound, NetworkStatusCode.NotFound, NetworkStatusCode.NotFound, NetworkStatusCode.UnknownError)]
        [InlineData(408, NetworkStatusCode.RequestTimeout, NetworkStatusCode.RequestTimeout, NetworkStatusCode.RequestTimeout, NetworkStatusCode.UnknownError)]
        [InlineData(503, NetworkStatusCode.UnknownError, NetworkStatusCode.UnknownError, NetworkStatusCode.UnknownError, NetworkStatusCode.UnknownError)]
        public async Task StatusCodes_BecomeNetworkStatusCodes(int status, NetworkStatusCode built, NetworkStatusCode get,
            NetworkStatusCode post, NetworkStatusCode retrieved)
        {
            using var camera = Device.Start();
            // Statuses sets the status the camera answers for /page. The rows show the retriever
            // alone reporting 404 and 408 as UnknownError, and 503 becoming UnknownError on every
            // path.
            if (status != 401)
            {
                camera.Statuses["/page"] = status;
            }
            var parameters = Device.Parameters(camera, status == 401 ? "wrong" : Device.Password);
            string address = new Uri(camera.Address, "/page").AbsoluteUri;
            // This client is built without parameters or credentials, yet the rows expect it to
            // map each status the same way as the factory's client.
            using var builtClient = new HttpClientBuilder().Build();
            using var networkClient = new HttpClientFactory().Build(HttpClientType.Http, parameters, new int[0]);

            Assert.Equal(built, await Device.ErrorCodeAsync(() => builtClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, address), HttpCompletionOption.ResponseContentRead, CancellationToken.None)));
            Assert.Equal(get, await Device.ErrorCodeAsync(() => networkClient.GetAsync(address, CancellationToken.None)));
            Assert.Equal(post, await Device.ErrorCodeAsync(() => networkClient.PostAsync(address, new StringContent("a=1"), CancellationToken.None)));
            Assert.Equal(retrieved, await Device.ErrorCodeAsync(() => RetrieveAsync(parameters)));
        }
    }
}
