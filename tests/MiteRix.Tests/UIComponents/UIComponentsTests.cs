/*
 * Drives the Tools Panel view models through their real controllers and Core clients against the
 * ToolsPlatform server run by the class fixture. Each test gets a fresh host and is signed in
 * synchronously in the constructor. The constructor takes the code from the authorize redirect and
 * stores only the access token on the active user. The view models finish their loads
 * asynchronously, so assertions poll with Until instead of awaiting a result. A recording inserter
 * captures document insertion. Messages meant for the host application are read back as queued
 * notifications. Two tests build view models directly, without the container.
 */
using System.Collections.ObjectModel;
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MiteRix.App;
using MiteRix.Core.Domain;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.RequestHandlers;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Tests.ToolsPlatform;
using MiteRix.UIComponents.Controllers;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Controls;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Controls.ProjectSelector;
using MiteRix.UIComponents.Views.SearchTree;
using Newtonsoft.Json;
using Xunit;

namespace MiteRix.Tests.UIComponents;

/// <summary>
/// The Tools Panel and search tree view models over their real controllers and Core services, against
/// the ToolsPlatform stand-in, signed in as the seeded user.
/// </summary>
public class UIComponentsTests : IClassFixture<ToolsPlatformServer>, IDisposable
{
    /// <summary>
    /// Replaces the real inserter. It writes to a static field, so a test can read what was
    /// inserted without getting hold of the instance the view model received.
    /// </summary>
    private sealed class RecordingInserter : IDocumentInserter
    {
        public static CodeElement Inserted;
        public void InsertDocument(CodeElement commit) => Inserted = commit;
    }

    public UIComponentsTests(ToolsPlatformServer server)
    {
        // No authURL is configured; the constructor calls the authorize endpoint by its literal
        // path instead.
        TestHost.Start(AddServices, ("toolsAuthApiURL", $"{server.BaseUrl}/auth/"),
            ("toolsProjectsApiURL", $"{server.BaseUrl}/"), ("toolsContentApiURL", $"{server.BaseUrl}/content/"),
            ("toolsEngagementApiURL", $"{server.BaseUrl}/"));
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // Uses .Result because a constructor cannot await. The redirect is left unfollowed so its
        // Location query can be read; no state parameter is sent.
        var page = browser.GetAsync($"{server.BaseUrl}/auth/authorize?redirect_uri=http://localhost:10000/&client_id=miterix-addin&response_type=code").Result;
        var code = HttpUtility.ParseQueryString(page.Headers.Location!.Query)["code"];
        // Only the access token is stored; these tests never refresh the session.
        Get<IActiveUser>().Token = Get<IToolsPlatformAuthAPIClient>().SendCodeForTokenAsync(code).Result.AuthInfo.AccessToken;
    }

    public void Dispose() => AppHostProvider.Stop();

    // The App's own common and projects registrations, then the content client, controllers and view
    // models as AddMockDockablePaneService and AddContentServices register them (those also register
    // WPF controls, which don't load here).
    private static void AddServices(HostBuilderContext context, IServiceCollection services)
    {
        SYTAREXAppHostHelper.AddSyncScheduleServices(context, services);
        services.AddHttpClient<IToolsPlatformContentAPIClient, ToolsPlatformContentAPIClient>(c => c.BaseAddress = new Uri(context.Configuration["toolsContentApiURL"]))
            .AddHttpMessageHandler<ToolsPlatformRequestHandler>();
        services.AddScoped<IDocumentInserter, RecordingInserter>();
        services.AddScoped<IProjectSelectorController, ProjectSelectorController>();
        services.AddScoped<ProjectSelectorViewModel>();
        services.AddScoped<ICodeElementBrowserController, CodeElementBrowserController>();
        services.AddScoped<CodeElementBrowserViewModel>();
        services.AddScoped<ISearchTreeController, SearchTreeController>();
        services.AddScoped<SearchTreeWindowViewModel>();
    }

    private static T Get<T>() where T : class => AppHostProvider.GetService<T>()!;

    /// <summary>The view models learn of finished loads through events raised off the test's thread.</summary>
    private static async Task Until(Func<bool> condition)
    {
        // Polls every 50 ms for up to 200 tries, about 10 seconds. The final assert re-checks the
        // condition, so a timeout fails instead of passing silently.
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// Notifications addressed to the host application that are still queued, filtered to one
    /// message type.
    /// </summary>
    private static IList<Notification> QueuedForRevit(NotificationMessageType type) =>
        Get<INotificationService>().GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued)
            .Where(n => n.MessageType == type).ToList();

    [Fact]
    public async Task ProjectSelectorLinksTheFileThenUnlinksIt()
    {
        var fileId = Guid.NewGuid().ToString();
        Get<IStateService>().ActiveFileId = fileId;
        var vm = Get<ProjectSelectorViewModel>();
        Project changed = null;
        vm.ProjectChanged += p => changed = p;
        vm.ActiveFileId = fileId;
        // Waits for both loads: the two seeded projects, and the active-project lookup. That
        // lookup yields null because the new file has no attachment.
        await Until(() => vm.Projects.Result?.Count == 2 && vm.ActiveProject.IsSuccessfullyCompleted);
        Assert.Null(vm.ActiveProject.Result);

        vm.SelectedProject = vm.Projects.Result.Single(p => p.Id == "p-100");
        // Saving runs asynchronously. ProjectChanged fires with p-100, the attachment exists on
        // the server, and a ProjectSaved notification carries the project as JSON.
        vm.SetFileProjectCommand.Execute(null);
        await Until(() => changed?.Id == "p-100");
        var projects = Get<IToolsPlatformProjectsAPIClient>();
        Assert.Equal("p-100", (await projects.GetAttachmentByFileIdAsync(fileId)).ProjectId);
        var saved = Assert.Single(QueuedForRevit(NotificationMessageType.ProjectSaved));
        Assert.Equal("Riverside Library", JsonConvert.DeserializeObject<Project>(saved.Body).Name);

        // Unlinking removes the attachment and queues ProjectDeleted. It also raises
        // ProjectChanged with null, which resets the captured project.
        vm.UnlinkCommand.Execute(null);
        await Until(() => QueuedForRevit(NotificationMessageType.ProjectDeleted).Count == 1);
        Assert.Null(await projects.GetAttachmentByFileIdAsync(fileId));
        Assert.Null(changed);
    }

    /// <summary>Holds the selector's two loads, so a test decides which finishes first.</summary>
    private sealed class HeldLoads : IProjectSelectorController
    {
        public readonly TaskCompletionSource<ObservableCollection<Project>> List = new();
        public readonly TaskCompletionSource<Project> Active = new();
        public Task<ObservableCollection<Project>> GetProjectsAsync() => List.Task;
        public Task<Project> GetActiveProjectAsync(string activeFileId) => Active.Task;
        public Task<Project> SetActiveProjectAsync(Project project) => throw new NotSupportedException();
        public void CancelSelection() { }
        public void CreateProject() { }
        public Task UnlinkProject() => Task.CompletedTask;
        public void EmitNotification(Project project, NotificationMessageType type) { }
    }

    [Fact]
    public async Task ActiveProjectLoadedAfterTheListIsSelectedAsTheListsItem()
    {
        var loads = new HeldLoads();
        // Built directly over the held controller, without the container, so no server call is
        // involved.
        var vm = new ProjectSelectorViewModel(loads) { ActiveFileId = "f-1" };
        var listed = new Project { Id = "p-100" };
        loads.List.SetResult(new ObservableCollection<Project> { listed });
        await Until(() => vm.Projects.IsSuccessfullyCompleted);
        // The active project arrives as a separate instance with the same Id. Assert.Same then
        // requires the selection to be the list's own item, found by Id rather than by reference.
        loads.Active.SetResult(new Project { Id = "p-100" });
        await Until(() => vm.SelectedProject != null);
        Assert.Same(listed, vm.SelectedProject);
    }

    [Fact]
    public async Task CodeElementBrowserFiltersByDisciplineAndTextAndInsertsUppercased()
    {
        var vm = Get<CodeElementBrowserViewModel>();
        vm.ActiveProject = await Get<IToolsPlatformProjectsAPIClient>().GetProjectAsync("p-100");
        // The status message reports the loaded count and uses the singular for one element, as
        // checked below.
        await Until(() => vm.StatusMessage == "Loaded 3 code elements.");

        // The "Pending" filter leaves only ce-3, and the first filter option brings back all 3
        // elements.
        vm.SelectedFilter = vm.FilterOptions.Single(f => f.DisplayName == "Pending");
        await Until(() => vm.Elements.Result?.SingleOrDefault()?.Id == "ce-3");
        vm.SelectedFilter = vm.FilterOptions.First();
        await Until(() => vm.StatusMessage == "Loaded 3 code elements.");

        vm.SelectedDiscipline = CodeDiscipline.Fire;
        await Until(() => vm.StatusMessage == "Loaded 1 code element.");
        Assert.Equal("ce-1", vm.Elements.Result.Single().Id);

        // Discipline goes back to All before the text search, so only "corridor" narrows the list
        // to ce-3.
        vm.SelectedDiscipline = CodeDiscipline.All;
        vm.SearchText = "corridor";
        await Until(() => vm.Elements.Result?.SingleOrDefault()?.Id == "ce-3");

        // Uppercasing applies only to the copy handed to the inserter; the listed element keeps
        // its original casing.
        vm.IsUppercasePresentation = true;
        vm.InsertDocument(vm.Elements.Result.Single());
        Assert.StartsWith("CORRIDOR WALLS", ((CodeSearchResultContent)RecordingInserter.Inserted.Content).Content);
        Assert.StartsWith("Corridor walls", vm.Elements.Result.Single().Content);
    }

    [Fact]
    public void AutoTextBoxKeepsThePickedTitleAndTypedTextAcrossFocusChanges()
    {
        // Suggestions are the two titles filtered by prefix, and an empty term lists both.
        var vm = new SYTAREXAutoTextBoxViewModel(term => new[] { "Springfield", "Portown" }
            .Where(t => string.IsNullOrEmpty(term) || t.StartsWith(term)).Select(t => new AutoTextBoxItemViewModel { Title = t }).ToList(), "None");

        vm.SelectedItem = vm.Items.Single(i => i.Title == "Portown");
        // Entering and leaving edit mode after a pick keeps the picked title as the text.
        vm.IsEditing = true;
        vm.IsEditing = false;
        Assert.Equal("Portown", vm.SelectedText);

        // Typed text that matches no whole item is kept when editing ends, rather than being
        // replaced.
        vm.SelectedText = "Spring";
        vm.IsEditing = false;
        Assert.Equal("Spring", vm.SelectedText);
    }

    [Fact]
    public async Task FailedLoadSurfacesAsTheWrappersError()
    {
        var vm = Get<CodeElementBrowserViewModel>();
        var project = await Get<IToolsPlatformProjectsAPIClient>().GetProjectAsync("p-100");
        // Logging out before the project is set makes the load fail. The wrapper exposes the
        // exception message, and the status message prefixes that same text.
        Get<IActiveUser>().LogUserOut();
        vm.ActiveProject = project;
        await Until(() => vm.Elements.IsFaulted);
        Assert.Equal("User Needs to Login Again", vm.Elements.ErrorMessage);
        await Until(() => vm.StatusMessage == "Error loading code elements: User Needs to Login Again");
    }

    [Fact]
    public async Task SearchTreeLoadsChildrenAndQueuesPlaceAnnotation()
    {
        var vm = Get<SearchTreeWindowViewModel>();
        await Until(() => vm.TreeRoots.Result?.Count == 2);
        var fireCode = vm.TreeRoots.Result.Single(n => n.UniqueId == "fc-2024");
        // Expanding a node loads its children lazily. fc-2024 holds a single chapter, fc-ch9,
        // which in turn holds fc-903.
        fireCode.IsExpanded = true;
        await Until(() => fireCode.Children.FirstOrDefault()?.UniqueId == "fc-ch9");
        var chapter = fireCode.Children.Single();
        chapter.IsExpanded = true;
        await Until(() => chapter.Children.FirstOrDefault()?.UniqueId == "fc-903");

        vm.SearchText = "sprinkler";
        vm.SearchCommand.Execute(null);
        // A search replaces TreeRoots with the hits themselves; "sprinkler" yields only fc-903.
        await Until(() => vm.TreeRoots.Result?.SingleOrDefault()?.UniqueId == "fc-903");
        // Placing queues a PlaceAnnotation notification whose body is the node's content
        // serialized as ContentBase.
        vm.TreeRoots.Result.Single().PlaceCommand.Execute(null);
        var placed = Assert.Single(QueuedForRevit(NotificationMessageType.PlaceAnnotation));
        Assert.StartsWith("An automatic sprinkler", JsonConvert.DeserializeObject<ContentBase>(placed.Body).FormattedContent);
    }
}
