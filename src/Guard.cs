using System;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    /// <summary>
    /// Argument checks shared by the library's public entry points.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> naming <paramref name="name"/> when <paramref name="value"/> is null.
        /// </summary>
        public static void ArgumentNotNull(object value, string name)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
