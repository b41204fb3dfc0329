using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Common.Http;
using Lantedor.DeviceIntegration.Protocol.Common.Http.Handlers;
using Lantedor.DeviceIntegration.Protocol.Common.OAuth2;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    public class HttpClientTests
    {
        static readonly HttpClientConfiguration s_noAutoRedirect = new HttpClientConfiguration().WithAllowAutoRedirect(false);

        static Task<HttpResponseMessage> GetAsync(IHttpClient client, string path) =>
            client.SendAsync(new HttpRequestMessage(HttpMethod.Get, path), HttpCompletionOption.ResponseContentRead, CancellationToken.None);

        static IHttpClient RawClient(Uri address, ICredentials credentials = null) =>
            new HttpClientWrapper(new HttpClientHandler { Credentials = credentials }, address, s_noAutoRedirect);

        [Fact]
        public async Task BuiltClient_ReadsThePage_FollowsOneRedirect_AndAppliesThePerRequestTimeout()
        {
            using var camera = Device.Start();
            camera.Redirects["/moved"] = "/";
            camera.Redirects["/twice"] = "/moved";
            var cache = CredentialCacheBuilder.Build(new[] { camera.Address }, new NetworkCredential(Device.User, Device.Password), false);
            var builder = new HttpClientBuilder().WithConfiguration(s_noAutoRedirect).WithBaseAddress(camera.Address);
            // Each Build leaves the builder as it was: a client built later, from it or from a
            // With copy, has a handler of its own and outlives the one disposed before it.
            using (var first = builder.Build())
            {
                Assert.Equal(NetworkStatusCode.Unauthorized, await Device.ErrorCodeAsync(() => GetAsync(first, "/")));
            }
            var withCache = builder.WithCredentialCache(cache);
            using (var other = withCache.Build())
            {
                Assert.Equal(HttpStatusCode.OK, (await GetAsync(other, "/")).StatusCode);
            }
            using var client = withCache.Build();

            using (var response = await GetAsync(client, "/moved"))
            {
                Assert.Equal("Name=Camera\r\nResolution=1920x1080\r\n", await response.Content.ReadAsStringAsync());
            }
            Assert.Equal(NetworkStatusCode.NotFound, await Device.ErrorCodeAsync(() => GetAsync(client, "/twice")));

            // A device that accepts the connection and never answers: the request's timeout, not the
            // configured 20 seconds, ends the call.
            await Device.WithSilentDeviceAsync(async port =>
            {
                using var silentClient = new HttpClientBuilder().Build();
                var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{port}/");
                request.SetTimeout(TimeSpan.FromMilliseconds(300));
                var watch = Stopwatch.StartNew();
                var timedOut = await Assert.ThrowsAsync<NetworkException>(() => silentClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None));
                Assert.IsType<TaskCanceledException>(timedOut.InnerException);
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            });
        }

        [Theory]
        [InlineData("Digest", null, false, NetworkStatusCode.Unauthorized, AuthenticationSchemes.Digest)]
        [InlineData("Basic", null, false, NetworkStatusCode.Unauthorized, AuthenticationSchemes.Basic)]
        [InlineData("Digest", "wrong", false, NetworkStatusCode.Unauthorized, null)]
        [InlineData("Basic", "wrong", true, NetworkStatusCode.Unauthorized, null)]
        [InlineData("Bearer", Device.Password, true, NetworkStatusCode.ForbiddenAuthScheme, null)]
        public async Task AuthenticationErrorDetector_TypesTheRefusedLogin(string scheme, string password, bool basic,
            NetworkStatusCode code, AuthenticationSchemes? schemeToConfigure)
        {
            using var camera = Device.Start(scheme);
            var cache = password == null
                ? new CredentialCache()
                : CredentialCacheBuilder.Build(new[] { camera.Address }, new NetworkCredential(Device.User, password), basic);
            using var client = new AuthenticationErrorDetector(RawClient(camera.Address, cache), cache);

            var error = await Assert.ThrowsAnyAsync<NetworkException>(() => GetAsync(client, "/"));

            Assert.Equal(code, error.ExceptionCode);
            Assert.Equal(schemeToConfigure, (error as UnauthorizedCameraException)?.AuthenticationScheme);
        }

        [Fact]
        public async Task SchemeRedirectErrorDetector_RefusesARedirectToAnotherScheme()
        {
            using var camera = Device.Start();
            camera.Redirects["/secure"] = new UriBuilder(camera.Address) { Scheme = "https" }.Uri.ToString();
            camera.Redirects["/relative"] = "/";
            using var client = new SchemeRedirectErrorDetector(RawClient(camera.Address));

            Assert.Equal(NetworkStatusCode.SecurityFailure, await Device.ErrorCodeAsync(() => GetAsync(client, "/secure")));
            using var response = await GetAsync(client, "/relative");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        }

        [Fact]
        public async Task TokenRenewer_RetriesOnceWithAFreshToken()
        {
            using var camera = Device.Start("Bearer");
            var oAuth2Client = new TokenServer(3600, "stale", Device.Password);
            using var session = new OAuth2SessionFactory(oAuth2Client).Create(Device.Parameters(camera));
            using var client = new OAuth2AuthenticationTokenRenewer(new HttpClientBuilder().WithBaseAddress(camera.Address).Build(), session);

            using (var response = await GetAsync(client, "/"))
            {
                Assert.Contains("Name=Camera", await response.Content.ReadAsStringAsync());
            }
            Assert.Equal(2, oAuth2Client.Fetches);

            camera.Password = "revoked";
            Assert.Equal(NetworkStatusCode.Unauthorized, await Device.ErrorCodeAsync(() => GetAsync(client, "/")));
            Assert.Equal(3, oAuth2Client.Fetches);
        }

        [Theory]
        [InlineData("Bearer", NetworkStatusCode.Unauthorized)]
        [InlineData("Digest", NetworkStatusCode.ForbiddenAuthScheme)]
        public async Task OAuth2AuthenticationErrorDetector_MapsTheChallenge(string scheme, NetworkStatusCode code)
        {
            using var camera = Device.Start(scheme);
            camera.Statuses["/error"] = 500;
            using var client = new OAuth2AuthenticationErrorDetector(RawClient(camera.Address));

            Assert.Equal(code, await Device.ErrorCodeAsync(() => GetAsync(client, "/")));
            using var response = await GetAsync(client, "/error");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Theory]
        [InlineData("Digest", "auth")]
        [InlineData("Digest", null)]
        [InlineData("Basic", null)]
        public async Task AuthenticationHandler_AnswersTheChallenge(string scheme, string qop)
        {
            using var camera = Device.Start(scheme);
            camera.Qop = qop;
            var cache = CredentialCacheBuilder.Build(new[] { camera.Address }, new NetworkCredential(Device.User, Device.Password), true);
            using var client = new HttpClient(new AuthenticationHandler(new HttpClientHandler(), cache));

            using var response = await client.GetAsync(new Uri(camera.Address, "/page?x=1"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }
    }
}
