using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.Stubs.Camera;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    /// <summary>
    /// Starts the camera stand-in on a free port of 127.0.0.1, builds what a host passes to reach it,
    /// and reads the code of the NetworkException that a call ends in.
    /// </summary>
    static class Device
    {
        public const string User = "admin";
        public const string Password = "secret";

        public static CameraStandIn Start(string scheme = "Digest")
        {
            return new CameraStandIn(FreePort(), User, Password, scheme);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the test against a device on 127.0.0.1 that accepts connections and never answers,
        /// passing it that device's port.
        /// </summary>
        public static async Task WithSilentDeviceAsync(Func<int, Task> test)
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                await test(((IPEndPoint)silent.LocalEndpoint).Port);
            }
            finally
            {
                silent.Stop();
            }
        }

        public static async Task<NetworkStatusCode> ErrorCodeAsync(Func<Task> send) => (await Assert.ThrowsAnyAsync<NetworkException>(send)).ExceptionCode;

        public static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        public static ConnectionParameters Parameters(CameraStandIn camera, string password = Password,
            AuthenticationScheme scheme = AuthenticationScheme.Digest, bool allowUnsecure = false)
        {
            return new ConnectionParameters
            {
                HostAddress = camera.Address.Host,
                CommandPort = (ushort)camera.Address.Port,
                Username = User,
                Password = Secure(password),
                AuthScheme = scheme,
                AllowUnsecureConnection = allowUnsecure,
            };
        }
    }
}
