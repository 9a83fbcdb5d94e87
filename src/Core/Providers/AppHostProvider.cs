/*
 * Builds, starts and holds a single process-wide .NET generic host and stops it again. Start
 * stores the launch argument and configuration overrides in static fields, then builds the host.
 * During Build the host calls SetConfiguration, which reads those fields, so Start must assign
 * them first. After a successful start, Start records an application_started event and makes
 * services reachable through GetService. Stop flushes queued engagement telemetry before stopping
 * and disposing the host, and it clears the host either way. Build or start failures are written
 * out in full, including nested and loader exceptions, before they are rethrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using MiteRix.Core.Logging;
using MiteRix.Core.Observability;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Services.Contracts;

namespace MiteRix.Core.Providers
{
    /// <summary>
    /// Keeps all its state in static fields, so every caller in the process shares one host. A
    /// second Start replaces the stored host without stopping the earlier one.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class AppHostProvider
    {
        /// <summary>
        /// Null until Build succeeds; set back to null by a failed Start and by Stop. IsStarted
        /// reads this field.
        /// </summary>
        private static IHost? _host;
        private static readonly log4net.ILog _bootstrapLogger = AddInBootstrap.GetLogger(typeof(AppHostProvider));
        /// <summary>
        /// Set only by Start and read by SetConfiguration while the host is built. If
        /// SetConfiguration runs without a prior Start, argument is null and no overrides apply.
        /// </summary>
        private static KeyValuePair<string, string>[] configOverRides;
        private static string argument;
        public static bool IsStarted => _host != null;

        /// <param name="configureServices">Allows us to pass a service to the Start Host Provider to override stuff like the database service and other services</param>
        public static IHost Start(Action<HostBuilderContext, IServiceCollection> configureServices, string? arg = null, KeyValuePair<string, string>[]? configOverrides = null, Action<HostBuilderContext, ILoggingBuilder> configureLogging = null)
        {
            System.Diagnostics.Trace.WriteLine("AppHostProvider.Start called");
            Console.WriteLine("AppHostProvider.Start called");
            // Must be assigned before builder.Build, because Build invokes SetConfiguration, which
            // reads these fields.
            configOverRides = configOverrides;
            // A null argument becomes "" in configuration. The started event below reports it as
            // "START" instead.
            argument = arg ?? "";
            try
            {
                // Callbacks run in registration order, so configureLogging, added after this one, can
                // change or replace these providers.
                var builder = Host.CreateDefaultBuilder()
                    .ConfigureAppConfiguration(SetConfiguration) // set the configuration for the host builder
                    .ConfigureLogging((logging) =>
                    {
                        logging.ClearProviders();
                        logging.AddConsole();
                        logging.AddDebug();
                        logging.SetMinimumLevel(LogLevel.Information);
                    })
                    .ConfigureServices(configureServices);

                if (configureLogging != null)
                    builder = builder.ConfigureLogging(configureLogging);
                // Build and Start share one try block so a failure in either is logged in detail
                // and reported, the host is released, and the error is rethrown to the caller.
                _host = builder.Build();

                // The synchronous Start blocks until the host and its hosted services have
                // started.
                _host.Start();
            }
            catch (Exception ex)
            {
                LogExceptionDetails("Host Build/Start failed", ex);
                AddInBootstrap.ReportException(ex, "Host Build/Start failed");
                // If Build threw, _host still holds whatever an earlier Start stored, and that
                // host is disposed here. If Start threw, the newly built host is disposed.
                _host?.Dispose();
                _host = null;
                throw;
            }

            // Reached only after a successful start; the catch above always rethrows.
            AddInBootstrap.AttachHost(_host);

            // Resolve the observability service to raise the application started event
            var observabilityService = GetService<IObservabilityService>();
            // Each lookup returns null when the service is not registered, so the host can start
            // without observability or state services.
            var stateService = GetService<IStateService>();
            if (stateService?.ActiveUser is not null)
            {
                ObservabilityContext.Instance.RefreshFromActiveUser(stateService.ActiveUser);
            }
            // A missing "version" key leaves the launch source as "MiteRix.App:".
            var version = GetService<Microsoft.Extensions.Configuration.IConfiguration>()?.GetValue<string>("version");

            // Skipped silently when IObservabilityService is not registered.
            observabilityService?.TrackEvent(
                eventName: "application_started",
                properties: new Dictionary<string, object>
                {
                    ["launchArg"] = arg ?? "START",
                },
                source: $"MiteRix.App:{version}");
        
            return _host;
        }

        /// <summary>
        /// Its sources are added after those of CreateDefaultBuilder, and later sources win. The
        /// precedence is: default sources, then appsettings.json, then the Local files, then the
        /// in-memory values. For example, a dBLocation key in appsettings.json is replaced by the
        /// computed SQLite path, unless an override supplies dBLocation.
        /// </summary>
        public static void SetConfiguration(IConfigurationBuilder builder)
        {
            System.Diagnostics.Trace.WriteLine("AppHostProvider.SetConfiguration called");
            Console.WriteLine("AppHostProvider.SetConfiguration called");
            // GetEntryAssembly can be null when no managed executable started the process, so the
            // executing assembly is used instead.
            var hostAssembly = System.Reflection.Assembly.GetEntryAssembly()
                ?? System.Reflection.Assembly.GetExecutingAssembly();
            var assemblyLocation = hostAssembly.Location;
            var assemblyDirectory = System.IO.Path.GetDirectoryName(assemblyLocation);

            _bootstrapLogger.Info($"Assembly Location: {assemblyLocation}");


            builder.SetBasePath(assemblyDirectory!);

            // ResourcePathProvider caches its first answer. Later calls return that same folder
            // even if a different assembly is passed.
            var commonResourcesPath = ResourcePathProvider.GetCommonResourcesPath(hostAssembly);
            var sqliteDbPath = System.IO.Path.Combine(commonResourcesPath, Constants.SQLITE_DB_FILENAME);
            var appSettingsPath = System.IO.Path.Combine(commonResourcesPath, "appsettings.json");
            var localDevelopmentPath = System.IO.Path.Combine(commonResourcesPath, "appsettings.Local.json");
            var localDevelopmentPathLower = System.IO.Path.Combine(commonResourcesPath, "appsettings.local.json");

            _bootstrapLogger.Info($"AppSettings Path: {appSettingsPath}");
            _bootstrapLogger.Info($"Local Override Path (camel): {localDevelopmentPath} (exists={System.IO.File.Exists(localDevelopmentPath)})");
            _bootstrapLogger.Info($"Local Override Path (lower): {localDevelopmentPathLower} (exists={System.IO.File.Exists(localDevelopmentPathLower)})");

            var configBuilderDictionary = new Dictionary<string, string?>
            {
                { "assemblyLocation", assemblyLocation },
                { "dBLocation", sqliteDbPath },
                { "argument", argument }
            };

            // Null or empty keys are skipped. An override key can replace assemblyLocation,
            // dBLocation or argument, and a repeated key keeps its last value.
            if (configOverRides is not null)
            {
                foreach (var kv in configOverRides)
                {
                    if (!string.IsNullOrEmpty(kv.Key))
                    {
                        configBuilderDictionary[kv.Key] = kv.Value;
                    }
                }
            }

            // order of json files matter
            // Load appsettings.json (required)
            builder.AddJsonFile(appSettingsPath, optional: false);

            // Load appsettings.Local.json (optional - for local development/testing).
            // Support both casings on case-insensitive FS, and case-sensitive elsewhere.
            builder.AddJsonFile(localDevelopmentPath, optional: true);
            // On a case-insensitive file system both paths name the same file, which is then
            // loaded twice with identical values.
            builder.AddJsonFile(localDevelopmentPathLower, optional: true);

            // Load in-memory configuration (overrides JSON values if needed)
            builder.AddInMemoryCollection(configBuilderDictionary);

            // Dump the effective configuration to log file immediately so we can see values used
            var dbgConfig = builder.Build();
            _bootstrapLogger.Info($"Effective config: environment={dbgConfig["environment"]}");
            _bootstrapLogger.Info($"Effective config: baseURL={dbgConfig["baseURL"]}");
            _bootstrapLogger.Info($"Effective config: digitalCodesApiURL={dbgConfig["digitalCodesApiURL"]}");
            _bootstrapLogger.Info($"Effective config: signInURL={dbgConfig["signInURL"]}");
            _bootstrapLogger.Info($"Effective config: toolsAuthApiURL={dbgConfig["toolsAuthApiURL"]}");
            _bootstrapLogger.Info($"Effective config: toolsContentApiURL={dbgConfig["toolsContentApiURL"]}");
            _bootstrapLogger.Info($"Effective config: toolsProjectsApiURL={dbgConfig["toolsProjectsApiURL"]}");
            _bootstrapLogger.Info($"Effective config: toolsEngagementApiURL={dbgConfig["toolsEngagementApiURL"]}");
            _bootstrapLogger.Info($"DB File Path: {sqliteDbPath}");
        }

        /// <summary>
        /// Does nothing when no host exists. Flushing runs before StopAsync so queued telemetry is
        /// sent while services still exist. Each step has its own try block, so a failed flush
        /// still lets the host stop and be disposed.
        /// </summary>
        public static void Stop()
        {
            try
            {
                // Blocks the calling thread. It passes a five-second limit and no cancellation
                // token.
                _host?.Services.GetService<IEngagementTrackQueue>()?.FlushAsync(TimeSpan.FromSeconds(5), default).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogShutdownError("Failed to flush engagement telemetry queue during host shutdown", ex);
            }

            try
            {
                _host?.StopAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogShutdownError("Failed to stop application host", ex);
            }
            _host?.Dispose();
            _host = null;
        }

        /// <summary>
        /// Falls back to the bootstrap logger when the host logger lookup throws
        /// InvalidOperationException. Any error from that fallback is dropped so shutdown
        /// continues.
        /// </summary>
        private static void LogShutdownError(string message, Exception ex)
        {
            try
            {
                HostLogging.GetLogger(typeof(AppHostProvider)).LogError(ex, message);
            }
            catch (InvalidOperationException)
            {
                try { _bootstrapLogger.Error(message, ex); } catch { /* swallow */ }
            }
        }

        public static T? GetService<T>() where T : class
        {
            // Null when the host is not started, when T is not registered, or when the registered
            // object is not a T.
            return _host?.Services.GetService(typeof(T)) as T;
        }

        public static T? GetService<T>(this IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }

        // Helper: Walk exception chain and include loader exceptions / aggregate exceptions
        private static void LogExceptionDetails(string message, Exception ex)
        {
            // The outer catch drops any failure while logging, so the original exception still
            // reaches Start's rethrow.
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine(message);
                AppendExceptionDetailed(sb, ex, 0);
                var text = sb.ToString();
                System.Diagnostics.Trace.WriteLine(text);
                Console.WriteLine(text);
                try { _bootstrapLogger.Error(message, ex); } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Recurses with two spaces of indent per level. For an AggregateException with one inner
        /// exception, the inner one is written at level 1 twice: once under InnerExceptions and
        /// once under InnerException, because InnerException is the first inner exception.
        /// </summary>
        private static void AppendExceptionDetailed(System.Text.StringBuilder sb, Exception ex, int level)
        {
            // Loader exception arrays can contain null entries, which end here.
            if (ex == null) return;
            var indent = new string(' ', level * 2);
            sb.AppendLine($"{indent}Exception: {ex.GetType()}: {ex.Message}");
            sb.AppendLine($"{indent}StackTrace: {ex.StackTrace}");
            if (ex is System.Reflection.ReflectionTypeLoadException rtle)
            {
                sb.AppendLine($"{indent}ReflectionTypeLoadException.LoaderExceptions:");
                foreach (var le in rtle.LoaderExceptions ?? Array.Empty<Exception>())
                {
                    AppendExceptionDetailed(sb, le, level + 1);
                }
            }
            if (ex is AggregateException agg)
            {
                sb.AppendLine($"{indent}AggregateException.InnerExceptions:");
                foreach (var ie in agg.InnerExceptions)
                {
                    AppendExceptionDetailed(sb, ie, level + 1);
                }
            }
            if (ex.InnerException != null)
            {
                sb.AppendLine($"{indent}InnerException:");
                AppendExceptionDetailed(sb, ex.InnerException, level + 1);
            }
        }
    }
}
