/*
 * Runs the App's windowless startup paths end to end. Each test turns an argument into a mode with
 * AppStart.ReadArgument and starts the shared host with that mode's services, with every
 * ToolsPlatform URL aimed at the fixture server. It then calls the AppStart entry point that the
 * argument selects. The host is process-wide, so Dispose stops it after each test, and the next
 * Start builds a fresh one on its own database file. The sign-in tests choose which browser opener
 * runs by putting a folder first on PATH.
 */
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MiteRix.App;
using MiteRix.Core;
using MiteRix.Core.Domain;
using MiteRix.Core.Providers;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Tests.ToolsPlatform;
using Newtonsoft.Json;
using Xunit;
using static MiteRix.Core.Constants;

namespace MiteRix.Tests.App;

/// <summary>
/// The App's jobs that need no window, started as the App starts them for each argument, against
/// the ToolsPlatform stand-in.
/// </summary>
public class AppStartTests : IClassFixture<ToolsPlatformServer>, IDisposable
{
    private readonly ToolsPlatformServer _server;
    /// <summary>
    /// Five levels above the test output folder. The login test treats this as the repository root
    /// when it looks for the stubs/Browser folder.
    /// </summary>
    private static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

    public AppStartTests(ToolsPlatformServer server) => _server = server;

    public void Dispose() => AppHostProvider.Stop();

    private void Start(string argument)
    {
        // The second value ReadArgument returns is discarded. Tests that need a file id pass it to
        // the AppStart call themselves.
        var (mode, _) = AppStart.ReadArgument(argument.Split(' '));
        // The overrides make the auth, projects and engagement clients reach the fixture server.
        // authURL is also the page the tests below request by hand.
        TestHost.Start(AppStart.ServicesFor(mode)!, ("authURL", $"{_server.BaseUrl}/auth/authorize"),
            ("toolsAuthApiURL", $"{_server.BaseUrl}/auth/"), ("toolsProjectsApiURL", $"{_server.BaseUrl}/"),
            ("toolsEngagementApiURL", $"{_server.BaseUrl}/"));
    }

    private static User UsersRow() => AppHostProvider.GetService<IUserRepository>()!.GetById(DEFAULT_ACTIVE_USER);

    /// <summary>
    /// Prepends the folder with a ':' separator, the Unix PATH form, so an opener placed there,
    /// such as the xdg-open written below, is found first. PATH is not put back afterwards.
    /// </summary>
    private static void UseBrowser(string folder)
        => Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));

    [Fact]
    public async Task LoginStoresTheTokenInTheUsersRow()
    {
        UseBrowser(Path.Combine(RepoRoot, "stubs", "Browser"));
        Start(AppArguments.LOGIN);

        // SignInAsync runs the whole flow through the opener in stubs/Browser. The token it
        // returns must equal the one saved in the default user's row.
        var token = await AppStart.SignInAsync();

        Assert.False(string.IsNullOrEmpty(token));
        Assert.Equal(token, UsersRow().Token);
        Assert.False(string.IsNullOrEmpty(UsersRow().SytarexUserId));
        Assert.Equal(AuthState.AUTHORIZED, AppHostProvider.GetService<IActiveUser>()!.AuthState);
    }

    [Fact]
    public async Task LoginRefusesACallbackWithAnotherState()
    {
        // A browser that opens nothing; the callback below comes with a state of its own.
        var silent = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "silent-browser")).FullName;
        // The script only exits, so no browser visits the authorize page, and the sign-in started
        // below keeps waiting for a callback.
        File.WriteAllText(Path.Combine(silent, "xdg-open"), "#!/bin/sh\nexit 0\n");
        File.SetUnixFileMode(Path.Combine(silent, "xdg-open"), (UnixFileMode)0x1ED);
        UseBrowser(silent);
        Start(AppArguments.LOGIN);

        // Not awaited yet: the sign-in has to be listening before the hand-made callback arrives.
        var signIn = AppStart.SignInAsync();
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // Asks for the authorize page the way a browser would, but with state=forged instead of
        // the state SignInAsync generated. Redirects are off so the Location it answers with can
        // be followed by hand.
        var page = await browser.GetAsync($"{_server.BaseUrl}/auth/authorize?redirect_uri={HttpUtility.UrlEncode("http://localhost:10000/")}&client_id=miterix-addin&response_type=code&state=forged");
        var callback = await browser.GetAsync(page.Headers.Location);

        // The listener answers the mismatched state with 500. SignInAsync then completes with
        // null, and the user's token stays empty.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, callback.StatusCode);
        Assert.Null(await signIn);
        Assert.Equal(string.Empty, UsersRow().Token);
    }

    [Fact]
    public async Task SyncScheduleQueuesTheLinkedProjectForRevitOnce()
    {
        // The file id in the argument only helps select the schedule-sync mode; Start does not use
        // it.
        Start($"{AppArguments.SYNC_SCHEDULE} file-1");
        var config = AppHostProvider.GetService<IConfiguration>()!;
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // Gets a code from the server's authorize page using the host's own settings. The next
        // line trades it for a token and sets it on the active user, so the projects client makes
        // authorized calls.
        var page = await browser.GetAsync($"{config["authURL"]}?redirect_uri={HttpUtility.UrlEncode(config["redirectURI"])}&client_id={config["clientId"]}&response_type=code&state=s");
        var code = HttpUtility.ParseQueryString(page.Headers.Location!.Query)["code"];
        AppHostProvider.GetService<IActiveUser>()!.Token = (await AppHostProvider.GetService<IToolsPlatformAuthAPIClient>()!.SendCodeForTokenAsync(code)).AuthInfo.AccessToken;
        var projects = AppHostProvider.GetService<IToolsPlatformProjectsAPIClient>()!;
        var fileId = Guid.NewGuid().ToString();
        // Links a fresh file id to project p-100 on the server. Only this id should lead to a
        // notification.
        await projects.CreateAttachmentAsync("p-100", fileId);
        var notifications = AppHostProvider.GetService<INotificationService>()!;

        // An id with no attachment returns null and queues nothing for Revit.
        Assert.Null(await AppStart.QueueScheduleSyncAsync(Guid.NewGuid().ToString()));
        Assert.Empty(notifications.GetNotificationsByRecipient(NotificationPartyType.Revit));

        await AppStart.QueueScheduleSyncAsync(fileId);
        // Single proves the linked project is queued exactly once, as a ProjectSaved message whose
        // JSON body deserializes to that project.
        var queued = Assert.Single(notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued));
        Assert.Equal(NotificationMessageType.ProjectSaved, queued.MessageType);
        Assert.Equal("p-100", JsonConvert.DeserializeObject<Project>(queued.Body)!.Id);
    }
}
