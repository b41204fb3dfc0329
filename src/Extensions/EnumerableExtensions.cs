using System;
using System.Collections.Generic;

namespace Lantedor.DeviceIntegration.Protocol.Common.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            Guard.ArgumentNotNull(items, nameof(items));
            Guard.ArgumentNotNull(action, nameof(action));

            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
