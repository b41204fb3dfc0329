using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Lantedor.Diagnostics.Timing;
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
    /// <summary>
    /// The aim of this SessionContainer is to behave EXACTLY like the old Connection container.
    /// The Http connection sharing mechanism is now done at a lower level, but there is no way to get the same exact
    /// functionality as the old Connection container without replicating the lifecycle of the previous connection object: i.e.
    /// a connection object is immortal until it's not been used for a while.
    /// </summary>
    /// <typeparam name="TSession">The type of the session being stored.</typeparam>
    public sealed class LegacyPerishableSessionContainer<TSession> : ILegacySessionContainer<TSession>, IDisposable
        where TSession : IDisposable
    {
        
        private readonly IDisposable m_purgeSubscription;
        private readonly ISessionFactory<TSession> m_sessionFactory;
        private int m_disposableState;
        /// <summary>
        /// Held to take a reference and to purge idle sessions, so that no reference is taken from
        /// a session that the purge has chosen.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly ConcurrentDictionary<ConnectionParameters, Lazy<IPerishableSession<TSession>>> m_perishableSessions = new ConcurrentDictionary<ConnectionParameters, Lazy<IPerishableSession<TSession>>>();

        public LegacyPerishableSessionContainer(ISessionFactory<TSession> sessionFactory, TimeSpan inactivityTimeout)
        {
            m_sessionFactory = sessionFactory;

            if (inactivityTimeout != TimeSpan.MaxValue)
            {
                // The purge runs every timeout period, so an idle session can live up to about
                // twice the timeout. TimeSpan.MaxValue disables purging.
                m_purgeSubscription = Observable.Interval(inactivityTimeout).Subscribe(x => PurgeInactiveSessions(inactivityTimeout));
            }
        }

        /// <summary>
        /// Obtains a session associated with the specified session key. If the session does not already exists it is
        /// asynchronously connected using the associated connection information.
        /// </summary>
        /// <param name="connectionParameters">The connection parameters associated with the session..</param>
        /// <returns>The session.</returns>
        public TSession GetOrCreateSession(ConnectionParameters connectionParameters)
        {
            if (Thread.VolatileRead(ref m_disposableState) == 1)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Callers take the lock in turn, and Lazy with ExecutionAndPublication creates the device
            // session only once. A creation that throws leaves no entry, so the next call tries again.
            lock (m_lock)
            {
                var session = m_perishableSessions.GetOrAdd(connectionParameters,
                    new Lazy<IPerishableSession<TSession>>(() => new PerishableSession<TSession>(m_sessionFactory.CreateSession(connectionParameters), m_sessionFactory),
                        LazyThreadSafetyMode.ExecutionAndPublication));
                // Each call takes a reference, which keeps the session out of the idle purge until
                // that reference is released.
                try
                {
                    return session.Value.GetReference();
                }
                catch when (!session.IsValueCreated)
                {
                    m_perishableSessions.TryRemove(connectionParameters, out _);
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public void PurgeSession(ConnectionParameters connectionParameters)
        {

            // A session removed here is disposed even if references to it are still held.
            if (m_perishableSessions.TryRemove(connectionParameters, out var perishableSession))
            {
                //May not be created if we didn't get a chance to create the session
                if (perishableSession.IsValueCreated)
                {
                    perishableSession.Value.Dispose();
                }
            }
        }

        private void PurgeInactiveSessions(TimeSpan inactivityTimeout)
        {
            // Sessions not yet created are skipped. The keys are snapshotted with ToArray before
            // removal so the dictionary is not changed during the query.
            lock (m_lock)
            {
                m_perishableSessions
                    .Where(keyValuePair => keyValuePair.Value.IsValueCreated
                                           && keyValuePair.Value.Value.AbandonedTime < (TimeProvider.Current.UtcNow - inactivityTimeout))
                    .Select(keyValuePair => keyValuePair.Key)
                    .ToArray()
                    .ForEach(PurgeSession);
            }
        }

        public void Dispose()
        {
            // Only the first Dispose call proceeds.
            if (Interlocked.CompareExchange(ref m_disposableState, 1, 0) != 0)
            {
                return;
            }

            m_purgeSubscription?.Dispose();

            m_perishableSessions
                .Values
                .Where(lazySession => lazySession.IsValueCreated)
                .ForEach(lazySession =>
                {
                    lazySession.Value.Dispose();
                });
            m_perishableSessions.Clear();
        }
    }
}
