using System.Text;

namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication
{
    /// <summary>
    /// Parses the parameter part of a 'WWW-Authenticate: Digest ...' header, a comma separated list of
    /// name=value pairs whose values may be quoted, into a <see cref="DigestAuthenticationChallenge"/>.
    /// </summary>
    internal class DigestAuthenticationChallengeParser
    {
        /// <summary>
        /// For example 'realm="cam", nonce="a,b", algorithm=MD5' gives realm 'cam', nonce 'a,b' and
        /// algorithm 'MD5'. Quotes are removed, a backslash escapes the next character inside quotes,
        /// and commas inside quotes stay part of the value.
        /// </summary>
        public DigestAuthenticationChallenge Parse(string parameters)
        {
            Guard.ArgumentNotNull(parameters, nameof(parameters));

            var challenge = new DigestAuthenticationChallenge();
            var position = 0;
            while (position < parameters.Length)
            {
                // Separators and white space between the pairs are skipped.
                if (parameters[position] == ',' || char.IsWhiteSpace(parameters[position]))
                {
                    position++;
                    continue;
                }

                int nameEnd = parameters.IndexOfAny(new[] { '=', ',' }, position);
                if (nameEnd < 0 || parameters[nameEnd] == ',')
                {
                    // A token without a value carries nothing to answer with.
                    position = nameEnd < 0 ? parameters.Length : nameEnd;
                    continue;
                }

                string name = parameters.Substring(position, nameEnd - position).Trim();
                position = nameEnd + 1;
                while (position < parameters.Length && char.IsWhiteSpace(parameters[position]))
                {
                    position++;
                }

                string value = position < parameters.Length && parameters[position] == '"'
                    ? ReadQuotedValue(parameters, ref position)
                    : ReadTokenValue(parameters, ref position);
                challenge.AddAuthenticationParameter(name, value);
            }

            return challenge;
        }

        private static string ReadQuotedValue(string parameters, ref int position)
        {
            var value = new StringBuilder();
            // The opening quote is skipped; an unterminated value runs to the end of the header.
            for (position++; position < parameters.Length && parameters[position] != '"'; position++)
            {
                if (parameters[position] == '\\' && position + 1 < parameters.Length)
                {
                    position++;
                }
                value.Append(parameters[position]);
            }

            position++;
            return value.ToString();
        }

        private static string ReadTokenValue(string parameters, ref int position)
        {
            int end = parameters.IndexOf(',', position);
            if (end < 0)
            {
                end = parameters.Length;
            }

            string value = parameters.Substring(position, end - position).Trim();
            position = end;
            return value;
        }
    }
}
