/*
 * Tests the Revit add-in against the Revit types: the ribbon Plugin builds, the code summary
 * schedule, the place-annotation notification handler, and ids kept in extensible storage. It also
 * covers relaunching the companion App and inserting code elements through an external event. Each
 * test gets a new document and a host whose engagement client is aimed at the fixture server.
 * Points to pick are queued on the document's PickedPoints before the code asks for them. Dispose
 * clears State.ActiveDocument, which one test sets, and stops the process-wide host.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Domain;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Repositories;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using ContentBase = MiteRix.Core.Shared.Domain.ContentBase;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Revit;
using MiteRix.Revit.NotificationHandlers;
using MiteRix.Revit.Repos;
using MiteRix.Revit.Services;
using MiteRix.Revit.Shared.DropHandlers;
using MiteRix.Revit.Shared.ExternalEventHandlers;
using MiteRix.Revit.Shared.Inserters;
using MiteRix.Revit.Shared.Services;
using MiteRix.Tests.ToolsPlatform;
using Newtonsoft.Json;
using Xunit;

namespace MiteRix.Tests.Revit;

/// <summary>
/// The Revit add-in's model work on the Revit stand-in. The host gets RevitHostHelper's
/// registrations that these paths use (the helper itself names the WPF views, which don't load here).
/// </summary>
public class RevitAddInTests : IClassFixture<ToolsPlatformServer>, IDisposable
{
    private readonly Document _doc = new("C:/Models/Library.rvt");

    /// <summary>
    /// Only the engagement URL is set, because the engagement client is the one HTTP client
    /// registered here.
    /// </summary>
    public RevitAddInTests(ToolsPlatformServer server) => TestHost.Start(AddServices, ("toolsEngagementApiURL", $"{server.BaseUrl}/"));

    private static void AddServices(HostBuilderContext context, IServiceCollection services)
    {
        services.AddObservabilityContext();
        services.AddEngagementTelemetry(context.Configuration);
        services.AddScoped<IActiveUser, ActiveUser>();
        services.AddScoped<IUserRepository, SQLiteUsersRepository>();
        services.AddScoped<IStateService, StateService>();
        services.AddHttpClient<IToolsPlatformEngagementAPIClient, ToolsPlatformEngagementAPIClient>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(context.Configuration["toolsEngagementApiURL"]!));
        services.AddScoped<IObservabilityService, EngagementObservabilityService>();
        services.AddScoped<INotificationRepository, SQLiteNotificationsRepository>();
        services.AddScoped<INotificationService, NotificationService>();
        // The drop handler, event handler and ExternalEvent are singletons. The scoped inserter
        // takes those same instances, so what it raises is run by that one event's handler.
        services.AddSingleton(sp => new MiteRixDropHandler(sp.GetRequiredService<ILogger<MiteRixDropHandler>>(), sp.GetRequiredService<IStateService>()));
        services.AddSingleton(sp => new InsertDocumentExternalEventHandler(sp.GetRequiredService<MiteRixDropHandler>()));
        // ExternalEvent.Create ties the event to the handler. A raised event runs when the
        // application next idles, which the idle-tick test drives with app.Idle().
        services.AddSingleton(sp => ExternalEvent.Create(sp.GetRequiredService<InsertDocumentExternalEventHandler>()));
        services.AddScoped<IDocumentInserter>(sp => new RevitDocumentInserter(sp.GetRequiredService<ExternalEvent>(), sp.GetRequiredService<MiteRixDropHandler>()));
    }

    public void Dispose()
    {
        // State is static, so an active document set by one test would otherwise carry over to the
        // next.
        State.ActiveDocument = null;
        AppHostProvider.Stop();
    }

    private List<TextNote> TextNotes() => new FilteredElementCollector(_doc).OfType<TextNote>().ToList();

    [Fact]
    public void CreateUIMakesOneButtonPerCommandAndSetButtonsSwitchesTheSignInOnes()
    {
        var app = new UIControlledApplication();
        // CreateUI gets a fresh application, so the only panel found is the one it adds.
        new Plugin().CreateUI(app);

        var panel = Assert.Single(app.GetRibbonPanels("Contoso Standards Board"));
        var buttons = panel.GetItems().Cast<PushButton>().ToList();
        var commands = typeof(Plugin).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IExternalCommand).IsAssignableFrom(t));
        // Compares the sorted full names of every concrete IExternalCommand in the plug-in
        // assembly with the buttons' class names. So each command has exactly one button, and no
        // button names anything else.
        Assert.Equal(commands.Select(t => t.FullName).Order(), buttons.Select(b => b.ClassName).Order());
        // Before any sign-in, the auth button reads Login.
        Assert.Equal("Login", State.AuthButton.ItemText);
        Assert.Contains(State.SyncScheduleButton, buttons);

        State.SetButtons(true);
        Assert.Equal("Logout", State.AuthButton.ItemText);
        Assert.True(State.CodesLibraryButton.Enabled && State.ProjectInfoButton.Enabled && State.AttachmentBrowserButton.Enabled && State.SyncScheduleButton.Enabled);

        State.SetButtons(false);
        Assert.Equal("Login", State.AuthButton.ItemText);
        Assert.False(State.CodesLibraryButton.Enabled || State.ProjectInfoButton.Enabled || State.AttachmentBrowserButton.Enabled || State.SyncScheduleButton.Enabled);
    }

    [Fact]
    public void TheCodeSummaryScheduleIsWrittenFromTheProjectAndRewrittenOnTheNextSave()
    {
        // Writes inside its own transaction and then reads the single schedule back: its name, the
        // two column headings, and each row as "key|comments".
        List<string> Write(Project project)
        {
            using var t = new Transaction(_doc);
            t.Start("Saving Project Info");
            ScheduleService.WriteCodeSummaryAsSchedule(_doc, project, "Building Code Summary");
            t.Commit();

            // Single also shows that later writes reuse the schedule instead of adding another.
            var schedule = Assert.Single(new FilteredElementCollector(_doc).OfType<ViewSchedule>());
            Assert.Equal("Building Code Summary", schedule.Name);
            Assert.Equal("Discipline|Code", schedule.Definition.GetField(0).ColumnHeading + "|" + schedule.Definition.GetField(1).ColumnHeading);
            return new FilteredElementCollector(_doc, schedule.Id)
                .Select(row => row.GetParameters("Key Name")[0].AsString() + "|" + row.GetParameters("Comments")[0].AsString()).ToList();
        }

        // The dictionary lists FIRE first, yet the rows come back BLDG then FIRE.
        var first = Write(new Project { Name = "Library", CodeSet = new Dictionary<string, Title>
        {
            ["FIRE"] = new() { Name = "Fire Code", Order = 2 },
            ["BLDG"] = new() { Name = "Building Code", Order = 1 },
        } });
        Assert.Equal(new[] { "BLDG|Building Code", "FIRE|Fire Code" }, first);

        // Only PLMB is in the second write, and the earlier rows are gone, so each write replaces
        // the schedule's rows.
        var second = Write(new Project { Name = "Library", CodeSet = new Dictionary<string, Title> { ["PLMB"] = new() { Name = "Plumbing Code", Order = 1 } } });
        Assert.Equal(new[] { "PLMB|Plumbing Code" }, second);

        // With the headings hidden, the clearing keeps a key row of the last write.
        new FilteredElementCollector(_doc).OfType<ViewSchedule>().Single().Definition.ShowHeaders = false;
        var third = Write(new Project { Name = "Library", CodeSet = new Dictionary<string, Title> { ["FIRE"] = new() { Name = "Fire Code", Order = 1 } } });
        Assert.Equal(new[] { "FIRE|Fire Code" }, third);
    }

    [Fact]
    public void AQueuedPlaceAnnotationBecomesATextNoteAndACancelledOneEndsQuietly()
    {
        var notifications = AppHostProvider.GetService<INotificationService>()!;
        var logger = AppHostProvider.GetService<ILogger<RevitAddInTests>>()!;
        // Queues a PlaceAnnotation for Revit whose JSON body carries the text, and returns its id.
        string Queue(string text) => notifications.SendNotification(NotificationMessageType.PlaceAnnotation, NotificationPartyType.Revit,
            NotificationPartyType.App, JsonConvert.SerializeObject(new ContentBase { FormattedContent = text }), "default_user").Id!;
        // Builds a handler for the one queued notification with the given id and runs it on the
        // test document.
        void Handle(string id) => new PlaceAnnotationNotificationHandler(_doc,
            notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued).Single(n => n.Id == id),
            notifications, logger).Handle();
        var placed = Queue("903.2 Automatic sprinkler systems");
        var cancelled = Queue("907.2 Fire alarm systems");

        // Only one point is queued. The first handler takes it, and the second finds none, which
        // acts as a cancelled pick.
        _doc.PickedPoints.Enqueue(new XYZ(3, 4, 0));
        Handle(placed);
        Handle(cancelled); // no point is picked: the user cancels

        var note = Assert.Single(TextNotes());
        Assert.Equal("903.2 Automatic sprinkler systems", note.Text);
        Assert.Equal(new XYZ(3, 4, 0), note.Coord);
        // The note belongs to the document's active view.
        Assert.Equal(_doc.ActiveView.Id, note.OwnerViewId);
        // Esc ends the pick: nothing is placed, and the notification is handled without an error.
        Assert.Equal(new[] { placed, cancelled }.Order(), notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Succeeded).Select(n => n.Id).Order());
        Assert.Empty(notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued));
    }

    [Fact]
    public void AModelGetsAFileIdOnceAndKeepsItInExtensibleStorage()
    {
        // The first call creates a guid, stores it, and returns it. The second call returns that
        // same stored id.
        var fileId = new AttachmentService(_doc).AttachFile();

        Assert.True(Guid.TryParse(fileId, out _));
        Assert.Equal(fileId, new AttachmentService(_doc).AttachFile());
        Assert.Equal(fileId, new AttachmentExtensibleStorageRepo(_doc).GetAttachedFileId());
        // SetProjectData runs inside a transaction the test opens, and the stored project is then
        // read back by its id.
        using (var t = new Transaction(_doc, "Saving Project Info"))
        {
            t.Start();
            new ProjectExtensibleStorageRepo(_doc).SetProjectData(new Project { Id = "p-100" });
            t.Commit();
        }
        Assert.Equal("p-100", new ProjectExtensibleStorageRepo(_doc).GetProjectData()!.Id);

        // A read-only document gets no file id: AttachFile returns null.
        Assert.Null(new AttachmentService(new Document("C:/Models/Shared.rvt") { IsReadOnly = true }).AttachFile());
        // A document that already has a transaction open also gets null from AttachFile.
        var busy = new Document("C:/Models/Busy.rvt");
        using var open = new Transaction(busy, "Another command");
        open.Start();
        Assert.Null(new AttachmentService(busy).AttachFile());
    }

    [Fact]
    public void ReopeningAWindowWhoseAppHasExitedStartsTheAppAgain() => TestHost.AnExitedAppIsStartedAgain(State.LaunchProcess);

    [Fact]
    public void AnInsertedCodeElementBecomesATextNoteOnTheNextIdleTickOnlyWhenSignedIn()
    {
        var app = new UIControlledApplication();
        // The document is opened in the app and set as State.ActiveDocument before anything is
        // inserted.
        app.OpenDocument(_doc);
        State.ActiveDocument = _doc;
        var inserter = AppHostProvider.GetService<IDocumentInserter>()!;
        var element = new CodeElement
        {
            Title = "903.2",
            Content = new CodeSearchResultContent { Content = "plain", HighlightedContent = "Sprinklers required", Link = "https://codes.test/903" }
        };
        // One point is queued. The signed-out insert leaves it in place, so the signed-in insert
        // still finds it.
        _doc.PickedPoints.Enqueue(new XYZ(1, 2, 0));

        // Signed out: the insert is dropped, and idling places nothing.
        inserter.InsertDocument(element);
        app.Idle();
        Assert.Empty(TextNotes());

        var user = AppHostProvider.GetService<IStateService>()!.ActiveUser;
        user.Token = "token";
        user.ExpiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
        // Signed in: InsertDocument only raises the event, so no note exists until app.Idle runs
        // the handler.
        inserter.InsertDocument(element);
        Assert.Empty(TextNotes());
        app.Idle();

        var note = Assert.Single(TextNotes());
        // The note joins the highlighted text and the link with a newline. The plain Content value
        // is not used.
        Assert.Equal("Sprinklers required\nhttps://codes.test/903", note.Text);
        Assert.Equal(new XYZ(1, 2, 0), note.Coord);
    }
}
