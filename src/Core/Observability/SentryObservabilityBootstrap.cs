using System;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Sentry;

namespace MiteRix.Core.Observability
{
    /// <summary>
    /// Initializes Sentry and observability context from bootstrap configuration.
    /// Safe to call multiple times; no-ops when Sentry is already enabled.
    /// </summary>
    public static class SentryObservabilityBootstrap
    {
        /// <summary>
        /// Loads bootstrap configuration from the given assembly and initializes Sentry if not already enabled.
        /// </summary>
        public static void EnsureInitialized(
            System.Reflection.Assembly? assembly,
            string applicationTag,
            string releasePrefix)
        {
            // Returns before loading configuration, so repeat calls after a successful init cost
            // nothing.
            if (SentrySdk.IsEnabled)
                return;

            // With no assembly given, the entry assembly is preferred and the executing one is
            // used when there is none.
            assembly ??= System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly();
            var configuration = BootstrapConfiguration.Load(assembly);
            Initialize(configuration, applicationTag, releasePrefix);
        }

        /// <summary>
        /// Initializes Sentry and observability context if not already enabled.
        /// </summary>
        public static void Initialize(
            IConfiguration? configuration,
            string applicationTag,
            string releasePrefix)
        {
            // When Sentry is already running, or there is nothing to configure, only the scope
            // tags are reapplied.
            if (configuration == null || SentrySdk.IsEnabled)
            {
                SentryScopeEnricher.ApplyScope(ObservabilityContext.Instance);
                return;
            }

            var sentryDsn = configuration["sentryKey"];
            // Without a DSN Sentry stays off, and scope tags are not applied either.
            if (string.IsNullOrEmpty(sentryDsn))
                return;

            var environment = configuration["environment"] ?? "production";
            var versionPostfix = configuration["version"];
            var release = string.IsNullOrEmpty(versionPostfix)
                ? releasePrefix.TrimEnd('@')
                : $"{releasePrefix}{versionPostfix}";

            // Host metadata is set before Init so the first scope and event already carry it.
            ObservabilityContext.Instance.SetHostMetadata(applicationTag, versionPostfix);

            SentrySdk.Init(options =>
            {
                options.Dsn = sentryDsn;
                options.Environment = environment;
                options.Release = release;
                options.TracesSampleRate = SentryConfiguration.GetTracesSampleRate(configuration);
                options.Debug = false;
                options.AutoSessionTracking = true;
                options.IsGlobalModeEnabled = true;
                options.SendDefaultPii = false;
                options.AttachStacktrace = true;
                options.MaxBreadcrumbs = 100;
                // Each outgoing event is enriched from the shared context at send time, so tags
                // changed after init still appear.
                options.SetBeforeSend((sentryEvent, _) =>
                {
                    SentryScopeEnricher.EnrichEvent(sentryEvent, ObservabilityContext.Instance);
                    return sentryEvent;
                });
            });

            // Applied after Init, since scope changes made before the SDK is enabled would not
            // reach it.
            SentryScopeEnricher.ApplyScope(ObservabilityContext.Instance);
        }

        /// <summary>
        /// Applies the current observability context tags to the active Sentry scope.
        /// </summary>
        public static void ApplyScope(MiteRix.Core.Observability.Contracts.IObservabilityContext context)
            => SentryScopeEnricher.ApplyScope(context);

        /// <summary>
        /// Captures an exception with current observability tags.
        /// </summary>
        public static void CaptureException(Exception exception)
            => SentryScopeEnricher.CaptureException(exception);
    }
}
