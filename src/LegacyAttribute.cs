using System;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    /// <summary>
    /// Flags a class, struct, interface or enum as being part of our legacy SDK.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface,
        AllowMultiple = false)]
    class LegacyAttribute : Attribute
    {
    }
}
