using System;
using Lantedor.DeviceIntegration.Protocol.Common.Concurrency;

namespace Lantedor.DeviceIntegration.Protocol.Common.Session
{
    /// <summary>
    /// This ties a session key's connection parameters to a container's session for the scope's
    /// lifetime. Disposing releases both.
    /// </summary>
    public sealed class ConnectionScope<TSession> : IDisposable where TSession : IDisposable
    {
        private readonly ISessionContainer<TSession> m_sessionContainer;
        private readonly IConcurrentDictionary<ISessionKey, ConnectionParameters> m_connectionParametersRepository;
        private readonly ISessionKey m_sessionKey;

        public ConnectionScope(ISessionKey sessionKey,
            ISessionContainer<TSession> sessionContainer,
            IConcurrentDictionary<ISessionKey, ConnectionParameters> connectionParametersRepository)
        {
            Guard.ArgumentNotNull(sessionKey, nameof(sessionKey));
            Guard.ArgumentNotNull(sessionContainer, nameof(sessionContainer));
            Guard.ArgumentNotNull(connectionParametersRepository, nameof(connectionParametersRepository));

            m_sessionKey = sessionKey;
            m_sessionContainer = sessionContainer;
            m_connectionParametersRepository = connectionParametersRepository;
        }

        /// <summary>
        /// Registers the connection parameters in the repository.
        /// </summary>
        /// <param name="connectionParameters">The connection parameters.</param>
        public void RegisterConnectionParameters(ConnectionParameters connectionParameters)
        {
            // In the unlikely event that key already exists we ignores it.
            m_connectionParametersRepository.TryAdd(m_sessionKey, connectionParameters);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // We ignore the result since it can happen that the dictionary has already been cleared of this key.
            m_connectionParametersRepository.TryRemove(m_sessionKey, out _);

            // The parameters are removed before the purge, so the same key cannot be recreated
            // from stale parameters while the purge runs.
            m_sessionContainer.PurgeSession(m_sessionKey);
        }
    }
}
