/*
 * Holds how long a session container may stay inactive, which is five minutes unless the
 * constructor is given another timeout.
 */
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Configuration
{
	public class SessionConfiguration
	{
		public TimeSpan SessionContainerInactivityTimeout { get; private set; } = TimeSpan.FromSeconds(300);

		public SessionConfiguration()
		{
		}

		public SessionConfiguration(TimeSpan inactivityTimeout)
		{
			SessionContainerInactivityTimeout = inactivityTimeout;
		}
	}
}
