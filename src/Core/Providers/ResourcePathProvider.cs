using System.IO;
using System.Reflection;
using Microsoft.Win32;
using MiteRix.Core.Observability;

namespace MiteRix.Core.Providers
{
    /// <summary>
    /// Provides paths to common resources (settings, logs, database) that are shared
    /// across all MiteRix Revit add-in versions.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class ResourcePathProvider
    {
        private static readonly log4net.ILog _logger = AddInBootstrap.GetLogger(typeof(ResourcePathProvider));

        // Registry key paths (must match installer)
        private const string REGISTRY_MANUFACTURER = "MiteRix";
        private const string REGISTRY_PRODUCT_NAME = "SYTAREX Digital Codes Premium Add-In";
        private const string REGISTRY_KEY_NAME = "MiteRixCommonInstallPath";
        private const string REGISTRY_VALUE_NAME = "Path";

        private static string? _cachedCommonResourcesPath = null;

        /// <summary>
        /// Gets the path to common resources directory.
        /// Priority: Release build → registry-backed App path (decoupled from the
        /// versioned add-in). Debug build / non-Release → repo-relative fallbacks for
        /// development when the registry key is absent (for example CI).
        /// </summary>
        public static string GetCommonResourcesPath(Assembly? assembly = null)
        {
            // Check cache first
            if (_cachedCommonResourcesPath != null)
            {
                return _cachedCommonResourcesPath;
            }

            // A usable common App folder must contain the shared appsettings.json.
            bool HasAppSettings(string? dir)
                => !string.IsNullOrEmpty(dir)
                   && Directory.Exists(dir)
                   && File.Exists(Path.Combine(dir, "appsettings.json"));

#if RELEASE
            var registryPath = GetCommonResourcesPathFromRegistry();
            if (!string.IsNullOrEmpty(registryPath) && Directory.Exists(registryPath))
            {
                // Registry points to the install root; the App subdirectory lives at
                // the root, not inside a version folder.
                var appPath = Path.Combine(registryPath, "App");
                _cachedCommonResourcesPath = appPath;
                _logger.Info($"Using common resources path from registry App subdirectory (production): {appPath}");
                return _cachedCommonResourcesPath;
            }
            // If the registry path is set but the folder does not exist yet, still use
            // its App folder rather than cascading into development fallbacks.
            if (!string.IsNullOrEmpty(registryPath))
            {
                _cachedCommonResourcesPath = Path.Combine(registryPath, "App");
                return _cachedCommonResourcesPath;
            }
            _logger.Warn("Registry path not found in RELEASE build; using development fallbacks (e.g. CI or tests).");
#endif

            assembly ??= Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            // 1. Local development / CI: sibling CommonApp directory.
            var assemblyDirectory = Path.GetDirectoryName(assembly.Location)!;
            var repoCommonApp = Path.GetFullPath(Path.Combine(assemblyDirectory, "..", "CommonApp"));
            if (HasAppSettings(repoCommonApp))
            {
                _cachedCommonResourcesPath = repoCommonApp;
                _logger.Info($"Using common resources path from sibling CommonApp directory (development): {repoCommonApp}");
                return _cachedCommonResourcesPath;
            }

            // 2. Legacy uninstalled layout: sibling App directory.
            var repoApp = Path.GetFullPath(Path.Combine(assemblyDirectory, "..", "App"));
            if (HasAppSettings(repoApp))
            {
                _cachedCommonResourcesPath = repoApp;
                _logger.Info($"Using common resources path from sibling App directory (development): {repoApp}");
                return _cachedCommonResourcesPath;
            }

            // 3. Explicit override.
            var envOverride = Environment.GetEnvironmentVariable("MITERIX_COMMON_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(envOverride) && HasAppSettings(envOverride))
            {
                _cachedCommonResourcesPath = envOverride;
                _logger.Info($"Using common resources path from MITERIX_COMMON_RESOURCES_PATH (development): {envOverride}");
                return _cachedCommonResourcesPath;
            }

            // A stale MITERIX_COMMON_RESOURCES_PATH (e.g. a User env var pointing at a
            // path that holds skin folders but no appsettings.json) would otherwise
            // silently mask the real CommonApp directory. Flag it so devs can clear it.
            if (!string.IsNullOrEmpty(envOverride)
                && Directory.Exists(envOverride)
                && !HasAppSettings(envOverride))
            {
                _logger.Warn($"MITERIX_COMMON_RESOURCES_PATH is set to '{envOverride}' but appsettings.json was not found there; ignoring. Update or clear the variable (see devtools\\Clean-LocalPlugins.ps1).");
            }

            // 4. Immediate assembly directory.
            var immediatePath = assemblyDirectory;
            if (File.Exists(Path.Combine(immediatePath, "appsettings.json")))
            {
                _cachedCommonResourcesPath = immediatePath;
                _logger.Info($"Using common resources path from immediate directory (development): {immediatePath}");
                return _cachedCommonResourcesPath;
            }

            // 5. Last resort: relative App folder.
            var appSubdirPath = Path.GetFullPath(Path.Combine(assemblyDirectory, "..", "App"));
            _cachedCommonResourcesPath = appSubdirPath;
            _logger.Info($"Using common resources path from App subdirectory '../App/' (development): {appSubdirPath}");
            return _cachedCommonResourcesPath;
        }

        /// <summary>
        /// Attempts to read the common resources path from Windows Registry.
        /// </summary>
        private static string? GetCommonResourcesPathFromRegistry()
        {
            try
            {
                var registryKeyPath = $@"Software\{REGISTRY_MANUFACTURER}\{REGISTRY_PRODUCT_NAME}\{REGISTRY_KEY_NAME}";
                using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath, false))
                {
                    if (key != null)
                    {
                        var pathValue = key.GetValue(REGISTRY_VALUE_NAME);
                        if (pathValue != null)
                        {
                            var path = pathValue as string;
                            if (!string.IsNullOrEmpty(path))
                            {
                                return path;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug($"Could not read common resources path from registry (this is normal in development): {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Gets the full path to a specific resource file.
        /// </summary>
        /// <param name="fileName">Name of the resource file (e.g., "appsettings.json")</param>
        public static string GetResourceFilePath(string fileName, Assembly? assembly = null)
        {
            return Path.Combine(GetCommonResourcesPath(assembly), fileName);
        }

        /// <summary>
        /// Clears the cached path (useful for testing).
        /// </summary>
        public static void ClearCache()
        {
            _cachedCommonResourcesPath = null;
        }
    }
}
