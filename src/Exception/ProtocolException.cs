/*
 * Base type for protocol-level errors, extended by InvalidRequestException and
 * InvalidResponseException; its constructors pass straight to System.Exception and add no state.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
    [Serializable]
    public class ProtocolException : System.Exception
    {
        public ProtocolException()
        {
        }

        public ProtocolException(string message) : base(message)
        {
        }

        public ProtocolException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed for [Serializable] deserialization of this type and its subtypes.
        /// </summary>
        protected ProtocolException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }
    }
}
