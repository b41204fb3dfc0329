// Stand-in for the maker's Lantedor.Diagnostics.Timing library, which no registry serves: the
// clock that the session containers read.
using System;

namespace Lantedor.Diagnostics.Timing
{
    /// <summary>
    /// The process clock. Current can be replaced, so that a test can put its own clock in.
    /// </summary>
    public class TimeProvider
    {
        public static TimeProvider Current { get; set; } = new TimeProvider();

        public virtual DateTime UtcNow => DateTime.UtcNow;
    }
}
