/*
 * Checks the OAuth2 pieces against an in-memory token server. OAuth2SessionFactory is expected to
 * cache a token and fetch again after invalidation, OAuth2ServerConfiguration loads a
 * host-to-server map from a JSON file, and OAuth2TokenResponse reads snake_case token JSON.
 * TokenServer acts as both the client factory and the client, and counts fetches so the tests can
 * tell a cached token from a new one.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.OAuth2;
using Lantedor.DeviceIntegration.Protocol.Common.OAuth2.Models;
using Newtonsoft.Json;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    /// <summary>
    /// The host's OAuth2 client: hands out the given tokens in turn, the last one from then on.
    /// </summary>
    sealed class TokenServer : IOAuth2ClientFactory, IOAuth2Client
    {
        readonly int m_expiresIn;
        readonly string[] m_tokens;

        public TokenServer(int expiresIn, params string[] tokens)
        {
            m_expiresIn = expiresIn;
            m_tokens = tokens;
        }

        public int Fetches { get; private set; }

        /// <summary>
        /// Returns itself for any parameters, so every session made from this factory shares one
        /// fetch counter.
        /// </summary>
        public IOAuth2Client Create(ConnectionParameters connectionParameters) => this;

        /// <summary>
        /// Fetches++ both counts this call and picks the token. With three tokens, calls 1, 2 and 3
        /// return first, second and third, and any later call returns third, because the index is
        /// capped at Length - 1.
        /// </summary>
        public Task<OAuth2TokenResponse> GetTokenAsync(CancellationToken ct) =>
            Task.FromResult(new OAuth2TokenResponse(m_tokens[Math.Min(Fetches++, m_tokens.Length - 1)], "Bearer", m_expiresIn, null, null));

        public void Dispose()
        {
        }
    }

    public class OAuth2Tests
    {
        /// <summary>
        /// With a 3600-second lifetime the second call reuses the cached token, so one fetch. With
        /// a 1-second lifetime the test expects a second fetch. Invalidating then forces exactly
        /// one more fetch in both cases.
        /// </summary>
        [Theory]
        [InlineData(3600, 1)]
        [InlineData(1, 2)]
        public async Task Session_CachesTheTokenForHalfItsLifetime_UntilInvalidated(int expiresIn, int fetches)
        {
            var server = new TokenServer(expiresIn, "first", "second", "third");
            using var session = new OAuth2SessionFactory(server).Create(new ConnectionParameters());

            Assert.Equal("first", await session.GetTokenAsync(CancellationToken.None));
            await session.GetTokenAsync(CancellationToken.None);
            Assert.Equal(fetches, server.Fetches);

            await session.InvalidateTokenAsync(CancellationToken.None);
            await session.GetTokenAsync(CancellationToken.None);
            Assert.Equal(fetches + 1, server.Fetches);
        }

        [Fact]
        public void ServerConfiguration_ReadsAJsonFile_AndIsEmptyOtherwise()
        {
            // A unique temporary directory keeps these files apart from other runs, and finally
            // deletes it even when an assertion fails.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string json = "{\"HostAddressToOAuth2ServerUri\":{\"camera.local\":\"https://auth.local/token\"}}";
                File.WriteAllText(Path.Combine(directory, "servers.JSON"), json);
                // The same JSON under a .txt name. The test expects only the .JSON file to be
                // read, despite its upper-case extension.
                File.WriteAllText(Path.Combine(directory, "servers.txt"), json);

                var configuration = OAuth2ServerConfiguration.CreateFromFile(Path.Combine(directory, "servers.JSON"));

                Assert.Equal("https://auth.local/token", configuration.HostAddressToOAuth2ServerUri["camera.local"]);
                Assert.Empty(OAuth2ServerConfiguration.CreateFromFile(Path.Combine(directory, "servers.txt")).HostAddressToOAuth2ServerUri);
                // A missing file also yields an empty map rather than an exception.
                Assert.Empty(OAuth2ServerConfiguration.CreateFromFile(Path.Combine(directory, "missing.json")).HostAddressToOAuth2ServerUri);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void TokenResponse_ReadsTheStandardFields()
        {
            // The JSON uses the standard snake_case field names, which must map onto the
            // PascalCase properties.
            var response = JsonConvert.DeserializeObject<OAuth2TokenResponse>(
                "{\"access_token\":\"abc\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"refresh_token\":\"r\",\"scope\":\"camera\"}");

            Assert.Equal(("abc", "Bearer", 3600, "r", "camera"),
                (response.AccessToken, response.TokenType, response.ExpiresIn, response.RefreshToken, response.Scope));
        }
    }
}
