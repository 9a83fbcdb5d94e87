using System;
using MiteRix.Core.Providers;
using MiteRix.Core.Observability;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Logging
{
    /// <summary>
    /// Resolves Microsoft.Extensions.Logging loggers from the global MiteRix host.
    /// Use after <see cref="AppHostProvider.Start"/> has been called.
    /// </summary>
    public static class HostLogging
    {
        /// <summary>
        /// Returns true when the global app host is running and DI services are available.
        /// </summary>
        public static bool IsHostStarted => AppHostProvider.IsStarted;

        /// <summary>
        /// Creates a typed logger (e.g. <c>ILogger&lt;MyCommand&gt;</c>) from the host.
        /// </summary>
        public static ILogger<T> GetLogger<T>()
        {
            // A null service means the host is not started; the error points callers to the
            // bootstrap logger.
            var logger = AppHostProvider.GetService<ILogger<T>>();
            if (logger != null)
                return logger;

            throw new InvalidOperationException(
                $"MiteRix host is not started; cannot resolve {nameof(ILogger<T>)}<{typeof(T).Name}>. " +
                "Use AddInBootstrap.GetLogger only before AppHostProvider.Start.");
        }

        /// <summary>
        /// Creates a non-generic logger for the specified category type.
        /// </summary>
        public static ILogger GetLogger(Type categoryType)
        {
            // Category is taken from the type, matching loggers created through ILogger<T>.
            if (categoryType == null)
                throw new ArgumentNullException(nameof(categoryType));

            var factory = AppHostProvider.GetService<ILoggerFactory>();
            if (factory == null)
            {
                throw new InvalidOperationException(
                    $"MiteRix host is not started; cannot resolve ILogger for {categoryType.Name}. " +
                    "Use AddInBootstrap.GetLogger only before AppHostProvider.Start.");
            }

            return factory.CreateLogger(categoryType);
        }

        /// <summary>
        /// Tries to resolve a typed logger; returns false when the host is not started.
        /// </summary>
        public static bool TryGetLogger<T>(out ILogger<T>? logger)
        {
            // Never throws; a false result means the host cannot supply a logger.
            logger = AppHostProvider.GetService<ILogger<T>>();
            return logger != null;
        }
    }
}
