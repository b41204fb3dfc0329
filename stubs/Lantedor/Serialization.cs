// Stand-in for the maker's Lantedor.Serialization library, which no registry serves: only the
// attribute that ConnectionParameters carries.
using System;

namespace Lantedor.Serialization
{
    /// <summary>
    /// Tells the serializer whether a type is left out of the backward-compatibility checks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class BackwardCompatibilityIgnoreAttribute : Attribute
    {
        public BackwardCompatibilityIgnoreAttribute(bool ignore)
        {
            Ignore = ignore;
        }

        public bool Ignore { get; }
    }
}
