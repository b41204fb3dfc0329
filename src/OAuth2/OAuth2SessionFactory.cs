/*
 * Gives each ConnectionParameters its own OAuth2Session over a new client made by the injected
 * client factory; that session disposes the client when it is disposed.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.OAuth2
{
    public class OAuth2SessionFactory : IOAuth2SessionFactory
    {
        private readonly IOAuth2ClientFactory m_oAuth2ClientFactory;

        public OAuth2SessionFactory(IOAuth2ClientFactory oAuth2ClientFactory)
        {
            m_oAuth2ClientFactory = oAuth2ClientFactory;
        }

        public IOAuth2Session Create(ConnectionParameters connectionParameters)
        {
            return new OAuth2Session(m_oAuth2ClientFactory.Create(connectionParameters));
        }
    }
}
