/*
 * Stores and reads a per-request timeout in the request's Properties bag, where HttpClientWrapper
 * looks for it when timing a send.
 */
#region Using Directives

using System;
using System.Net.Http;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public static class HttpRequestExtensions
    {
        const string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            // A null value, or any value that is not a TimeSpan, under the key yields null, so the
            // default timeout then applies.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out var timeout) && timeout is TimeSpan result)
            {
                return result; //implicit cast from TimeSpan to TimeSpan?
            }

            return null;
        }
    }
}
