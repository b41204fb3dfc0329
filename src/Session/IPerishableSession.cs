/*
 * Wraps a session, handing out references through GetReference, taking them back through
 * ReleaseReference and exposing an AbandonedTime.
 */
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
	public interface IPerishableSession<out TSession> : IDisposable where TSession : IDisposable
	{
		DateTime AbandonedTime { get; }

		TSession GetReference();

		void ReleaseReference();
	}
}
