/*
 * Exercises the AutoCAD plug-in's drawing work: inserting text at picked points, keeping a file id
 * in the drawing, building the code review table, ribbon buttons, and relaunching the companion
 * App. Each test gets a new document and a freshly started host whose auth and projects clients
 * are aimed at the fixture server. Points the code will ask the user to pick are queued on the
 * editor's PickedPoints beforehand. Results are read back from the entities on the current layout,
 * and Dispose stops the process-wide host.
 */
using System.Web;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Windows;
using MiteRix.Autocad;
using MiteRix.Autocad.Repos;
using MiteRix.Autocad.Services;
using MiteRix.Autocad.Shared.Inserters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MiteRix.Core.Domain;
using MiteRix.Core.Providers;
using MiteRix.Core.Repositories;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.RequestHandlers;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Tests.ToolsPlatform;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace MiteRix.Tests.Autocad;

/// <summary>
/// The AutoCAD plug-in's drawing work on the AutoCAD stand-in, against the ToolsPlatform stand-in. The
/// host gets AutocadHostHelper's registrations that these paths use (the helper itself names the WPF
/// views, which don't load here).
/// </summary>
public class AutocadPluginTests : IClassFixture<ToolsPlatformServer>, IDisposable
{
    private readonly ToolsPlatformServer _server;
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test works on its own drawing.
    /// </summary>
    private readonly Document _doc = Application.DocumentManager.Add("Drawing1.dwg");

    public AutocadPluginTests(ToolsPlatformServer server)
    {
        _server = server;
        // Stops any earlier host and starts one with only the registrations below. No engagement
        // client is registered, so only the auth and projects URLs are set.
        TestHost.Start(AddServices, ("toolsAuthApiURL", $"{server.BaseUrl}/auth/"), ("toolsProjectsApiURL", $"{server.BaseUrl}/"));
    }

    private static void AddServices(HostBuilderContext context, IServiceCollection services)
    {
        var config = context.Configuration;
        services.AddScoped<IActiveUser, ActiveUser>();
        services.AddScoped<IUserRepository, SQLiteUsersRepository>();
        services.AddScoped<IStateService, StateService>();
        // The lambda reads the configured URL when the client is built, so the override passed to
        // TestHost.Start is used.
        services.AddHttpClient<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>(c => c.BaseAddress = new Uri(config["toolsAuthApiURL"]));
        // Transient, as the HTTP client factory requires for a message handler, since it builds a
        // new handler pipeline for each client lifetime.
        services.AddTransient<ToolsPlatformRequestHandler>();
        // Only projects calls pass through ToolsPlatformRequestHandler; auth calls go out without
        // it.
        services.AddHttpClient<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>(c => c.BaseAddress = new Uri(config["toolsProjectsApiURL"]))
            .AddHttpMessageHandler<ToolsPlatformRequestHandler>();
        services.AddScoped<IDocumentInserter, AutocadDocumentInserter>();
    }

    public void Dispose() => AppHostProvider.Stop();

    /// <summary>The entities on the drawing's current layout.</summary>
    private List<DBObject> CurrentLayoutEntities()
    {
        // The transaction is never committed, which is enough for read-only access.
        using var tr = _doc.Database.TransactionManager.StartTransaction();
        var lm = LayoutManager.Current;
        // Finds the current layout by name to get its block table record, whose object ids are the
        // entities drawn on that layout.
        var layout = (Layout)tr.GetObject(lm.GetLayoutId(lm.CurrentLayout), OpenMode.ForRead);
        return ((BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead))
            .Select(id => tr.GetObject(id, OpenMode.ForRead)).ToList();
    }

    [Fact]
    public void InsertingACodeElementPlacesItsTextAsMTextAtThePickedPointOnASheet()
    {
        // The first picked point becomes the MText location. The second sets the width, 5 - 1 = 4,
        // as the asserts below check.
        _doc.Editor.PickedPoints.Enqueue(new Point3d(1, 10, 0));
        _doc.Editor.PickedPoints.Enqueue(new Point3d(5, 8, 0));
        var element = new CodeElement
        {
            Title = "903.2",
            Content = new CodeSearchResultContent { Content = "plain", HighlightedContent = "Sprinklers required", Link = "https://codes.test/903" }
        };

        AppHostProvider.GetService<IDocumentInserter>()!.InsertDocument(element);

        // After insertion the current layout is Sheet1, so the text has gone onto a sheet.
        Assert.Equal("Sheet1", LayoutManager.Current.CurrentLayout);
        var mtext = Assert.IsType<MText>(Assert.Single(CurrentLayoutEntities()));
        Assert.Equal(new Point3d(1, 10, 0), mtext.Location);
        Assert.Equal(4, mtext.Width);
        // Contents joins the highlighted text and the link with \P, the MText paragraph break. The
        // plain Content value does not appear.
        Assert.Equal("Sprinklers required\\Phttps://codes.test/903", mtext.Contents);
        Assert.Equal("\nCode element inserted.\n", _doc.Editor.Messages.Last());
    }

    [Fact]
    public void TheDrawingKeepsItsFileIdUntilItIsDeleted()
    {
        // Each call uses its own repo over the same database, so the id is read from the drawing
        // rather than held by a repo instance. The second set replaces the first.
        new AttachmentDictionaryRepo(_doc.Database).SetAttachedFileId("file-1");
        new AttachmentDictionaryRepo(_doc.Database).SetAttachedFileId("file-2");
        var repo = new AttachmentDictionaryRepo(_doc.Database);
        Assert.Equal("file-2", repo.GetAttachedFileId());

        // After deletion the getter returns null, not an empty string.
        repo.DeleteAttachedFileId();
        Assert.Null(repo.GetAttachedFileId());
    }

    [Fact]
    public async Task CodeReviewTableIsBuiltFromTheProjectIntoThePickedRectangle()
    {
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // No state is sent here. The code in the redirect's query is exchanged for a token so that
        // GetProjectAsync is authorized.
        var page = await browser.GetAsync($"{_server.BaseUrl}/auth/authorize?redirect_uri=http://localhost:10000/&client_id=miterix-addin&response_type=code");
        var code = HttpUtility.ParseQueryString(page.Headers.Location!.Query)["code"];
        AppHostProvider.GetService<IActiveUser>()!.Token =
            (await AppHostProvider.GetService<IToolsPlatformAuthAPIClient>()!.SendCodeForTokenAsync(code)).AuthInfo.AccessToken;
        var project = await AppHostProvider.GetService<IToolsPlatformProjectsAPIClient>()!.GetProjectAsync("p-100");

        // The two corners, (0,20) and (15,5), give a 15 by 15 rectangle. The columns and rows must
        // fill it exactly, as the sums below check to six decimal places.
        ProjectCodeTableInserter.InsertCodeReviewTable(_doc, new CodeReviewTablePlacement(new Point3d(0, 20, 0), new Point3d(15, 5, 0)), project);

        var table = Assert.IsType<Table>(Assert.Single(CurrentLayoutEntities()));
        Assert.Equal(new Point3d(0, 20, 0), table.Position);
        Assert.Equal(15, table.Columns.Sum(c => c.Width), 6);
        Assert.Equal(15, table.Rows.Sum(r => r.Height), 6);
        // Each row is read as "first cell|second cell". Rows reading " |" are blank spacers
        // between sections.
        var cells = Enumerable.Range(0, table.Rows.Count).Select(r => table.Cells[r, 0].TextString + "|" + table.Cells[r, 1].TextString).ToList();
        Assert.Equal(new[] { "CODE REVIEW|", " |", "PROJECT NAME AND LOCATION|", "NAME:|Riverside Library", "ADDRESS:|12 River Rd",
            "JURISDICTION:|Springfield", " |", "PROJECT DESCRIPTION:|", "Two-storey public library|", " |", "APPLICABLE CODES|",
            "BUILDING:|Building Code", "FIRE:|Fire Code" }, cells);

        // Corners with the same x give a zero-width rectangle, which is refused with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => ProjectCodeTableInserter.InsertCodeReviewTable(
            _doc, new CodeReviewTablePlacement(new Point3d(3, 20, 0), new Point3d(3, 5, 0)), project));

        // A tall placement enlarges the text more than the columns: a long description still fits its row.
        project.Description = string.Join(" ", Enumerable.Repeat("sprinklers", 30));
        // This placement is 27.75 - 20 = 7.75 wide and 40 tall.
        ProjectCodeTableInserter.InsertCodeReviewTable(_doc, new CodeReviewTablePlacement(new Point3d(20, 40, 0), new Point3d(27.75, 0, 0)), project);
        var tall = CurrentLayoutEntities().OfType<Table>().Last();
        var row = Enumerable.Range(0, tall.Rows.Count).Single(r => tall.Cells[r, 0].TextString == project.Description);
        var textHeight = tall.Cells[row, 0].TextHeight;
        // Estimates how the description wraps: a character is taken as 0.48 text heights wide and
        // a line as 1.3 heights tall. The 329-character description, 30 words of 10 letters plus
        // 29 spaces, needs the rounded-up quotient of 329 by the characters that fit on a line.
        var charsPerLine = (int)(tall.Columns.Sum(c => c.Width) / (textHeight * 0.48));
        var lines = (project.Description.Length + charsPerLine - 1) / charsPerLine;
        Assert.True(tall.Rows[row].Height >= lines * textHeight * 1.3, $"{lines} lines of {textHeight} in a row of {tall.Rows[row].Height}");
    }

    [Fact]
    public void ARibbonButtonClickedWithNoDrawingOpenReturnsQuietly()
    {
        Application.DocumentManager.Close(_doc);
        // With the only document closed, the handler must return without throwing. There is no
        // assert, so any exception fails the test.
        new RibbonCommandHandler("MITERIX_ABOUT").Execute(null);
    }

    [Fact]
    public void ReopeningAWindowWhoseAppHasExitedStartsTheAppAgain() => TestHost.AnExitedAppIsStartedAgain(State.LaunchProcess);

    [Fact]
    public void RibbonButtonsNeedingSignInFollowTheSignInState()
    {
        // The buttons are assigned directly, without building the ribbon, so SetButtons can be
        // checked on its own.
        State.AuthButton = new RibbonButton();
        State.CodesLibraryButton = new RibbonButton();
        State.SyncScheduleButton = new RibbonButton();

        State.SetButtons(true);
        Assert.Equal("Logout", State.AuthButton.Text);
        Assert.True(State.CodesLibraryButton.IsEnabled && State.SyncScheduleButton.IsEnabled);

        State.SetButtons(false);
        Assert.Equal("Login", State.AuthButton.Text);
        Assert.False(State.CodesLibraryButton.IsEnabled || State.SyncScheduleButton.IsEnabled);
        // The sign-in button stays enabled when signed out, since it now offers Login.
        Assert.True(State.AuthButton.IsEnabled);
    }
}
