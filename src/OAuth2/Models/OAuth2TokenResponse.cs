/*
 * Read-only model of an OAuth2 token endpoint reply, filled by Json.NET through its constructor
 * from the snake_case field names.
 */
using Newtonsoft.Json;

namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2.Models
{
    public class OAuth2TokenResponse
    {
        [JsonConstructor]
        public OAuth2TokenResponse(string accessToken, string tokenType, int expiresIn, string refreshToken, string scope)
        {
            AccessToken = accessToken;
            TokenType = tokenType;
            ExpiresIn = expiresIn;
            RefreshToken = refreshToken;
            Scope = scope;
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; private set; }

        [JsonProperty("token_type")]
        public string TokenType { get; private set; }

        /// <summary>
        /// A lifetime in seconds; OAuth2Session schedules the next refresh at half this value.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; private set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; private set; }

        [JsonProperty("scope")]
        public string Scope { get; private set; }
    }
}
