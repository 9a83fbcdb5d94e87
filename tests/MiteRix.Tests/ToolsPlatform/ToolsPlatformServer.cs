/*
 * Starts the built ToolsPlatform server as a child dotnet process on a free loopback port, for a
 * test class to share as a class fixture. The constructor picks the port, derives the DLL path
 * from the test output directory, launches the process and blocks until /manifest.json answers.
 * Dispose kills the process and waits for it to exit.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MiteRix.Tests.ToolsPlatform;

/// <summary>
/// Runs the built ToolsPlatform stand-in (stubs/ToolsPlatform) on a free loopback port for the test class.
/// </summary>
public sealed class ToolsPlatformServer : IDisposable
{
    private readonly Process _process;
    public string BaseUrl { get; }

    public ToolsPlatformServer()
    {
        // Binding port 0 lets the OS pick a free port. The listener is stopped at once so the
        // child process can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";

        // tests/MiteRix.Tests/bin/<Configuration>/<tfm>/ -> stubs/ToolsPlatform/bin/<Configuration>/net8.0/
        var testBin = new DirectoryInfo(AppContext.BaseDirectory);
        // Five parents up from the test bin/<Configuration>/<tfm> directory is the repository
        // root. The configuration name is reused below, so the server must be built in the same
        // configuration.
        var root = testBin.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var dll = Path.Combine(root, "stubs", "ToolsPlatform", "bin", testBin.Parent.Name, "net8.0", "ToolsPlatform.dll");
        // Uses DOTNET_HOST_PATH when set, so the same dotnet host that runs the tests runs the
        // server; otherwise dotnet is found on PATH.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            ArgumentList = { dll, "--port", port.ToString() },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        _process = Process.Start(start)!;
        // Reading both redirected streams asynchronously keeps the pipes drained, so the child
        // never blocks on a full output buffer.
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var http = new HttpClient();
        for (var tries = 0; ; tries++)
        {
            try
            {
                http.GetAsync($"{BaseUrl}/manifest.json").GetAwaiter().GetResult().EnsureSuccessStatusCode();
                return;
            }
            catch (HttpRequestException) when (tries < 100 && !_process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose()
    {
        // Waiting for exit after Kill ensures the process is gone before its handle is released.
        _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}
