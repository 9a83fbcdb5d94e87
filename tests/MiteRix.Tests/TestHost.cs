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

    public delegate void LaunchProcess(ref System.Diagnostics.Process process, string appArgument);

    /// <summary>
    /// A plug-in's LaunchProcess, handed the companion App process it holds after the window closed,
    /// starts the App again. The App in the CommonApp folder is a script that waits a while.
    /// </summary>
    public static void AnExitedAppIsStartedAgain(LaunchProcess launch)
    {
        var app = Path.Combine(ResourcePathProvider.GetCommonResourcesPath(), "MiteRix.App.exe");
        File.WriteAllText(app, "#!/bin/sh\nsleep 5\n");
        File.SetUnixFileMode(app, (UnixFileMode)0x1ED);
        var process = System.Diagnostics.Process.Start(app)!;
        process.Kill();
        process.WaitForExit();
        var exitedId = process.Id;

        launch(ref process, "ABOUT");

        Xunit.Assert.NotEqual(exitedId, process.Id);
        Xunit.Assert.False(process.HasExited);
        process.Kill();
    }
}
