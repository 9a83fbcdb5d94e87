using System.Reflection;
using log4net;
using log4net.Config;
using Microsoft.Extensions.Hosting;
using MiteRix.Core.AssemblyLoading;
using MiteRix.Core.Providers;

namespace MiteRix.Core.Observability;

/// <summary>
/// Logging and error reporting for the add-ins before and around the host: log4net from the
/// CommonApp config file first, Sentry once the configuration is readable.
/// </summary>
public static class AddInBootstrap
{
    private static IHost? _host;

    /// <summary>
    /// The config file is taken from the given path, or by its name from the CommonApp folder.
    /// </summary>
    public static void InitializeEarly(Assembly assembly, string log4netConfigPath, string hostTag)
    {
        PluginAssemblyResolver.Register(assembly);
        var configPath = File.Exists(log4netConfigPath)
            ? log4netConfigPath
            : ResourcePathProvider.GetResourceFilePath(Path.GetFileName(log4netConfigPath), assembly);
        GlobalContext.Properties["host"] = hostTag;
        XmlConfigurator.Configure(LogManager.GetRepository(assembly), new FileInfo(configPath));
    }

    public static ILog GetLogger(Type type) => LogManager.GetLogger(type);

    public static void InitializeCloud(Assembly assembly, string applicationTag, string releasePrefix)
        => SentryObservabilityBootstrap.EnsureInitialized(assembly, applicationTag, releasePrefix);

    /// <summary>
    /// Logs the exception and sends it to Sentry; with a tag, Sentry is started first if it is not yet.
    /// </summary>
    public static void ReportException(Exception exception, string message, string? applicationTag = null, string? releasePrefix = null)
    {
        GetLogger(typeof(AddInBootstrap)).Error(message, exception);
        if (applicationTag != null)
            SentryObservabilityBootstrap.EnsureInitialized(null, applicationTag, releasePrefix ?? string.Empty);
        SentryObservabilityBootstrap.CaptureException(exception);
    }

    public static void AttachHost(IHost host) => _host = host;
}
