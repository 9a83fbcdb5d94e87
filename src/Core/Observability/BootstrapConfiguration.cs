using System.Reflection;
using Microsoft.Extensions.Configuration;
using MiteRix.Core.Providers;

namespace MiteRix.Core.Observability;

/// <summary>
/// The CommonApp appsettings.json, read before the host exists.
/// </summary>
public static class BootstrapConfiguration
{
    public static IConfiguration Load(Assembly assembly)
        => new ConfigurationBuilder()
            .AddJsonFile(ResourcePathProvider.GetResourceFilePath("appsettings.json", assembly), optional: true)
            .Build();
}
