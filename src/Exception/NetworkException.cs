/*
 * Carries a NetworkStatusCode for a transport-level failure and derives straight from
 * System.Exception, so handlers for ProtocolException do not catch it.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
    [Serializable]
    public class NetworkException : System.Exception
    {
        #region Constructors

        /// <summary>
        /// Leaves ExceptionCode at the enum's default value.
        /// </summary>
        public NetworkException()
        {
        }

        public NetworkException(NetworkStatusCode exceptionCode) : this(exceptionCode, string.Empty)
        { }

        public NetworkException(NetworkStatusCode exceptionCode, string message) : this(exceptionCode, message, null)
        { }

        public NetworkException(NetworkStatusCode exceptionCode, string message, System.Exception innerException) : base(message, innerException)
        {
            ExceptionCode = exceptionCode;
        }

        protected NetworkException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        #endregion

        #region Properties

        public NetworkStatusCode ExceptionCode
        {
            get;
            set;
        }

        /// <summary>
        /// Prefixes the code to the base message, so code RequestTimeout with message "timed out"
        /// reads "NetworkStatusCode: RequestTimeout, timed out".
        /// </summary>
        public override string Message => $"NetworkStatusCode: {ExceptionCode}, " + base.Message;

        #endregion
    }
}
