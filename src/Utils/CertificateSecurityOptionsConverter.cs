/*
 * Translates certificate leniency settings between an integer bit mask and
 * CertificateSecurityOptions flags. Each of the five constants is one bit, and each method tests
 * or sets those bits one flag at a time. Bits outside the five are dropped when converting from
 * the integer, so the round trip keeps only the known flags.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.Utils
{
    public static class CertificateSecurityOptionsConverter
    {
        /// <summary>
        /// Bit 0x100; the others are 0x200, 0x1000, 0x2000 and 0x10000, so no two overlap.
        /// </summary>
        private const int AllowUnknownCertificateAuthority = 0b_01_0000_0000;
        private const int AllowWrongKeyUsage = 0b_10_0000_0000;
        private const int AllowInvalidCommonName = 0b_0001_0000_0000_0000;
        private const int AllowInvalidDate = 0b_0010_0000_0000_0000;
        private const int AllowWeakSignature = 0b_01_0000_0000_0000_0000;

        /// <summary>
        /// For example 0x2100 sets bits 0x100 and 0x2000, which gives
        /// AllowUnknownCertificateAuthority | AllowInvalidDate; 0x4 matches no known bit and gives
        /// None.
        /// </summary>
        public static CertificateSecurityOptions ConvertFromHttpsOptions(int httpsOptions)
        {
            var certificateSecurityOptions = CertificateSecurityOptions.None;
            if ((httpsOptions & AllowUnknownCertificateAuthority) != 0)
            {
                certificateSecurityOptions |= CertificateSecurityOptions.AllowUnknownCertificateAuthority;
            }

            if ((httpsOptions & AllowWrongKeyUsage) != 0)
            {
                certificateSecurityOptions |= CertificateSecurityOptions.AllowWrongKeyUsage;
            }

            if ((httpsOptions & AllowInvalidDate) != 0)
            {
                certificateSecurityOptions |= CertificateSecurityOptions.AllowInvalidDate;
            }

            if ((httpsOptions & AllowInvalidCommonName) != 0)
            {
                certificateSecurityOptions |= CertificateSecurityOptions.AllowInvalidCommonName;
            }

            if ((httpsOptions & AllowWeakSignature) != 0)
            {
                certificateSecurityOptions |= CertificateSecurityOptions.AllowWeakSignature;
            }

            return certificateSecurityOptions;
        }

        /// <summary>
        /// Adding works like OR here because the bits are distinct and each is added at most once:
        /// AllowUnknownCertificateAuthority | AllowInvalidDate gives 0x100 + 0x2000 = 0x2100.
        /// </summary>
        public static int ConvertToHttpsOptions(CertificateSecurityOptions certificateSecurityOptions)
        {
            var httpsOptions = 0;
            if (certificateSecurityOptions.HasFlag(CertificateSecurityOptions.AllowUnknownCertificateAuthority))
            {
                httpsOptions += AllowUnknownCertificateAuthority;
            }

            if (certificateSecurityOptions.HasFlag(CertificateSecurityOptions.AllowWrongKeyUsage))
            {
                httpsOptions += AllowWrongKeyUsage;
            }

            if (certificateSecurityOptions.HasFlag(CertificateSecurityOptions.AllowInvalidDate))
            {
                httpsOptions += AllowInvalidDate;
            }

            if (certificateSecurityOptions.HasFlag(CertificateSecurityOptions.AllowInvalidCommonName))
            {
                httpsOptions += AllowInvalidCommonName;
            }

            if (certificateSecurityOptions.HasFlag(CertificateSecurityOptions.AllowWeakSignature))
            {
                httpsOptions += AllowWeakSignature;
            }

            return httpsOptions;
        }
    }
}
