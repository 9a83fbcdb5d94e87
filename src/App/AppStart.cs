using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MiteRix.App.Server;
using MiteRix.Core.Domain;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Services.Contracts;
using Newtonsoft.Json;
using static MiteRix.Core.Constants;

namespace MiteRix.App;

/// <summary>
/// The part of the App's start that needs no window: which services each argument gets, and the
/// jobs that run without one.
/// </summary>
public static class AppStart
{
    /// <summary>
    /// The plug-ins pass the mode word first, then its value; a value with spaces comes in several words.
    /// </summary>
    public static (string Mode, string Value) ReadArgument(string[] args)
        => (args.FirstOrDefault() ?? string.Empty, string.Join(" ", args.Skip(1)));

    public static Action<HostBuilderContext, IServiceCollection>? ServicesFor(string mode) => mode switch
    {
        AppArguments.LOGIN => SYTAREXAppHostHelper.AddLoginServices,
        AppArguments.ABOUT => SYTAREXAppHostHelper.AddAboutServices,
        AppArguments.PROJECT_SELECTOR => SYTAREXAppHostHelper.AddProjectSelectorServices,
        AppArguments.SYNC_SCHEDULE => SYTAREXAppHostHelper.AddSyncScheduleServices,
        AppArguments.SEARCH_TREE => SYTAREXAppHostHelper.AddContentServices,
        AppArguments.ATTACHMENT_BROWSER => SYTAREXAppHostHelper.AddMockDockablePaneService,
        _ => null
    };

    public static Task<string?> SignInAsync() => AppHostProvider.GetService<AuthServer>()!.SignInAsync();

    /// <summary>
    /// Queues the project linked to the file for Revit, which writes its code summary schedule;
    /// a file with no project queues nothing.
    /// </summary>
    public static async Task<Notification?> QueueScheduleSyncAsync(string fileId)
    {
        var projects = AppHostProvider.GetService<IToolsPlatformProjectsAPIClient>()!;
        var attachment = await projects.GetAttachmentByFileIdAsync(fileId);
        if (string.IsNullOrEmpty(attachment?.ProjectId))
            return null;

        var project = await projects.GetProjectAsync(attachment.ProjectId);
        return AppHostProvider.GetService<INotificationService>()!.SendNotification(NotificationMessageType.ProjectSaved,
            NotificationPartyType.Revit, NotificationPartyType.App, JsonConvert.SerializeObject(project),
            AppHostProvider.GetService<IStateService>()!.ActiveUser.SytarexUserId);
    }
}
