/*
 * Wraps one shared session with a reference count that is guarded by a lock. GetReference hands
 * out a reference session built by the factory, and ReleaseReference is called when one is
 * disposed. AbandonedTime is DateTime.MaxValue while any reference is held and is the UTC time the
 * count last fell to zero otherwise; the containers purge sessions whose AbandonedTime is older
 * than their inactivity timeout.
 */
using System;
using Lantedor.Diagnostics.Timing;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{

    internal sealed class PerishableSession<TSession> : IPerishableSession<TSession>, IDisposable where TSession : IDisposable
    {
        // The monitor object to regulate access to Count and AbandonedTime
        private readonly object m_lock = new object();
        private readonly TSession m_internalSession;
        private readonly ISessionFactory<TSession> m_sessionFactory;
        private uint m_referenceCount;

        public PerishableSession(TSession internalSession, ISessionFactory<TSession> sessionFactory)
        {
            m_internalSession = internalSession;
            m_sessionFactory = sessionFactory;
        }

        /// <summary>
        /// Is DateTime.MinValue until the first GetReference call, which would make a session that
        /// was never referenced look long abandoned.
        /// </summary>
        public DateTime AbandonedTime { get; private set; }

        public void Dispose()
        {
            m_internalSession.Dispose();
        }

        public TSession GetReference()
        {
            lock (m_lock)
            {
                if (++m_referenceCount == 1)
                {
                    AbandonedTime = DateTime.MaxValue;
                }
            }

            // Built outside the lock; the count has already been raised, so a purge cannot treat
            // this session as idle meanwhile.
            return m_sessionFactory.CreateReferenceSession(m_internalSession, this);
        }

        public void ReleaseReference()
        {
            lock (m_lock)
            {
                if (--m_referenceCount == 0)
                {
                    AbandonedTime = TimeProvider.Current.UtcNow;
                }
            }
        }
    }
}
