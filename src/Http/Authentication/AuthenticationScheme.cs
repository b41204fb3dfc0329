/*
 * Scheme tokens used in the HTTP WWW-Authenticate and Authorization headers.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication
{
	internal static class AuthenticationScheme
	{
		public const string Basic = "Basic";
		public const string Digest = "Digest";
	}
}
