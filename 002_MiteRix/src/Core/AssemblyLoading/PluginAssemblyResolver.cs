using System;
using System.IO;
using System.Reflection;

namespace MiteRix.Core.AssemblyLoading
{
    /// <summary>
    /// Routes failed loads of the plugin's own, log4net and Sentry assemblies to the directory the
    /// plugin was loaded from.
    /// </summary>
    public static class PluginAssemblyResolver
    {
        private static readonly string[] PreferredNamePrefixes =
        {
            "MiteRix",
            "log4net",
            "Sentry"
        };

        private static readonly object Gate = new();
        private static string _probeDirectory;
        private static bool _registered;

        public static string ProbeDirectory => _probeDirectory;

        public static bool IsRegistered => _registered;

        /// <summary>
        /// Idempotent under the lock; a second call returns early and keeps the first probe
        /// directory and handler.
        /// </summary>
        public static void Register(Assembly pluginAssembly = null)
        {
            lock (Gate)
            {
                if (_registered)
                {
                    return;
                }

                if (pluginAssembly == null)
                {
                    pluginAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                }

                _probeDirectory = GetProbeDirectory(pluginAssembly);

                // With no usable directory the handler is not attached and _registered stays
                // false, so a later call may try again.
                if (string.IsNullOrEmpty(_probeDirectory))
                {
                    return;
                }

                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                _registered = true;
            }
        }

        /// <summary>
        /// Loads log4net and Sentry ahead of first use so their types come from the probe
        /// directory.
        /// </summary>
        public static void PreloadCriticalAssemblies()
        {
            if (string.IsNullOrEmpty(_probeDirectory))
            {
                return;
            }

            TryLoadFromProbe("log4net");
            TryLoadFromProbe("Sentry");
        }

        internal static string GetCandidateAssemblyPath(string probeDirectory, string assemblySimpleName)
        {
            // Returns null for blank input or a missing file; callers treat null as "not found
            // here".
            if (string.IsNullOrWhiteSpace(probeDirectory) || string.IsNullOrWhiteSpace(assemblySimpleName))
            {
                return null;
            }

            var candidatePath = Path.Combine(probeDirectory, assemblySimpleName + ".dll");
            return File.Exists(candidatePath) ? candidatePath : null;
        }

        private static string GetProbeDirectory(Assembly pluginAssembly)
        {
            var location = pluginAssembly?.Location;

            // An empty Location (for example an assembly loaded from bytes) falls back to the
            // application base directory.
            if (string.IsNullOrEmpty(location))
            {
                return NormalizeDirectory(AppContext.BaseDirectory);
            }

            return NormalizeDirectory(Path.GetDirectoryName(location));
        }

        private static string NormalizeDirectory(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return null;
            }

            try
            {
                // Any path error yields null, which the caller treats as "no probe directory".
                return Path.GetFullPath(directory);
            }
            catch
            {
                return null;
            }
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (string.IsNullOrEmpty(_probeDirectory) || string.IsNullOrEmpty(args?.Name))
            {
                return null;
            }

            var requestedName = new AssemblyName(args.Name);

            // Other names return null so the runtime continues its normal failure path for them.
            if (!ShouldResolveFromProbe(requestedName.Name))
            {
                return null;
            }

            return TryLoadFromProbe(requestedName.Name);
        }

        private static bool ShouldResolveFromProbe(string assemblySimpleName)
        {
            if (string.IsNullOrEmpty(assemblySimpleName))
            {
                return false;
            }

            // Case-insensitive prefix match: "Sentry.Extensions.Logging" also matches "Sentry".
            foreach (var prefix in PreferredNamePrefixes)
            {
                if (assemblySimpleName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static Assembly TryLoadFromProbe(string assemblySimpleName)
        {
            var candidatePath = GetCandidateAssemblyPath(_probeDirectory, assemblySimpleName);

            if (candidatePath == null)
            {
                return null;
            }

            // Load failures return null rather than throwing from inside the resolve event.
            try
            {
                return Assembly.LoadFrom(candidatePath);
            }
            catch (FileLoadException)
            {
                return null;
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }
    }
}
