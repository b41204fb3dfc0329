using System;
using System.Collections.Generic;
using System.Net;
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    /// <summary>
    ///     The helper class for the CredentialCache.
    /// </summary>
    public static class CredentialCacheBuilder
    {
        /// <summary>
        ///     Builds CredentialCache used to specify NetworkCredentials for serveral Uris.
        /// </summary>
        /// <param name="destinations">The list of URIs.</param>
        /// <param name="credential">The network credential.</param>
        /// <param name="addBasicCredential">Whether to enable basic authentication.</param>
        /// <returns>The CredentialCache.</returns>
        public static CredentialCache Build(IEnumerable<Uri> destinations,
            NetworkCredential credential,
            bool addBasicCredential)
        {
            // Each destination gets Digest credentials, and also Basic when requested. An empty
            // list yields an empty cache.
            var localCredential = new CredentialCache();

            foreach (var destination in destinations)
            {
                AddCredential(localCredential, destination, credential, addBasicCredential);
            }

            return localCredential;
        }

        /// <summary>
        ///     Builds CredentialCache used to specify NetworkCredentials for a specific Uri.
        /// </summary>
        /// <param name="connectParams">The connection parameters.</param>
        /// <returns>The CredentialCache.</returns>
        public static CredentialCache BuildCredentialCache(ConnectionParameters connectParams)
        {
            var networkCredential = new NetworkCredential(connectParams.Username,
                connectParams.Password);

            var credential = new CredentialCache();
            BuildCredential(credential, networkCredential, connectParams);

            return credential;
        }

        /// <summary>
        /// Builds CredentialCache used to specify NetworkCredentials for a several ports.
        /// </summary>
        /// <param name="connectParams">The base connection parameters. The <paramref name="additionalPorts" />
        /// will override this one's port.</param>
        /// <param name="additionalPorts">The alternative port you want to add to the credentials</param>
        /// <returns>The CredentialCache.</returns>
        public static CredentialCache BuildCredentialCache(ConnectionParameters connectParams,
            int[] additionalPorts)
        {
            var networkCredential = new NetworkCredential(connectParams.Username,
                connectParams.Password);
            
            // The base port is registered first. Each extra port reuses a clone so the caller's
            // parameters are never changed.
            var credential = BuildCredentialCache(connectParams);
            foreach (var port in additionalPorts)
            {
                var altConnectParams = connectParams.Clone() as ConnectionParameters;
                // The cast truncates values outside 0 to 65535. For example, 65536 becomes port 0.
                altConnectParams.CommandPort = (ushort)port;
                BuildCredential(credential, networkCredential, altConnectParams);
            }

            return credential;
        }

        private static void AddCredential(CredentialCache cache,
            Uri uri,
            NetworkCredential credential,
            bool addBasicCredential)
        {
            if (addBasicCredential)
            {
                // The CredentialCache add call throws if the same URI and scheme pair is added
                // twice, so duplicate ports or destinations fail.
                cache.Add(uri, AuthenticationSchemes.Basic.ToString(), credential);
            }

            cache.Add(uri, AuthenticationSchemes.Digest.ToString(), credential);
        }

        private static void BuildCredential(CredentialCache cache,
            NetworkCredential credential,
            ConnectionParameters connectParams)
        {
            var requestUri = connectParams.BuildHttpUri();
            // Basic is offered over a secure connection, or over an unsecure one only when it is
            // allowed and the scheme is not Digest. Digest is always added.
            var addBasicCredential = connectParams.UseSecureConnection ||
                                     (connectParams.AllowUnsecureConnection
                                      && connectParams.AuthScheme != AuthenticationScheme.Digest);
            AddCredential(cache, requestUri, credential, addBasicCredential);
        }
    }
}
