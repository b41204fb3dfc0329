/*
 * Builds the value of an HTTP Digest Authorization header from a server's challenge parameters.
 * Realm, nonce, opaque, qop and algorithm are looked up on demand from the inherited
 * AuthenticationParameters, while a client nonce and a request counter live on the instance, so a
 * challenge object answered several times reuses the same cnonce and counts nc upward.
 * GetAuthorization appends each field as key=value plus ", ", passes the hashing to
 * DigestResponseComputer, then drops the final separator.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication
{
    internal class DigestAuthenticationChallenge : AuthenticationChallenge
    {
        private static readonly char[] s_spaceCharacters = { ' ', '\t' };
        private const string AlgorithmKey = "algorithm";
        private const string CnonceKey = "cnonce";
        private const string NonceKey = "nonce";
        private const string NonceCountKey = "nc";
        private const string OpaqueKey = "opaque";
        private const string QopKey = "qop";
        private const string RealmKey = "realm";
        private const string ResponseKey = "response";
        private const string StaleKey = "stale";
        private const string UriKey = "uri";
        private const string UsernameKey = "username";
        /// <summary>
        /// Filled once by Cnonce and kept for the life of this challenge.
        /// </summary>
        private string m_cnonce;

        public DigestAuthenticationChallenge() : base("Digest")
        {
        }

        /// <summary>
        /// Compares the stale parameter to TRUE ignoring case, so "true" and "True" both count.
        /// </summary>
        public bool IsStale => string.Equals("TRUE", GetFirstParameterValue(StaleKey), StringComparison.OrdinalIgnoreCase);

        private string Algorithm => GetFirstParameterValue(AlgorithmKey);

        /// <summary>
        /// Feeds the hash. It defaults to MD5 when the server names no algorithm, while
        /// AppendAlgorithm uses the raw value and omits the field in that case.
        /// </summary>
        private string ChosenAlgorithm
        {
            get
            {
                if (string.IsNullOrEmpty(Algorithm))
                {
                    return "MD5";
                }
                return Algorithm;
            }
        }

        private string Cnonce
        {
            get
            {
                // Sixteen random bytes become 32 uppercase hex digits once the dashes from
                // BitConverter.ToString are removed; later reads return the same string.
                if (string.IsNullOrEmpty(m_cnonce))
                {
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    {
                        byte[] bytes = new byte[16];
                        rng.GetBytes(bytes);
                        m_cnonce = BitConverter.ToString(bytes).Replace("-", string.Empty);
                    }
                }
                return m_cnonce;
            }
        }

        private string Nonce => GetFirstParameterValue(NonceKey);

        private int NonceCount { get; set; }

        private string Opaque => GetFirstParameterValue(OpaqueKey);

        private string Qop => GetFirstParameterValue(QopKey);

        /// <summary>
        /// Picks auth only if it is one of the comma-separated options, compared exactly after
        /// trimming. "auth-int, auth" gives auth, while "auth-int" or "AUTH" gives empty, which
        /// drops cnonce, qop and nc and selects the older response form.
        /// </summary>
        private string ChosenQop
        {
            get
            {
                string qop = Qop;
                string result = string.Empty;
                if (!string.IsNullOrEmpty(qop))
                {
                    var hasAuth = qop.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Any(qo => qo.Trim(s_spaceCharacters).Equals("auth"));
                    if (hasAuth)
                    {
                        result = "auth";
                    }
                }
                return result;
            }
        }

        private string Realm => GetFirstParameterValue(RealmKey);

        public string GetAuthorization(NetworkCredential credentials, Uri requestUri, string httpMethod)
        {
            // Incremented on every call, so a second header from this instance sends nc=00000002
            // with the same nonce and cnonce.
            NonceCount++;
            var authorizationBuilder = new StringBuilder();
            AppendUsername(authorizationBuilder, credentials.UserName);
            AppendRealm(authorizationBuilder);
            AppendNonce(authorizationBuilder);
            AppendUri(authorizationBuilder, requestUri);
            AppendResponse(authorizationBuilder, credentials, requestUri, httpMethod);
            // Fields with a value are written in this order; the optional ones write nothing when
            // absent, leaving no empty entry.
            AppendAlgorithm(authorizationBuilder);
            AppendCnonce(authorizationBuilder);
            AppendOpaque(authorizationBuilder);
            AppendQop(authorizationBuilder);
            AppendNonceCount(authorizationBuilder);
            // Each field ends in ", ", so cutting the last two characters removes the trailing
            // separator. The username field is written unconditionally, so the builder is never
            // shorter than two characters.
            return authorizationBuilder.ToString(0, authorizationBuilder.Length - 2);
        }

        /// <summary>
        /// Writes ="value", for the quoted fields; algorithm, qop and nc go through
        /// AppendUnquotedValue instead.
        /// </summary>
        private void AppendQuotedValue(StringBuilder sb, string value)
        {
            sb.Append('=');
            sb.Append('\"');
            sb.Append(value);
            sb.Append('\"');
            sb.Append(',');
            sb.Append(' ');
        }

        private void AppendUnquotedValue(StringBuilder sb, string value)
        {
            sb.Append('=');
            sb.Append(value);
            sb.Append(',');
            sb.Append(' ');
        }

        private void AppendUsername(StringBuilder sb, string username)
        {
            sb.Append(UsernameKey);
            AppendQuotedValue(sb, username);
        }

        private void AppendRealm(StringBuilder sb)
        {
            sb.Append(RealmKey);
            AppendQuotedValue(sb, Realm);
        }

        private void AppendNonce(StringBuilder sb)
        {
            sb.Append(NonceKey);
            AppendQuotedValue(sb, Nonce);
        }

        private void AppendUri(StringBuilder sb, Uri requestUri)
        {
            sb.Append(UriKey);
            // Sends only the path and query, the same string DigestResponseComputer hashes into
            // HA2, so the two must stay in step.
            AppendQuotedValue(sb, requestUri.PathAndQuery);
        }

        private void AppendResponse(StringBuilder sb, NetworkCredential credentials, Uri requestUri, string httpMethod)
        {
            // Passes the current NonceCount and Cnonce, the same values AppendCnonce and
            // AppendNonceCount write, so the server can recompute this hash.
            var digestComputer = new DigestResponseComputer
            {
                Credentials = credentials,
                RequestUri = requestUri,
                Method = httpMethod,
                Realm = Realm,
                Algorithm = ChosenAlgorithm,
                ClientNonce = Cnonce,
                ServerNonce = Nonce,
                Qop = ChosenQop,
                NonceCount = NonceCount
            };

            sb.Append(ResponseKey);
            AppendQuotedValue(sb, digestComputer.ComputeDigestResponse());
        }

        private void AppendAlgorithm(StringBuilder sb)
        {
            string algorithm = Algorithm;
            if (!string.IsNullOrEmpty(algorithm))
            {
                sb.Append(AlgorithmKey);
                AppendUnquotedValue(sb, algorithm);
            }
        }

        private void AppendCnonce(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(ChosenQop))
            {
                sb.Append(CnonceKey);
                AppendQuotedValue(sb, Cnonce);
            }
        }

        private void AppendOpaque(StringBuilder sb)
        {
            string opaque = Opaque;
            if (!string.IsNullOrEmpty(opaque))
            {
                sb.Append(OpaqueKey);
                AppendQuotedValue(sb, opaque);
            }
        }

        private void AppendQop(StringBuilder sb)
        {
            string chosenQop = ChosenQop;
            if (!string.IsNullOrEmpty(chosenQop))
            {
                sb.Append(QopKey);
                AppendUnquotedValue(sb, chosenQop);
            }
        }

        private void AppendNonceCount(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(ChosenQop))
            {
                sb.Append(NonceCountKey);
                // D8 pads the counter to eight decimal digits, for example 12 becomes 00000012.
                AppendUnquotedValue(sb, $"{NonceCount:D8}");
            }
        }

        private string GetFirstParameterValue(string parameterName)
        {
            // Matches names ignoring case and takes the first match when a parameter appears more
            // than once.
            return AuthenticationParameters.FirstOrDefault(ap => ap.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
