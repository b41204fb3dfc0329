/*
 * Creates an OAuth2 session for the given device connection parameters.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2
{
	public interface IOAuth2SessionFactory
	{
		IOAuth2Session Create(ConnectionParameters connectionParameters);
	}
}
