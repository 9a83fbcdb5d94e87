/*
 * Runs the desktop App for one plug-in request. log4net starts first, and the first argument picks
 * a service set, which the generic host starts with. The mode then either runs a one-shot job and
 * exits, or shows a window whose closing exits. Every exit path goes through Shutdown, so OnExit
 * stops the host.
 */
using System.Reflection;
using System.Windows;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.UIComponents.Controls.ProjectSelector;
using MiteRix.UIComponents.Views.About;
using MiteRix.UIComponents.Views.MockDockablePane;
using MiteRix.UIComponents.Views.SearchTree;
using static MiteRix.Core.Constants;

namespace MiteRix.App;

/// <summary>
/// Starts the host for the argument the plug-in passed, then shows its window or runs its job.
/// </summary>
public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Logging is set up before anything else, so even an unknown argument below is written to
        // the log.
        AddInBootstrap.InitializeEarly(Assembly.GetExecutingAssembly(), LOG4NET_APP_CONFIG_PATH, "app");
        var log = AddInBootstrap.GetLogger(typeof(App));
        // For example, the arguments {mode, "a", "b"} give that mode and the value "a b". No
        // arguments give an empty mode, which has no services.
        var (mode, value) = AppStart.ReadArgument(e.Args);
        var services = AppStart.ServicesFor(mode);
        if (services == null)
        {
            log.Error($"Unknown argument '{mode}'");
            Shutdown();
            return;
        }

        // Because OnStartup is async void, failures of the host start or of an awaited job are
        // caught here, logged with the mode and ended with Shutdown.
        try
        {
            AppHostProvider.Start(services, mode);
            switch (mode)
            {
                case AppArguments.LOGIN:
                    await AppStart.SignInAsync();
                    Shutdown();
                    break;
                case AppArguments.SYNC_SCHEDULE:
                    await AppStart.QueueScheduleSyncAsync(value);
                    Shutdown();
                    break;
                case AppArguments.ABOUT:
                    Show(AppHostProvider.GetService<AboutWindow>()!);
                    break;
                case AppArguments.PROJECT_SELECTOR:
                    // The file id goes both into the shared state, which the selector's controller
                    // reads when linking, and into the selector's view model.
                    AppHostProvider.GetService<IStateService>()!.ActiveFileId = value;
                    var selector = AppHostProvider.GetService<ProjectSelector>()!;
                    selector.ViewModel.ActiveFileId = value;
                    Show(new Window { Title = "Project Selector", Content = selector, SizeToContent = SizeToContent.WidthAndHeight });
                    break;
                case AppArguments.SEARCH_TREE:
                    Show(AppHostProvider.GetService<SearchTreeWindow>()!);
                    break;
                case AppArguments.ATTACHMENT_BROWSER:
                    AppHostProvider.GetService<IStateService>()!.ActiveFileId = value;
                    Show(AppHostProvider.GetService<MockDockablePaneWindow>()!);
                    break;
            }
        }
        catch (Exception ex)
        {
            log.Error($"{mode} failed", ex);
            Shutdown();
        }
    }

    private void Show(Window window)
    {
        // Closing the one window ends the App, and OnExit then stops the host.
        window.Closed += (_, _) => Shutdown();
        window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        AppHostProvider.Stop();
        base.OnExit(e);
    }
}
