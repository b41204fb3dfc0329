using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
	/// <summary>
	/// Container for session associated with a key. The key identify a session so only one session is created with the specified key.
	/// Session can be shared between multiple thread for specific key.
	/// </summary>
	/// <typeparam name="TSession">Type of session to create</typeparam>
	public interface ISessionContainer<out TSession> : IDisposable where TSession : IDisposable
	{
		/// <summary>
		/// Returns a reference to an existing session associated with the key.
		/// Create session with the key if it does not exist.
		/// Caller should always call <see cref="IDisposable.Dispose"/> after using session to release resources. (Use <code>using</code> keyword).
		/// </summary>
		/// <param name="sessionKey">Key used to identify a session.</param>
		/// <returns>Reference to created Session</returns>
		TSession GetOrCreateSession(ISessionKey sessionKey);

		/// <summary>
		/// Removes session associated with specific key.
		/// All references to session will become invalid and throw exception when trying to use any service in the session.
		/// </summary>
		/// <param name="sessionKey">Key used to identify a session.</param>
		void PurgeSession(ISessionKey sessionKey);
	}
}
