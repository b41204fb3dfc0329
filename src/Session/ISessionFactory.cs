using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
	/// <summary>
	/// For internale use only, it's not thread safe
	/// </summary>
	public interface ISessionFactory<TSession> where TSession : IDisposable
	{
		TSession CreateSession(ConnectionParameters connectionParameters);

		/// <summary>
		/// Wraps the shared internal session in a per-caller reference that is tied to the given
		/// perishable session.
		/// </summary>
		TSession CreateReferenceSession(TSession internalSession, IPerishableSession<TSession> perishableSession);
	}
}
