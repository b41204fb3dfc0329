/*
 * Caches an OAuth2 access token from its client and fetches a new one once half of the last
 * reported lifetime has passed. A one-slot SemaphoreSlim serializes GetTokenAsync and
 * InvalidateTokenAsync, so concurrent callers trigger a single fetch. InvalidateTokenAsync only
 * resets the refresh time, and the next GetTokenAsync then fetches again. Dispose also disposes
 * the client it was given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Common.OAuth2.Models;

namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2
{
    public sealed class OAuth2Session : IOAuth2Session
    {
        private readonly ILogger m_logger;
        private readonly IOAuth2Client m_oAuth2Client;
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1);
        private string m_token;
        /// <summary>
        /// DateTime.MinValue makes the first GetTokenAsync fetch a token.
        /// </summary>
        private DateTime m_nextTokenRefreshTime = DateTime.MinValue;

        public OAuth2Session(IOAuth2Client oAuth2Client)
        {
            m_oAuth2Client = oAuth2Client;
            m_logger = LoggerFactory.CreateInstanceLogger(this);
        }

        public void Dispose()
        {
            ((IDisposable)m_logger).Dispose();
            m_oAuth2Client.Dispose();
            m_semaphore.Dispose();
        }

        public async Task<string> GetTokenAsync(CancellationToken ct)
        {
            await m_semaphore.WaitAsync(ct);

            try
            {
                // If the fetch throws, the token and refresh time stay unchanged, and the
                // semaphore is still released by the finally block.
                if (DateTime.Now >= m_nextTokenRefreshTime)
                {
                    await RefreshTokenAsync(ct);
                }
            }
            finally
            {
                m_semaphore.Release();
            }

            return m_token;
        }

        public async Task InvalidateTokenAsync(CancellationToken ct)
        {
            await m_semaphore.WaitAsync(ct);
            
            m_logger.Debug?.Trace("Token invalidated.");
            m_nextTokenRefreshTime = DateTime.MinValue;

            m_semaphore.Release();
        }

        private async Task RefreshTokenAsync(CancellationToken ct)
        {
            OAuth2TokenResponse tokenResponse = await m_oAuth2Client.GetTokenAsync(ct);

            m_logger.Debug?.Trace($"New token received. Expires in {tokenResponse.ExpiresIn} seconds.");
            UpdateNextTokenRefreshTime(tokenResponse.ExpiresIn);
            m_token = tokenResponse.AccessToken;
        }

        private void UpdateNextTokenRefreshTime(int expiresInSeconds)
        {
            // Integer division halves the lifetime: 3600 s gives a refresh after 1800 s, while 1 s
            // gives 0, so every call fetches again.
            var refreshDelay = new TimeSpan(0, 0, expiresInSeconds / 2);
            m_nextTokenRefreshTime = DateTime.Now + refreshDelay;
        }
    }
}
