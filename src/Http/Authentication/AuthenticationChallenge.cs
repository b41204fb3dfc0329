/*
 * Models an HTTP authentication challenge as a scheme name plus name/value parameters kept in the
 * order they were added. The Basic subclass fixes the scheme to "Basic" and turns a credential
 * into the Base64 token that goes after the scheme in an Authorization header.
 */
using System.Collections.Generic;
using System.Net;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication
{
    /// <summary>
    /// Represents an authentication challenge.
    /// </summary>
    class AuthenticationChallenge
    {
        /// <summary>
        /// Holds parameters in insertion order, and nothing checks names, so the same name can
        /// appear more than once.
        /// </summary>
        private readonly List<AuthenticationParameter> m_authenticationParameters = new List<AuthenticationParameter>();

        public AuthenticationChallenge(string authenticationScheme)
        {
            AuthenticationScheme = authenticationScheme;
        }

        /// <summary>
        /// Gets the scheme.
        /// </summary>
        public string AuthenticationScheme { get; }

        /// <summary>
        /// Gets the 'Authentication' parameters.
        /// </summary>
        public IReadOnlyCollection<AuthenticationParameter> AuthenticationParameters => m_authenticationParameters;

        public void AddAuthenticationParameter(string name, string value)
        {
            // Appends without checking for an existing parameter of the same name and without
            // checking for null.
            m_authenticationParameters.Add(new AuthenticationParameter(name, value));
        }

        public struct AuthenticationParameter
        {
            public AuthenticationParameter(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }

            public string Value { get; }
        }
    }

    /// <summary>
    /// Represents an Authentication challenge with a 'Basic' authentication scheme.
    /// </summary>
    class BasicAuthenticationChallenge : AuthenticationChallenge
    {
        public BasicAuthenticationChallenge()
            : base("Basic")
        {
        }

        /// <summary>
        /// Returns only the token, without the "Basic " prefix. The caller supplies the scheme
        /// separately, as AuthenticationHandler does through AuthenticationHeaderValue.
        /// </summary>
        public string GetAuthorization(NetworkCredential credentials)
        {
            // Joins the user name and password with a colon, and string.Join treats a null element
            // as empty. For example, user "a" with password "b" gives "a:b".
            string concatenatedCredentials = string.Join(":", credentials.UserName, credentials.Password);
            // Encodes the joined text as UTF-8 and then as Base64, so "a:b" becomes "YTpi".
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(concatenatedCredentials));
        }
    }
}
