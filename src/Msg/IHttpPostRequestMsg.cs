/*
 * A request message that also carries a POST body and its content type.
 */
using System.Net.Http;

namespace Lantedor.DeviceIntegration.Protocol.Common.Msg
{
	public interface IHttpPostRequestMsg : IRequestMsg
	{
		string ContentType { get; }

		HttpContent Content { get; set; }
	}
}
