/*
 * Creates an OAuth2 client for the given device connection parameters.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2
{
	public interface IOAuth2ClientFactory
	{
		IOAuth2Client Create(ConnectionParameters connectionParameters);
	}
}
