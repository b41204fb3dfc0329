/*
 * Loads a map from device host address to OAuth2 server URI out of a JSON file and falls back to
 * an empty map, after logging an error, when the file is missing or its extension is not .json.
 */
using System.Collections.Generic;
using System.IO;
using Lantedor.DeviceIntegration.Logging;
using Newtonsoft.Json;

namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2.Models
{
    public class OAuth2ServerConfiguration
    {
        public OAuth2ServerConfiguration()
        {
            HostAddressToOAuth2ServerUri = new Dictionary<string, string>();
        }

        /// <summary>
        /// Json.NET builds the object through this constructor, so the dictionary it receives is
        /// kept as given instead of a new empty one.
        /// </summary>
        [JsonConstructor]
        public OAuth2ServerConfiguration(Dictionary<string, string> hostAddressToOAuth2ServerUri)
        {
            HostAddressToOAuth2ServerUri = hostAddressToOAuth2ServerUri;
        }

        public Dictionary<string, string> HostAddressToOAuth2ServerUri { get; }

        public static OAuth2ServerConfiguration CreateFromFile(string filePath)
        {
            if (IsValidJsonFile(filePath))
            {
                var jsonText = File.ReadAllText(filePath);
                return JsonConvert.DeserializeObject<OAuth2ServerConfiguration>(jsonText);
            }

            LoggerFactory.CreateClassLogger(typeof(OAuth2ServerConfiguration)).Error?.Trace($"Unable to read file {filePath}.",
                filePath);
            return new OAuth2ServerConfiguration();
        }

        private static bool IsValidJsonFile(string filePath)
        {
            // The extension check ignores case, so "CONFIG.JSON" passes, but the file content is
            // not checked before it is deserialized.
            return File.Exists(filePath) && Path.GetExtension(filePath)?.ToLower() == ".json";
        }
    }
}
