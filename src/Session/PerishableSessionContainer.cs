using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Lantedor.Diagnostics.Timing;
using Lantedor.DeviceIntegration.Protocol.Common.Concurrency;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
    /// <summary>
    /// A session container used to share sessions between suppliers of a given session.
    /// </summary>
    /// <typeparam name="TSession">The type of the session shared.</typeparam>
    public sealed class PerishableSessionContainer<TSession> : ISessionContainer<TSession>, IDisposable where TSession : IDisposable
    {
        
        private readonly IDisposable m_purgeSubscription;
        private readonly IConcurrentDictionary<ISessionKey, ConnectionParameters> m_connectionParametersRepository;
        private readonly ISessionFactory<TSession> m_sessionFactory;
        private int m_disposableState;
        /// <summary>
        /// Held to take a reference and to purge idle sessions, so that no reference is taken from
        /// a session that the purge has chosen.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Sessions are keyed by ISessionKey, so each key has its own session even when parameters
        /// match. Lazy creation prevents duplicate connections when callers race.
        /// </summary>
        private readonly ConcurrentDictionary<ISessionKey, Lazy<IPerishableSession<TSession>>> m_perishableSessions = new ConcurrentDictionary<ISessionKey, Lazy<IPerishableSession<TSession>>>();

        public PerishableSessionContainer(IConcurrentDictionary<ISessionKey, ConnectionParameters> connectionParametersRepository, ISessionFactory<TSession> sessionFactory, SessionConfiguration sessionConfiguration)
        {
            Guard.ArgumentNotNull(connectionParametersRepository, nameof(connectionParametersRepository));
            Guard.ArgumentNotNull(sessionFactory, nameof(sessionFactory));
            Guard.ArgumentNotNull(sessionConfiguration, nameof(sessionConfiguration));

            m_connectionParametersRepository = connectionParametersRepository;
            m_sessionFactory = sessionFactory;

            var inactivityTimeout = sessionConfiguration.SessionContainerInactivityTimeout;
            if (inactivityTimeout != TimeSpan.MaxValue)
            {
                // The purge ticks every timeout period, so an idle session survives between one
                // and two timeouts. TimeSpan.MaxValue disables purging.
                m_purgeSubscription = Observable.Interval(inactivityTimeout).Subscribe(x => PurgeInactiveSessions(inactivityTimeout));
            }
        }

        public void Dispose()
        {
            if (Interlocked.CompareExchange(ref m_disposableState, 1, 0) != 0)
            {
                return;
            }

            m_purgeSubscription?.Dispose();

            // Created sessions are disposed regardless of any outstanding references.
            m_perishableSessions
                .Values
                .Where(lazySession => lazySession.IsValueCreated)
                .ForEach(lazySession =>
                {
                    lazySession.Value.Dispose();
                });
            m_perishableSessions.Clear();
        }

        /// <summary>
        /// Obtains a session associated with the specified session key. If the session does not already exists it is
        /// asynchronously connected using the associated connection information.
        /// </summary>
        /// <param name="sessionKey">The key of the session.</param>
        /// <returns>The session.</returns>
        public TSession GetOrCreateSession(ISessionKey sessionKey)
        {
            if (Thread.VolatileRead(ref m_disposableState) == 1)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Creation is deferred until Value is read, and only one caller runs CreateSession for
            // a given key. A creation that throws leaves no entry, so the next call tries again.
            lock (m_lock)
            {
                var session = m_perishableSessions.GetOrAdd(sessionKey, new Lazy<IPerishableSession<TSession>>(() => CreateSession(sessionKey),
                        LazyThreadSafetyMode.ExecutionAndPublication));
                try
                {
                    return session.Value.GetReference();
                }
                catch when (!session.IsValueCreated)
                {
                    m_perishableSessions.TryRemove(sessionKey, out _);
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public void PurgeSession(ISessionKey sessionKey)
        {
            // The remove comes first, so later calls for this key build a new session rather than
            // receive a disposed one.
            if (m_perishableSessions.TryRemove(sessionKey, out var perishableSession))
            {
                //May not be created if we didn't get a chance to create the session
                if (perishableSession.IsValueCreated)
                {
                    perishableSession.Value.Dispose();
                }
            }
        }

        private IPerishableSession<TSession> CreateSession(ISessionKey sessionKey)
        {
            // Parameters must be registered, for example through ConnectionScope, before the first
            // GetOrCreateSession call. Otherwise this throws ArgumentException from Lazy.Value.
            if (m_connectionParametersRepository.TryGetValue(sessionKey, out var connectionParameters))
            {
                return new PerishableSession<TSession>(m_sessionFactory.CreateSession(connectionParameters), m_sessionFactory);
            }

            throw new ArgumentException("Failed to obtain the connection parameters associated with the session key",
                nameof(sessionKey));
        }

        private void PurgeInactiveSessions(TimeSpan inactivityTimeout)
        {
            // Only created sessions whose last release is older than the timeout are purged. The
            // keys are copied first so that PurgeSession can mutate the dictionary.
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
    }
}
