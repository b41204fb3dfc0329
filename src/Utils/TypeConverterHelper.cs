using System.ComponentModel;
using System.Globalization;

namespace Lantedor.DeviceIntegration.Protocol.Common.Utils
{
    /// <summary>
    /// The helper class for the Type converter.
    /// </summary>
    public static class TypeConverterHelper
    {
        /// <summary>
        ///     Converts a string to generic.
        /// </summary>
        /// <typeparam name="T">The generic type.</typeparam>
        /// <param name="stringValue">The string to convert.</param>
        /// <returns>The converted type.</returns>
        public static T ConvertValue<T>(string stringValue)
        {
            // The conversion uses invariant culture, so "1.5" parses the same on every machine. An
            // unconvertible string throws from the converter.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, stringValue);
        }
    }
}
