/*
 * Payload formats of HTTP content, where Unknown is 0 and is the default value.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
	public enum ContentType
	{
		Unknown,
		ApplicationJson,
		TextPlain,
		TextXml,
	}
}
