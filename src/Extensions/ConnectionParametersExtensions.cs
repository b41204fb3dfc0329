using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Extensions
{
    public static class ConnectionParametersExtensions
    {
        /// <summary>
        /// The scheme follows UseSecureConnection, and the port is CommandPort.
        /// </summary>
        public static Uri BuildHttpUri(this ConnectionParameters connectionParameters)
        {
            string scheme = connectionParameters.UseSecureConnection ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;

            Uri uri;
            // A null or empty path yields the host root.
            if (string.IsNullOrEmpty(connectionParameters.Path))
            {
                uri = new UriBuilder(
                    scheme,
                    connectionParameters.HostAddress,
                    connectionParameters.CommandPort).Uri;
            }
            else
            {
                // If we don't have a trailing '/', we need to add one, as it is possible that
                // cameras don't have one, and we would end up with '//' later
                string path = AppendSlashIfMissing(connectionParameters.Path);

                uri = new UriBuilder(
                    scheme,
                    connectionParameters.HostAddress,
                    connectionParameters.CommandPort,
                    path).Uri;
            }

            return uri;
        }

        private static string AppendSlashIfMissing(string path)
        {
            if (!path.EndsWith("/"))
            {
                return path + "/";
            }
            return path;
        }
    }
}
