/*
 * Base for request messages that take the port and scheme from the shared ConnectParams;
 * subclasses override BuildUri to supply the address, which is null otherwise.
 */
#region Using Directives

using System;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Msg
{
    public abstract class RequestMsg : IRequestMsg
    {
        public ConnectionParameters ConnectParams { get; set; }

        public virtual int Port
        {
            get
            {
                // ConnectParams must be set before Port or Schema is read.
                return ConnectParams.CommandPort;
            }
        }

        public virtual string Schema
        {
            get
            {
                return ConnectParams.UseSecureConnection ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            }
        }

        public virtual Uri Uri
        {
            get
            {
                return BuildUri();
            }
        }

        protected virtual Uri BuildUri()
        {
            return null;
        }
    }
}
