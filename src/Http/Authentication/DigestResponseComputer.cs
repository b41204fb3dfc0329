/*
 * Computes the response hash of HTTP Digest authentication from properties set by the caller.
 * ComputeDigestResponse rejects -sess algorithms and obtains MD5 for the algorithm name. It wraps
 * that in a UTF-8 to lowercase-hex function and picks one of two formulas by Qop; the hash object
 * is disposed when the call returns.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication
{
    internal class DigestResponseComputer
    {
        public string Algorithm { get; set; }

        public string ClientNonce { get; set; }

        public NetworkCredential Credentials { get; set; }

        public string Method { get; set; }

        public string ServerNonce { get; set; }

        public int NonceCount { get; set; }

        public string Qop { get; set; }

        public string Realm { get; set; }

        public Uri RequestUri { get; set; }

        public string ComputeDigestResponse()
        {
            if (Algorithm.EndsWith("-sess", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotImplementedException("Digest session based hashing algorithm not supported.");
            }

            using (var hashAlgorithm = GetHashAlgorithm(Algorithm))
            {
                Func<string, string> hashFunction = GetHashingFunction(hashAlgorithm);
                // Any Qop other than exactly "auth", empty included, takes the form without nc,
                // cnonce or qop.
                if (Qop != "auth")
                {
                    return ComputeDigestResponseRfc2069(hashFunction);
                }
                return ComputeDigestResponseRfc7616(hashFunction);
            }
        }

        private static HashAlgorithm GetHashAlgorithm(string algorithm)
        {
            // MD5 is matched ignoring case; any other name, such as SHA-256, throws
            // NotImplementedException.
            if (algorithm.Equals("MD5", StringComparison.OrdinalIgnoreCase))
            {
                return MD5.Create();
            }
            throw new NotImplementedException($"The {algorithm} hashing algorithm not supported.");
        }

        private static Func<string, string> GetHashingFunction(HashAlgorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException(nameof(algorithm));
            }
            return delegate (string data)
            {
                byte[] hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(data));
                var stringBuilder = new StringBuilder();
                foreach (byte b in hash)
                {
                    // x2 writes each byte as two lowercase hex digits, so an MD5 hash gives 32
                    // characters.
                    stringBuilder.Append($"{b:x2}");
                }
                return stringBuilder.ToString();
            };
        }

        private string ComputeDigestResponseRfc2069(Func<string, string> hashFunction)
        {
            // HA1 is user:realm:password and HA2 is method:path-and-query, and the response hashes
            // HA1:nonce:HA2.
            string ha1 = hashFunction(Credentials.UserName + ":" + Realm + ":" + Credentials.Password);
            string ha2 = hashFunction(Method + ":" + RequestUri.PathAndQuery);
            return hashFunction(ha1 + ":" + ServerNonce + ":" + ha2);
        }

        private string ComputeDigestResponseRfc7616(Func<string, string> hashFunction)
        {
            string ha1 = hashFunction(Credentials.UserName + ":" + Realm + ":" + Credentials.Password);
            string ha2 = hashFunction(Method + ":" + RequestUri.PathAndQuery);
            // Adds nc as eight digits plus cnonce and qop, for example
            // HA1:nonce:00000001:cnonce:auth:HA2.
            return hashFunction($"{ha1}:{ServerNonce}:{NonceCount:D8}:{ClientNonce}:{Qop}:{ha2}");
        }
    }
}
