using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MiteRix.Core.Providers;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiteRix.Tests;

/// <summary>
/// Starts the process-wide host the way the programs do, on a database file of the test's own.
/// </summary>
public static class TestHost
{
    public static IHost Start(Action<HostBuilderContext, IServiceCollection> configureServices, params (string Key, string Value)[] settings)
    {
        AppHostProvider.Stop();
        var overrides = settings.Select(s => new KeyValuePair<string, string>(s.Key, s.Value))
            .Append(new("dBLocation", Path.Combine(AppContext.BaseDirectory, $"test-{Guid.NewGuid():N}.db")));
        return AppHostProvider.Start(configureServices, configOverrides: overrides.ToArray());
    }
}
