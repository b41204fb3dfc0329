using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
	/// <summary>
	/// Container for session associated with unique hardware devices identified by there connection parameter.
	/// Session can be shared between multiple thread for specific connection parameters.
	/// </summary>
	/// <typeparam name="TSession">Type of session to create</typeparam>
	[Legacy]
	public interface ILegacySessionContainer<out TSession> : IDisposable where TSession : IDisposable
	{
		/// <summary>
		/// Returns a reference to an existing session associated with specific device identified by connection parameters.
		/// Create session for device identified by connection parameters if it does not exist.
		/// Caller should always call <see cref="IDisposable.Dispose"/> after using session to release resources. (Use <code>using</code> keyword).
		/// </summary>
		/// <param name="connectionParameters">Connection parameters to device</param>
		/// <returns>Reference to created Session</returns>
		TSession GetOrCreateSession(ConnectionParameters connectionParameters);

		/// <summary>
		/// Removes session associated with specific device identified by connection parameters.
		/// All references to session will become invalid and throw exception when trying to use any service in the session.
		/// </summary>
		/// <param name="connectionParameters">Connection parameters to device</param>
		void PurgeSession(ConnectionParameters connectionParameters);
	}
}
