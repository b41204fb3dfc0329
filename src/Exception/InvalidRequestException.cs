/*
 * Signals a request rejected at the protocol level, as a ProtocolException subtype, so handlers
 * that catch ProtocolException also receive it.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
    [Serializable]
    public class InvalidRequestException : ProtocolException
    {
        public InvalidRequestException()
        {
        }

        /// <summary>
        /// Chains to the two-argument constructor with a null inner exception.
        /// </summary>
        public InvalidRequestException(string message) : this(message, null)
        {
        }

        public InvalidRequestException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidRequestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
