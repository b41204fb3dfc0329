/*
 * Selects which kind of legacy network client a factory builds.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient
{
	[Legacy]
	public enum HttpClientType
	{
		Http,
		Json
	}
}
