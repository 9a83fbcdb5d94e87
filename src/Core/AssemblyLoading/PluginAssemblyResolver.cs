using System;
using System.IO;
using System.Reflection;

namespace MiteRix.Core.AssemblyLoading;

/// <summary>
/// Configures an AssemblyResolve fallback directory for plugin and preferred third-party assemblies.
/// Host environments may fail to resolve non-BCL assemblies (e.g. log4net, Sentry)
/// from the plugin directory alone. This resolver keeps probing deterministic and directory-bound.
/// </summary>
public static class PluginAssemblyResolver
{
    /// <summary>
    /// Guards registration so two concurrent calls cannot attach the handler twice.
    /// </summary>
    private static readonly object Gate = new();
    /// <summary>
    /// Only names starting with these prefixes, ignoring case, are served from the probe directory;
    /// all others fall through to default probing.
    /// </summary>
    private static readonly string[] PreferredNamePrefixes =
    [
        "MiteRix",
        "log4net",
        "Sentry"
    ];

    private static string? _probeDirectory;
    private static bool _registered;

    /// <summary>
    /// Absolute probe directory used for runtime assembly fallback resolution.
    /// </summary>
    public static string? ProbeDirectory => _probeDirectory;

    /// <summary>
    /// True when the resolver has been registered with <see cref="AppDomain.AssemblyResolve"/>.
    /// </summary>
    public static bool IsRegistered => _registered;

    /// <summary>
    /// Registers the AppDomain.AssemblyResolve fallback.
    /// </summary>
    /// <param name="pluginAssembly">Optional plugin assembly. If not provided, uses entry/executing assembly.</param>
    public static void Register(Assembly? pluginAssembly = null)
    {
        lock (Gate)
        {
            if (_registered)
                return;

            // The first non-null of the given assembly, entry assembly and executing assembly
            // picks the probe directory.
            var assembly = pluginAssembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            _probeDirectory = GetProbeDirectory(assembly);

            // With no usable directory the handler is never attached and _registered stays false,
            // so a later call tries again.
            if (string.IsNullOrEmpty(_probeDirectory))
                return;

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            _registered = true;
        }
    }

    /// <summary>
    /// Pre-loads known preload-critical assemblies from the probe directory when available.
    /// </summary>
    public static void PreloadCriticalAssemblies()
    {
        // Does nothing until Register has set a probe directory.
        if (string.IsNullOrEmpty(_probeDirectory))
            return;

        // Loading these early lets later references bind to the copies in the plugin folder.
        TryLoadFromProbe("log4net");
        TryLoadFromProbe("Sentry");
    }

    internal static string? GetCandidateAssemblyPath(string probeDirectory, string assemblySimpleName)
    {
        if (string.IsNullOrWhiteSpace(probeDirectory) || string.IsNullOrWhiteSpace(assemblySimpleName))
            return null;

        // Only the exact file "<name>.dll" is tried; the version in the request is ignored.
        var candidate = Path.Combine(probeDirectory, $"{assemblySimpleName}.dll");
        if (!File.Exists(candidate))
            return null;

        return candidate;
    }

    private static string? GetProbeDirectory(Assembly pluginAssembly)
    {
        var pluginLocation = pluginAssembly?.Location;
        // An empty Location, as with assemblies loaded from bytes, falls back to the app base
        // directory.
        if (string.IsNullOrEmpty(pluginLocation))
            return NormalizeDirectory(AppContext.BaseDirectory);

        return NormalizeDirectory(Path.GetDirectoryName(pluginLocation));
    }

    private static string? NormalizeDirectory(string? directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
            return null;

        try
        {
            return Path.GetFullPath(directory);
        }
        catch
        {
            // Any path error means no probe directory, not an exception out of Register.
            return null;
        }
    }

    private static Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
    {
        // A null return tells the runtime this handler cannot supply the assembly.
        if (string.IsNullOrEmpty(_probeDirectory) || string.IsNullOrEmpty(args?.Name))
            return null;

        var requested = new AssemblyName(args.Name!);
        if (!ShouldResolveFromProbe(requested.Name))
            return null;

        return TryLoadFromProbe(requested.Name!);
    }

    private static bool ShouldResolveFromProbe(string? assemblySimpleName)
    {
        if (string.IsNullOrEmpty(assemblySimpleName))
            return false;

        foreach (var prefix in PreferredNamePrefixes)
        {
            if (assemblySimpleName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    private static Assembly? TryLoadFromProbe(string assemblySimpleName)
    {
        var candidatePath = GetCandidateAssemblyPath(_probeDirectory!, assemblySimpleName);
        if (candidatePath is null)
            return null;

        try
        {
            // LoadFrom loads the file directly, so whatever version is in the folder is returned
            // even if it differs from the one requested.
            return Assembly.LoadFrom(candidatePath);
        }
        catch (FileLoadException)
        {
            // Assembly may already be loaded in a conflicting manner; let default probing continue.
            return null;
        }
        catch (BadImageFormatException)
        {
            return null;
        }
    }
}
