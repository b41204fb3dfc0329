namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
	public static class Headers
	{
		/// <summary>
		/// The server sends this header to challenge the client, and the client answers with
		/// Authorization.
		/// </summary>
		public const string Authenticate = "WWW-Authenticate"; // Web Server to Client
		public const string Authorization = "Authorization"; // Client To Web Server
	}
}
