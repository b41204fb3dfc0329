using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lantedor.DeviceIntegration.Protocol.Common.Http;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    public class CertificateValidatorTests
    {
        [Theory]
        [InlineData(CertificateSecurityOptions.AllowUnknownCertificateAuthority, SslPolicyErrors.RemoteCertificateChainErrors, false, true)]
        [InlineData(CertificateSecurityOptions.AllowInvalidCommonName, SslPolicyErrors.RemoteCertificateChainErrors, false, false)]
        [InlineData(CertificateSecurityOptions.AllowInvalidCommonName, SslPolicyErrors.RemoteCertificateNameMismatch, false, true)]
        [InlineData(CertificateSecurityOptions.AllowUnknownCertificateAuthority, SslPolicyErrors.RemoteCertificateNameMismatch, false, false)]
        [InlineData(CertificateSecurityOptions.AllowUnknownCertificateAuthority | CertificateSecurityOptions.AllowInvalidDate, SslPolicyErrors.RemoteCertificateChainErrors, true, true)]
        [InlineData(CertificateSecurityOptions.AllowInvalidDate, SslPolicyErrors.RemoteCertificateChainErrors, true, false)]
        [InlineData(CertificateSecurityOptions.None, SslPolicyErrors.None, false, true)]
        public void CertificateValidation_ClearsOnlyTheAllowedErrors(CertificateSecurityOptions options, SslPolicyErrors errors, bool expired, bool accepted)
        {
            using var key = ECDsa.Create();
            var now = DateTimeOffset.UtcNow;
            using var certificate = new CertificateRequest("CN=camera.local", key, HashAlgorithmName.SHA256)
                .CreateSelfSigned(expired ? now.AddYears(-2) : now.AddDays(-1), expired ? now.AddYears(-1) : now.AddYears(1));
            using var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            Assert.False(chain.Build(certificate));

            Assert.Equal(accepted, new CertificateValidator(options).CertificateValidation(this, certificate, chain, errors));
        }
    }
}
