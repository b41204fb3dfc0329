/*
 * Decides whether a server certificate is accepted during the TLS handshake by clearing the
 * SslPolicyErrors flags that the configured CertificateSecurityOptions allow, and accepting only
 * when no flag remains. Both public callbacks lead into ValidateCertificate, which first strips a
 * name-mismatch flag if allowed. It then strips the chain-errors flag only when every chain status
 * entry comes down to NoError once the allowed status flags are removed. Any other policy flag,
 * such as RemoteCertificateNotAvailable, is never cleared and always causes rejection. Failures
 * are logged at debug level with the remaining errors and options, and the full certificate dump
 * only at verbose level.
 */
using Lantedor.DeviceIntegration.Logging;

#region Using Directives

using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public class CertificateValidator
    {
        /// <summary>
        /// Set of CertificateSecurityOptions flags, each tested with HasFlag, that names which
        /// certificate problems may be ignored.
        /// </summary>
        readonly CertificateSecurityOptions m_certificateSecurityOptions;
        static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(CertificateValidator));

        public CertificateValidator(CertificateSecurityOptions certificateSecurityOptions)
        {
            m_certificateSecurityOptions = certificateSecurityOptions;
        }

        /// <summary>
        /// The callback that will validate the certificate during the HTTPS/SSL handshake
        /// </summary>
        public bool CertificateValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors certificateErrors)
        {
            // Has the shape of HttpClientHandler's server certificate callback; the request
            // message plays no part in the decision.
            return ValidateCertificate(certificate, chain, certificateErrors);
        }

        /// <summary>
        /// The callback that will validate the certificate during the HTTPS/SSL handshake
        /// </summary>
        public bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors certificateErrors)
        {
            // Has the shape of RemoteCertificateValidationCallback; the sender is ignored.
            return ValidateCertificate(certificate, chain, certificateErrors);
        }

        bool ValidateCertificate(X509Certificate certificate, X509Chain chain, SslPolicyErrors certificateErrors)
        {
            // Each stage clears only its own flag and returns the rest, so the order of the two
            // stages does not change the result. Example: RemoteCertificateNameMismatch plus
            // RemoteCertificateChainErrors, with AllowInvalidCommonName set and a chain whose only
            // status is UntrustedRoot under AllowUnknownCertificateAuthority, ends as None and is
            // accepted.
            using (TracingFactory.CreateSpan("ValidateCertificate"))
            {
                // First we check the name on the certificate
                certificateErrors = ValidateCommonName(certificateErrors, certificate);

                // A common problem is that devices have a certificate expired or self-signed.
                // Depending on the configured options, these chain errors can be ignored.
                certificateErrors = ValidateCertificateChain(certificateErrors, chain);

                // Now we check if we have any unknown errors. This will fail the whole thing and be reported
                if (certificateErrors != SslPolicyErrors.None)
                {
                    s_logger.Debug?.Trace("Certificate validation failed.",
                        $"Certificate error(s): {certificateErrors:G}. CertificateSecurityOptions: {m_certificateSecurityOptions:G}");
                    s_logger.Verbose?.Trace("Certificate details.", certificate.ToString(true));
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the flags unchanged when a mismatch is present and not allowed; otherwise
        /// removes the mismatch flag, which changes nothing when it was absent.
        /// </summary>
        SslPolicyErrors ValidateCommonName(SslPolicyErrors errors, X509Certificate certificate)
        {
            if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                if (m_certificateSecurityOptions.HasFlag(CertificateSecurityOptions.AllowInvalidCommonName))
                {
                    s_logger.Verbose?.Trace($"Ignored {SslPolicyErrors.RemoteCertificateNameMismatch} error in certificate validation.");
                }
                else
                {
                    s_logger.Debug?.Trace("Certificate Common Name validation failed.", $"{SslPolicyErrors.RemoteCertificateNameMismatch}: {certificate?.Subject}.");
                    return errors;
                }
            }

            return errors & ~SslPolicyErrors.RemoteCertificateNameMismatch;
        }

        /// <summary>
        /// Clears the chain flag only if a chain is given and every ChainStatus entry passes
        /// ValidateChainErrors; the first failing entry returns the flags unchanged. An empty
        /// ChainStatus array passes the loop, so the flag is then cleared.
        /// </summary>
        SslPolicyErrors ValidateCertificateChain(SslPolicyErrors certificateErrors, X509Chain certificateChain)
        {
            if (certificateErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                if (certificateChain == null)
                {
                    s_logger.Debug?.Trace("Certificate chain validation failed.", "No chain was provided for validation.");
                    return certificateErrors;
                }

                foreach (X509ChainStatus chainError in certificateChain.ChainStatus)
                {
                    if (!ValidateChainErrors(chainError))
                    {
                        return certificateErrors;
                    }
                }
            }


            return certificateErrors & ~SslPolicyErrors.RemoteCertificateChainErrors;
        }

        /// <summary>
        /// Every ValidateError call starts from the entry's full status, so the results are joined
        /// with AND to keep each removal. Example: status NotTimeValid plus UntrustedRoot with only
        /// AllowInvalidDate set leaves UntrustedRoot, and the entry fails. Status flags not listed
        /// here are never removed.
        /// </summary>
        bool ValidateChainErrors(X509ChainStatus chainErrors)
        {
            X509ChainStatusFlags validatedErrors = ValidateError(chainErrors.Status, X509ChainStatusFlags.NotTimeValid, CertificateSecurityOptions.AllowInvalidDate);
            validatedErrors &= ValidateError(chainErrors.Status, X509ChainStatusFlags.UntrustedRoot, CertificateSecurityOptions.AllowUnknownCertificateAuthority);
            // UntrustedRoot and PartialChain are both tolerated by the one
            // AllowUnknownCertificateAuthority option.
            validatedErrors &= ValidateError(chainErrors.Status, X509ChainStatusFlags.PartialChain, CertificateSecurityOptions.AllowUnknownCertificateAuthority);
            validatedErrors &= ValidateError(chainErrors.Status, X509ChainStatusFlags.NotValidForUsage, CertificateSecurityOptions.AllowWrongKeyUsage);
            validatedErrors &= ValidateError(chainErrors.Status, X509ChainStatusFlags.HasWeakSignature, CertificateSecurityOptions.AllowWeakSignature);

            if (validatedErrors != X509ChainStatusFlags.NoError)
            {
                s_logger.Debug?.Trace("Certificate chain validation failed.", $"Certificate errors: {validatedErrors:G}.");
            }

            return validatedErrors == X509ChainStatusFlags.NoError;
        }

        X509ChainStatusFlags ValidateError(X509ChainStatusFlags chainErrors, X509ChainStatusFlags chainErrorToValidate, CertificateSecurityOptions optionToIgnoreError)
        {
            if (chainErrors.HasFlag(chainErrorToValidate) && m_certificateSecurityOptions.HasFlag(optionToIgnoreError))
            {
                s_logger.Verbose?.Trace($"Ignored {chainErrorToValidate} error in certificate validation.");
                return chainErrors & ~chainErrorToValidate;
            }

            return chainErrors;
        }
    }
}
