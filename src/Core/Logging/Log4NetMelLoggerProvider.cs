/*
 * Bridges Microsoft.Extensions.Logging (MEL) to log4net, so MEL output reaches the same log4net
 * appenders. The provider creates one logger per category, each backed by the log4net logger of
 * the same name. Each call builds the message and copies the observability scope into the log4net
 * thread context. It then sets the thread-static MelForwardingAppender.Forwarding flag, writes at
 * the mapped log4net level, and resets both in a finally block.
 */
using System;
using Microsoft.Extensions.Logging;
using log4net;

namespace MiteRix.Core.Logging
{
    /// <summary>
    /// ILoggerProvider that writes MEL log entries through log4net so the existing
    /// rolling-file and PID appenders continue to receive all log output.
    /// </summary>
    public sealed class Log4NetMelLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new Log4NetMelLogger(categoryName);
        }

        public void Dispose()
        {
            // Nothing to dispose – log4net repositories are managed separately.
        }
    }

    internal sealed class Log4NetMelLogger : ILogger
    {
        private readonly ILog _log;

        public Log4NetMelLogger(string categoryName)
        {
            // The MEL category name becomes the log4net logger name, so log4net configuration for
            // that name applies to these events.
            _log = LogManager.GetLogger(categoryName);
        }

        /// <summary>
        /// Scopes are not carried through; every call returns the same shared no-op disposable.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => NullScope.Instance;

        /// <summary>
        /// Only LogLevel.None is rejected here; any other filtering is left to the caller's factory
        /// and the log4net configuration.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            // An event that log4net itself forwarded to MEL is already in the log4net files.
            if (!IsEnabled(logLevel) || MelForwardingAppender.Forwarding)
                return;

            // Falls back from the formatter result to state.ToString() to an empty string; for
            // example, a null formatter with state "x" logs "x".
            var message = (formatter != null ? formatter(state, exception) : null)
                ?? state?.ToString() ?? string.Empty;

            Observability.ObservabilityLoggingScopeProvider.ApplyToLog4NetThreadContext();
            // Set before writing so that MelForwardingAppender, which runs on this thread as a
            // log4net appender, skips this event instead of sending it back into MEL.
            MelForwardingAppender.Forwarding = true;
            try
            {
                // Trace and Debug both go to log4net Debug, and Critical goes to Fatal; a value
                // outside these cases writes nothing.
                switch (logLevel)
                {
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                        _log.Debug(message, exception);
                        break;
                    case LogLevel.Information:
                        _log.Info(message, exception);
                        break;
                    case LogLevel.Warning:
                        _log.Warn(message, exception);
                        break;
                    case LogLevel.Error:
                        _log.Error(message, exception);
                        break;
                    case LogLevel.Critical:
                        _log.Fatal(message, exception);
                        break;
                }
            }
            finally
            {
                // Resetting in finally means an appender that throws cannot leave later events on
                // this thread skipped or tagged with stale context.
                MelForwardingAppender.Forwarding = false;
                Observability.ObservabilityLoggingScopeProvider.ClearLog4NetThreadContext();
            }
        }

        private sealed class NullScope : IDisposable
        {
            public static readonly NullScope Instance = new NullScope();
            public void Dispose() { }
        }
    }
}
