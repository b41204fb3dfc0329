/*
 * Turns HTTP failures into NetworkException values and tracks which authentication scheme a camera
 * actually used. ProcessException always throws. It maps the WebException status, and for 401
 * replies the WWW-Authenticate header, to a NetworkStatusCode while keeping the original exception
 * as inner. VerifyAuthenticationScheme reads the Authorization header of a request and may raise
 * AuthScheme on the shared ConnectionParameters, which CreateRequest later consults when building
 * requests.
 */
using System;
using System.Net;
using System.Net.Http;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Common.Http.Authentication;
using Lantedor.DeviceIntegration.Protocol.Common.Msg;

namespace Lantedor.DeviceIntegration.Protocol.Common.HttpPageRetriever
{
    [Legacy]
    static class HttpAsyncPageRetrieverHelpers
    {
        /// <summary>
        /// Handles web exceptions when creating and executing the HttpWebRequest. Throws a more specific exception based on the contents of the WebException.
        /// </summary>
        public static void ProcessException(WebException webEx, ConnectionParameters connectParams)
        {
            // Kept unless the 401 branch replaces it with the insecure-connection message.
            string exceptionMessage = webEx.Message;
            var resp = (HttpWebResponse)webEx.Response;

            NetworkStatusCode exceptionCode;
            switch (webEx.Status)
            {
                // Connection failures and cancellations are also reported as RequestTimeout, so
                // callers cannot tell them apart by code.
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.RequestCanceled:
                case WebExceptionStatus.Timeout:
                    exceptionCode = NetworkStatusCode.RequestTimeout;
                    break;
                case WebExceptionStatus.ProtocolError:
                    HttpStatusCode statusCode = resp.StatusCode;
                    switch (statusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            exceptionCode = NetworkStatusCode.BadRequest;
                            break;
                        case HttpStatusCode.Unauthorized:
                            AuthenticationScheme authScheme = connectParams.AuthScheme;
                            bool disallowUnsecureConnection = !connectParams.AllowUnsecureConnection;
                            var www_authenticate = webEx.Response.Headers?["WWW-Authenticate"];
                            if (!string.IsNullOrEmpty(www_authenticate))
                            {
                                // If the www-authenticate header support the requested scheme from connectMsg, we return an unauthorized status
                                // Otherwise it's because the camera uses an authentication scheme not allowed, or a less secured one
                                bool isDigestSchemeAvailable = www_authenticate.Contains(AuthenticationScheme.Digest.ToString());
                                if (!isDigestSchemeAvailable)
                                {
                                    bool isBasicSchemeAvailable = www_authenticate.Contains(AuthenticationScheme.Basic.ToString());
                                    // Basic is refused when insecure connections are disallowed or
                                    // Basic was not the configured scheme. A header of Basic
                                    // realm="cam" with AllowUnsecureConnection false gives
                                    // ForbiddenAuthScheme; with it true and AuthScheme Basic it
                                    // gives Unauthorized.
                                    bool forceAuthentication = disallowUnsecureConnection || authScheme != AuthenticationScheme.Basic;
                                    if (isBasicSchemeAvailable && forceAuthentication)
                                    {
                                        exceptionCode = NetworkStatusCode.ForbiddenAuthScheme;
                                        exceptionMessage = "Refusing to connect to this unit because the connection is not secure.";
                                        // This break leaves the inner switch, so the Unauthorized
                                        // assignment below is skipped.
                                        break;
                                    }
                                }
                            }
                            // Reached in every other 401 case: a missing or empty header, any
                            // Digest offer, a header naming neither scheme, or an allowed Basic
                            // challenge.
                            exceptionCode = NetworkStatusCode.Unauthorized;
                            break;
                        default:
                            exceptionCode = NetworkStatusCode.UnknownError;
                            break;
                    }
                    break;
                default:
                    exceptionCode = NetworkStatusCode.UnknownError;
                    break;
            }

            // The original WebException stays as inner, so its response and status remain
            // reachable.
            throw new NetworkException(exceptionCode, exceptionMessage, webEx);
        }

        /// <summary>
        /// Verifies if the camera requires a different authentication scheme than the network credential.
        /// </summary>
        public static void VerifyAuthenticationScheme(IRequestMsg requestMsg, WebHeaderCollection httpRequestHeaders)
        {
            var connectParams = requestMsg.ConnectParams;
            if (connectParams.AuthScheme != AuthenticationScheme.Digest) // to reduce overhead and to limit security impact with cameras sending anonymously, only check when camera requires minimal authentication configured
            {
                // Reads the header this client sent, not the server's challenge.
                string authorizationHeader = httpRequestHeaders["Authorization"];
                if (!string.IsNullOrEmpty(authorizationHeader))
                {
                    AuthenticationScheme authenticateScheme = AuthenticationScheme.Anonymous;
                    // Digest is tested first, so a header containing both names counts as Digest.
                    if (authorizationHeader.Contains(AuthenticationScheme.Digest.ToString()))
                    {
                        authenticateScheme = AuthenticationScheme.Digest;
                    }
                    else if (authorizationHeader.Contains(AuthenticationScheme.Basic.ToString()))
                    {
                        authenticateScheme = AuthenticationScheme.Basic;
                    }
                    // Relies on the declared order of AuthenticationScheme and only moves the
                    // setting up, never down. The change is written to the ConnectionParameters
                    // instance itself, so every holder of that instance sees it.
                    if (connectParams.AuthScheme < authenticateScheme)
                    {
                        connectParams.AuthScheme = authenticateScheme;
                    }
                }
            }
        }
    }
}
