/*
 * Signals a response that cannot be accepted at the protocol level; unlike the request counterpart
 * it has no parameterless constructor, so every public constructor takes a message.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
    [Serializable]
    public class InvalidResponseException : ProtocolException
    {
        public InvalidResponseException(string message) : this(message, null)
        {
        }

        public InvalidResponseException(string message, System.Exception innerException) : base(message, innerException)
        { }

        protected InvalidResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
