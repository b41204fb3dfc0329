// Stand-in for the maker's Lantedor.Threading.Tasks library, which no registry serves: only
// NoCapture, which HttpAsyncPageRetriever awaits.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lantedor.Threading.Tasks
{
    public static class NoCaptureExtensions
    {
        /// <summary>
        /// Awaits the task without resuming on the captured synchronization context.
        /// </summary>
        public static ConfiguredTaskAwaitable NoCapture(this Task task) => task.ConfigureAwait(false);

        /// <summary>
        /// Awaits the task without resuming on the captured synchronization context.
        /// </summary>
        public static ConfiguredTaskAwaitable<T> NoCapture<T>(this Task<T> task) => task.ConfigureAwait(false);
    }
}
