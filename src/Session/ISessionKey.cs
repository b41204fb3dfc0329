namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
	/// <summary>
	/// Identifies a session in a session container. Two keys name the same session when they are equal,
	/// so an implementation overrides Equals and GetHashCode.
	/// </summary>
	public interface ISessionKey
	{
	}
}
