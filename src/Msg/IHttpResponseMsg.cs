namespace Lantedor.DeviceIntegration.Protocol.Common.Msg
{
	/// <summary>
	/// Represents a response message, parsed from the page that answered an <see cref="IRequestMsg"/>.
	/// </summary>
	public interface IHttpResponseMsg
	{
	}
}
