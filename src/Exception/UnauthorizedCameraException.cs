/*
 * Reports an authorization failure from a camera as a NetworkException, with an extra
 * AuthenticationScheme property that none of its constructors sets, so the code that throws it
 * must assign the property after construction.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
    [Serializable]
    public class UnauthorizedCameraException : NetworkException
    {
        public UnauthorizedCameraException()
        {
        }

        public UnauthorizedCameraException(NetworkStatusCode exceptionCode, string message) :
            base(exceptionCode, message)
        {
        }

        public UnauthorizedCameraException(NetworkStatusCode exceptionCode, string message, System.Exception innerException) :
            base(exceptionCode, message, innerException)
        {
        }

        protected UnauthorizedCameraException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Typed with the System.Net AuthenticationSchemes flags enum, not the library's own
        /// AuthenticationScheme.
        /// </summary>
        public AuthenticationSchemes AuthenticationScheme
        {
            get;
            set;
        }
    }
}
