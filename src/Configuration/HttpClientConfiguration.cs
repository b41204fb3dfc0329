/*
 * Holds HTTP client settings with defaults of a 20-second timeout, HTTP/1.1, automatic redirects
 * and pre-authentication on, and Expect: 100-continue off. Each With method builds a new instance
 * that copies all five properties and replaces one, leaving the source unchanged, so calls can be
 * chained from a shared default. The public setters still allow in-place changes, so an instance
 * handed to several callers stays the same only while no one uses those setters.
 */
using System;
using System.Net;

namespace Lantedor.DeviceIntegration.Protocol.Common.Configuration
{
    public class HttpClientConfiguration
    {
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);

        public Version Version { get; set; } = HttpVersion.Version11;

        public bool AllowAutoRedirect { get; set; } = true;

        public bool PreAuthenticate { get; set; } = true;

        public bool ExpectContinue { get; set; }

        /// <summary>
        /// Copies Version, AllowAutoRedirect, PreAuthenticate and ExpectContinue by hand. A
        /// property added to the class must also be added to every With method's initializer, or
        /// copies will fall back to its default value without any error.
        /// </summary>
        public HttpClientConfiguration WithTimeout(TimeSpan timeout)
        {
            return new HttpClientConfiguration
            {
                Timeout = timeout,
                Version = Version,
                AllowAutoRedirect = AllowAutoRedirect,
                PreAuthenticate = PreAuthenticate,
                ExpectContinue = ExpectContinue
            };
        }

        public HttpClientConfiguration WithVersion(Version version)
        {
            // Only this With method validates its argument, through Guard.ArgumentNotNull;
            // WithTimeout takes any TimeSpan as given, zero or negative included.
            Guard.ArgumentNotNull(version, nameof(version));
            return new HttpClientConfiguration
            {
                Timeout = Timeout,
                Version = version,
                AllowAutoRedirect = AllowAutoRedirect,
                PreAuthenticate = PreAuthenticate,
                ExpectContinue = ExpectContinue
            };
        }

        public HttpClientConfiguration WithAllowAutoRedirect(bool allowed)
        {
            return new HttpClientConfiguration
            {
                Timeout = Timeout,
                Version = Version,
                AllowAutoRedirect = allowed,
                PreAuthenticate = PreAuthenticate,
                ExpectContinue = ExpectContinue
            };
        }

        public HttpClientConfiguration WithPreAuthenticate(bool preAuthenticate)
        {
            return new HttpClientConfiguration
            {
                Timeout = Timeout,
                Version = Version,
                AllowAutoRedirect = AllowAutoRedirect,
                PreAuthenticate = preAuthenticate,
                ExpectContinue = ExpectContinue
            };
        }

        public HttpClientConfiguration WithExpectContinue(bool expectContinue)
        {
            return new HttpClientConfiguration
            {
                Timeout = Timeout,
                Version = Version,
                AllowAutoRedirect = AllowAutoRedirect,
                PreAuthenticate = PreAuthenticate,
                ExpectContinue = expectContinue
            };
        }
    }
}
