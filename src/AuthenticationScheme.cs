/*
 * Names the authentication types by fixed unsigned codes, so a stored or transmitted value maps
 * back to one name.
 */
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
	/// <summary>
	/// Authentication type
	/// </summary>
	public enum AuthenticationScheme : uint
	{
		Anonymous = 0,
		Basic = 1,
		ThirdParty = 4,
		UsernameToken = 7,
		Digest = 8,
	}
}
