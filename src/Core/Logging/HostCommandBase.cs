using MiteRix.Core.Observability;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Logging
{
    /// <summary>
    /// Optional base class for Revit ribbon commands that resolve loggers from the MiteRix host.
    /// </summary>
    public abstract class HostCommandBase
    {
        /// <summary>
        /// Logger resolved from the host; null until <see cref="BeginHostLogging"/> is called.
        /// </summary>
        protected ILogger? Logger { get; private set; }

        /// <summary>
        /// Call at the start of <c>Execute</c> to wire <see cref="Logger"/> from DI.
        /// </summary>
        protected void BeginHostLogging()
        {
            // Throws when the host is not started, leaving Logger null.
            Logger = HostLogging.GetLogger(GetType());
        }

        /// <summary>
        /// Logs an exception through MEL and captures it to Sentry.
        /// </summary>
        protected void LogCommandFailure(System.Exception exception, string? message = null)
        {
            var logMessage = message ?? $"{GetType().Name} failed";
            Logger?.LogError(exception, logMessage);
            // Reported even when Logger is null, so failures before BeginHostLogging still reach
            // Sentry.
            AddInBootstrap.ReportException(exception, logMessage);
        }
    }
}
