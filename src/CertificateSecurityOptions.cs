/*
 * Bit flags naming certificate checks to relax; None relaxes nothing, and flags combine with
 * bitwise OR.
 */
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
	[Flags]
	public enum CertificateSecurityOptions : ulong
	{
		None = 0,
		AllowUnknownCertificateAuthority = 1,
		AllowWrongKeyUsage = 2,
		AllowInvalidDate = 4,
		AllowInvalidCommonName = 8,
		AllowWeakSignature = 16,
	}
}
