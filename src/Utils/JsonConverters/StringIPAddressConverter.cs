/*
 * Json.NET converter that writes an IPAddress as its text form and reads it back from a JSON
 * string.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Lantedor.DeviceIntegration.Protocol.Common.Utils.JsonConverters
{
    public class StringIPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPAddress).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = reader.Value as string;
            // A null, empty or non-string token gives null, while malformed text makes
            // IPAddress.Parse throw a FormatException.
            return string.IsNullOrEmpty(value) ? null : IPAddress.Parse(value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
