/*
 * Applies a ServicePointConfiguration to the ServicePointManager service point for a device
 * address, and the ConnectionParameters overload builds the HTTP URI and delegates.
 * FindServicePoint returns the shared per-host service point, so these settings affect later
 * requests from this process to that host.
 */
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;
using System;
using System.Net;

namespace Lantedor.DeviceIntegration.Protocol.Common.Configuration
{
	public static class ServicePointConfigurator
	{
		public static void Configure(ConnectionParameters connectionParameters, ServicePointConfiguration configuration)
		{
			Configure(connectionParameters.BuildHttpUri(), configuration);
		}

		public static void Configure(Uri servicePointAddress, ServicePointConfiguration configuration)
		{
			var servicePoint = ServicePointManager.FindServicePoint(servicePointAddress);

			servicePoint.Expect100Continue = configuration.Expect100Continue;
			servicePoint.ConnectionLimit = configuration.ConnectionLimit;
			servicePoint.MaxIdleTime = configuration.MaxIdleTime;
			servicePoint.ReceiveBufferSize = configuration.ReceiveBufferSize;
		}
	}
}
