using System;
using System.Net;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    public class ConnectionParametersTests
    {
        static ConnectionParameters Camera(string password = "secret") => new ConnectionParameters
        {
            Username = "admin",
            Password = Device.Secure(password),
            HostAddress = "camera.local",
            CommandPort = 8443,
            Path = "api",
            UseSecureConnection = true,
            AuthScheme = AuthenticationScheme.Digest,
            CertificateSecurityOptions = CertificateSecurityOptions.AllowInvalidDate,
        };

        [Fact]
        public void Clone_EqualsAndHashesAlike_ByPasswordContent()
        {
            var original = Camera();
            var clone = (ConnectionParameters)original.Clone();

            Assert.NotSame(original.Password, clone.Password);
            Assert.True(original.Equals((object)clone));
            Assert.Equal(original.GetHashCode(), Camera().GetHashCode());
            Assert.False(original.Equals(Camera("other")));
            Assert.NotEqual(original.GetHashCode(), Camera("other").GetHashCode());
        }

        [Theory]
        [InlineData("api", true, "https://camera.local:8443/api/")]
        [InlineData(null, false, "http://camera.local:8443/")]
        public void BuildHttpUri_FollowsSchemeAndEndsThePathWithASlash(string path, bool secure, string expected)
        {
            var parameters = Camera();
            parameters.Path = path;
            parameters.UseSecureConnection = secure;

            Assert.Equal(new Uri(expected), parameters.BuildHttpUri());
        }

        [Fact]
        public void Build_AddsDigestAlwaysAndBasicWhenAsked()
        {
            var uri = new Uri("http://camera.local/");
            var credential = new NetworkCredential("admin", "secret");

            Assert.Null(CredentialCacheBuilder.Build(new[] { uri }, credential, false).GetCredential(uri, "Basic"));
            var cache = CredentialCacheBuilder.Build(new[] { uri }, credential, true);
            Assert.Same(credential, cache.GetCredential(uri, "Basic"));
            Assert.Same(credential, cache.GetCredential(uri, "Digest"));
        }

        [Theory]
        [InlineData(true, false, AuthenticationScheme.Digest, true)]
        [InlineData(false, false, AuthenticationScheme.Basic, false)]
        [InlineData(false, true, AuthenticationScheme.Basic, true)]
        [InlineData(false, true, AuthenticationScheme.Digest, false)]
        public void BuildCredentialCache_CoversExtraPorts_AndBasicBySecuritySettings(bool secure, bool allowUnsecure,
            AuthenticationScheme scheme, bool basic)
        {
            var parameters = Camera();
            parameters.UseSecureConnection = secure;
            parameters.AllowUnsecureConnection = allowUnsecure;
            parameters.AuthScheme = scheme;

            var cache = CredentialCacheBuilder.BuildCredentialCache(parameters, new[] { 8080 });

            var extraPort = new UriBuilder(parameters.BuildHttpUri()) { Port = 8080 }.Uri;
            foreach (var uri in new[] { parameters.BuildHttpUri(), extraPort })
            {
                Assert.Equal("secret", cache.GetCredential(uri, "Digest").Password);
                Assert.Equal(basic, cache.GetCredential(uri, "Basic") != null);
            }
            Assert.Equal(8443, parameters.CommandPort);
        }

        [Fact]
        public void ServicePointConfigurator_AppliesTheDerivedConfiguration()
        {
            var parameters = Camera();
            var servicePoint = ServicePointManager.FindServicePoint(parameters.BuildHttpUri());
            var defaults = new ServicePointConfiguration();
            var configuration = defaults.WithConnectionLimit(7).WithMaxIdleTime(2000).WithExpect100Continue(false).WithReceiveBufferSize(4096);

            ServicePointConfigurator.Configure(parameters, configuration);

            Assert.Equal(7, servicePoint.ConnectionLimit);
            Assert.Equal(2000, servicePoint.MaxIdleTime);
            Assert.False(servicePoint.Expect100Continue);
            Assert.Equal(4096, servicePoint.ReceiveBufferSize);
            Assert.Equal(5, defaults.ConnectionLimit);
        }

        [Fact]
        public void HttpClientConfiguration_WithMethodsChangeOneValue()
        {
            var defaults = new HttpClientConfiguration();
            var configuration = defaults.WithTimeout(TimeSpan.FromSeconds(3)).WithVersion(HttpVersion.Version10)
                .WithAllowAutoRedirect(false).WithPreAuthenticate(false).WithExpectContinue(true);

            Assert.Equal((TimeSpan.FromSeconds(3), HttpVersion.Version10, false, false, true),
                (configuration.Timeout, configuration.Version, configuration.AllowAutoRedirect, configuration.PreAuthenticate, configuration.ExpectContinue));
            Assert.Equal((TimeSpan.FromSeconds(20), true), (defaults.Timeout, defaults.AllowAutoRedirect));
        }
    }
}
