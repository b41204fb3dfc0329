using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Msg
{
	/// <summary>
	/// Represents a request message (typically an HTTP GET request).
	/// </summary>
	public interface IRequestMsg
	{
		Uri Uri { get; }

		ConnectionParameters ConnectParams { get; }

		string Schema { get; }

		/// <summary>
		/// Kept separate from Uri so the port can be read without parsing the address.
		/// </summary>
		int Port { get; }
	}
}
