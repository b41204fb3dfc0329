using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Returns the plain text of the secure string. The unmanaged copy is zeroed before it is freed.
        /// </summary>
        public static string ToUnsecureString(this SecureString secureString)
        {
            Guard.ArgumentNotNull(secureString, nameof(secureString));

            IntPtr plainText = IntPtr.Zero;
            try
            {
                plainText = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(plainText);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(plainText);
            }
        }
    }
}
