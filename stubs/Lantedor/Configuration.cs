// Stand-in for the maker's Lantedor.Configuration library, which no registry serves: only the
// attributes that ServicePointConfiguration carries. They hold their values for a reader of the
// metadata.
using System;

namespace Lantedor.Configuration
{
    /// <summary>
    /// Marks a class as a configuration section; DefaultName is the section's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationClassAttribute : Attribute
    {
        public string DefaultName { get; set; }
    }

    /// <summary>
    /// Marks a property as a configuration value, with the value used when the section omits it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationPropertyAttribute : Attribute
    {
        public bool IsRequired { get; set; }

        public object DefaultValue { get; set; }
    }
}
