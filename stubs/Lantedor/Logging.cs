// Stand-in for the maker's Lantedor.DeviceIntegration.Logging library, which no registry serves:
// loggers and spans that write to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Lantedor.DeviceIntegration.Logging
{
    /// <summary>
    /// Writes one level of a logger.
    /// </summary>
    public interface ILogWriter
    {
        void Trace(string message);

        void Trace(string message, string details);
    }

    /// <summary>
    /// A logger; each level is null where it is off.
    /// </summary>
    public interface ILogger
    {
        ILogWriter Debug { get; }

        ILogWriter Verbose { get; }

        ILogWriter Error { get; }
    }

    public static class LoggerFactory
    {
        public static ILogger CreateClassLogger(Type type) => new TraceLogger(type.FullName);

        public static ILogger CreateInstanceLogger(object instance) => new TraceLogger($"{instance.GetType().FullName}#{instance.GetHashCode()}");

        sealed class TraceLogger : ILogger, IDisposable
        {
            public TraceLogger(string name)
            {
                Debug = new TraceWriter(name, nameof(Debug));
                Verbose = new TraceWriter(name, nameof(Verbose));
                Error = new TraceWriter(name, nameof(Error));
            }

            public ILogWriter Debug { get; private set; }

            public ILogWriter Verbose { get; private set; }

            public ILogWriter Error { get; private set; }

            public void Dispose()
            {
                Debug = Verbose = Error = null;
            }
        }

        sealed class TraceWriter : ILogWriter
        {
            readonly string m_prefix;

            public TraceWriter(string name, string level)
            {
                m_prefix = $"{level} {name}: ";
            }

            public void Trace(string message) => System.Diagnostics.Trace.WriteLine(m_prefix + message);

            public void Trace(string message, string details) => System.Diagnostics.Trace.WriteLine($"{m_prefix}{message} {details}");
        }
    }

    public static class TracingFactory
    {
        /// <summary>
        /// Traces the span's name and, once disposed, how long it lasted.
        /// </summary>
        public static IDisposable CreateSpan(string name) => new Span(name);

        sealed class Span : IDisposable
        {
            readonly string m_name;
            readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

            public Span(string name)
            {
                m_name = name;
            }

            public void Dispose()
            {
                Trace.WriteLine($"Span {m_name}: {m_stopwatch.Elapsed.TotalMilliseconds} ms");
            }
        }
    }
}
