/*
 * Base for the handles returned by PerishableSession.GetReference: disposing one gives back a
 * single reference on the shared session without disposing the underlying session itself.
 */
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
    /// <summary>
    /// Base class for all Reference sessions.
    /// </summary>
    /// <typeparam name="TSession">The type of the session.</typeparam>
    public abstract class ReferenceSession<TSession> : IDisposable where TSession : IDisposable
    {
        private readonly IPerishableSession<TSession> m_perishableSession;

        private bool m_isDisposed;

        protected ReferenceSession(IPerishableSession<TSession> perishableSession)
        {
            m_perishableSession = perishableSession;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                // The flag is set before the release, so calling Dispose again never lowers the
                // reference count a second time.
                m_isDisposed = true;
                m_perishableSession.ReleaseReference();
            }
        }
    }
}
