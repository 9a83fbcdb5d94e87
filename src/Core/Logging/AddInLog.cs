using System;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Logging
{
    /// <summary>
    /// Single logging entry point for add-in commands, hosted services, and diagnostics.
    /// Uses MEL when <see cref="AppHostProvider.IsStarted"/>; otherwise log4net only (no Sentry/console).
    /// </summary>
    public static class AddInLog
    {
        /// <summary>
        /// Logs an informational message.
        /// </summary>
        public static void LogInformation(Type owner, string message)
        {
            // Once the host is running every call goes through MEL, so Sentry and console see it;
            // before that only log4net files do.
            if (TryHostLog(owner, out var logger))
            {
                logger.LogInformation(message);
                return;
            }

            GetBootstrap(owner).Info(message);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        public static void LogWarning(Type owner, string message)
        {
            if (TryHostLog(owner, out var logger))
            {
                logger.LogWarning(message);
                return;
            }

            GetBootstrap(owner).Warn(message);
        }

        /// <summary>
        /// Logs an exception and captures it to telemetry (Sentry) when the host is running.
        /// </summary>
        public static void LogError(Type owner, Exception exception, string message)
        {
            // Before the host starts, the error is written to log4net only and is not sent to
            // Sentry from here.
            if (TryHostLog(owner, out var logger))
            {
                logger.LogError(exception, message);
                return;
            }

            GetBootstrap(owner).Error(message, exception);
        }

        /// <summary>
        /// Logs an error message without an exception.
        /// </summary>
        public static void LogError(Type owner, string message)
        {
            if (TryHostLog(owner, out var logger))
            {
                logger.LogError(message);
                return;
            }

            GetBootstrap(owner).Error(message);
        }

        /// <summary>
        /// Only the started flag is checked; GetLogger throws if the factory cannot be resolved
        /// after that.
        /// </summary>
        private static bool TryHostLog(Type owner, out ILogger logger)
        {
            logger = null!;
            if (!AppHostProvider.IsStarted)
                return false;

            logger = HostLogging.GetLogger(owner);
            return true;
        }

        private static log4net.ILog GetBootstrap(Type owner)
            => MiteRix.Core.Observability.AddInBootstrap.GetLogger(owner);
    }
}
