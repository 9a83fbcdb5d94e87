/*
 * Exercises the Core API clients over real HTTP against a ToolsPlatform server process that the
 * class fixture starts once and shares across the tests. xUnit builds a new instance for each
 * test, so each test starts its own app host. That host's configuration points every API base URL
 * at the server, and Dispose stops it. Most tests sign in first. They read a one-time code off the
 * authorize redirect, exchange it for a token and store the token on the active user. The token
 * tests show that later client calls depend on that stored token.
 */
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MiteRix.App;
using MiteRix.Core.Domain;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Providers;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Exceptions;
using MiteRix.Core.Shared.RequestHandlers;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using Newtonsoft.Json;
using Xunit;

namespace MiteRix.Tests.ToolsPlatform;

/// <summary>
/// The Core API clients, registered with their request handlers as the App registers them, against the
/// ToolsPlatform stand-in.
/// </summary>
public class ToolsPlatformClientTests : IClassFixture<ToolsPlatformServer>, IDisposable
{
    /// <summary>
    /// Kept so the test can read the server's /tracks log with a plain HttpClient, outside the
    /// app's own clients.
    /// </summary>
    private readonly ToolsPlatformServer _server;

    public ToolsPlatformClientTests(ToolsPlatformServer server)
    {
        _server = server;
        // The trailing slashes on the API base URLs matter. HttpClient resolves a relative request
        // path against the base address only up to its last slash, so "auth/" and "content/"
        // become prefixes for the clients' paths.
        TestHost.Start(AddServices,
            ("authURL", $"{server.BaseUrl}/auth/authorize"), ("toolsAuthApiURL", $"{server.BaseUrl}/auth/"),
            ("toolsProjectsApiURL", $"{server.BaseUrl}/"), ("toolsContentApiURL", $"{server.BaseUrl}/content/"),
            ("toolsEngagementApiURL", $"{server.BaseUrl}/"), ("manifestURL", $"{server.BaseUrl}/manifest.json"),
            ("timeStamp", "2026-01-01T00:00:00Z"));
    }

    /// <summary>
    /// Stops only this test's host; the server process belongs to the class fixture and outlives
    /// it.
    /// </summary>
    public void Dispose() => AppHostProvider.Stop();

    // The App's own registrations (common services, the auth and projects clients with their request
    // handlers); the content and update clients as AddContentServices and AddAboutServices register
    // them, since those two also register WPF windows, which don't load here.
    private static void AddServices(HostBuilderContext context, IServiceCollection services)
    {
        var config = context.Configuration;
        SYTAREXAppHostHelper.AddSyncScheduleServices(context, services);
        // This client gets ToolsPlatformRequestHandler in its pipeline, so its requests go through
        // the same handler as the App's own registered clients.
        services.AddHttpClient<IToolsPlatformContentAPIClient, ToolsPlatformContentAPIClient>(c => c.BaseAddress = new Uri(config["toolsContentApiURL"]))
            .AddHttpMessageHandler<ToolsPlatformRequestHandler>();
        // The update client has no request handler, and its base address is the manifest file
        // itself rather than a directory.
        services.AddHttpClient<IUpdateAPIClient, UpdateAPIClient>(c => c.BaseAddress = new Uri(config["manifestURL"]));
        services.AddScoped<IUpdateService, UpdateService>();
    }

    /// <summary>
    /// The null-forgiving operator means a missing registration shows up as a null failure where
    /// the service is used, not here.
    /// </summary>
    private static T Get<T>() where T : class => AppHostProvider.GetService<T>()!;

    /// <summary>The browser's part of sign-in: the sign-in page redirects to redirect_uri with a one-time code.</summary>
    private static async Task<string> SignInPageCodeAsync()
    {
        var config = Get<IConfiguration>();
        // Redirects are not followed, so the 3xx response and its Location header stay readable;
        // following it would request the redirect URI instead.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // The redirect URI is URL-encoded because it is itself a URL placed inside the query. The
        // state value is checked below to come back unchanged.
        var page = await browser.GetAsync($"{config["authURL"]}?redirect_uri={HttpUtility.UrlEncode(config["redirectURI"])}&client_id={config["clientId"]}&response_type=code&state=s1");
        var redirect = page.Headers.Location!;
        Assert.StartsWith(config["redirectURI"], redirect.ToString());
        var query = HttpUtility.ParseQueryString(redirect.Query);
        Assert.Equal("s1", query["state"]);
        return query["code"]!;
    }

    /// <summary>Exchanges the code and saves the token in the active user, as AuthServer does.</summary>
    private static async Task SignInAsync()
    {
        var token = await Get<IToolsPlatformAuthAPIClient>().SendCodeForTokenAsync(await SignInPageCodeAsync());
        var user = Get<IStateService>().ActiveUser;
        user.Token = token.AuthInfo.AccessToken;
        user.ExpiresAt = token.AuthInfo.ExpiresAt;
        user.SytarexToolsSessionId = token.AuthInfo.SytarexToolsSessionId;
    }

    [Fact]
    public async Task SignInCodeIsExchangedOnceAndTheSessionRefreshes()
    {
        var auth = Get<IToolsPlatformAuthAPIClient>();
        var code = await SignInPageCodeAsync();
        // Sign-in codes are single-use, so the second exchange of the same code must fail with
        // HttpRequestException.
        var first = (await auth.SendCodeForTokenAsync(code)).AuthInfo;
        Assert.False(string.IsNullOrEmpty(first.AccessToken));
        // ExpiresAt is compared with Unix seconds, so the token's expiry is a Unix time in
        // seconds.
        Assert.True(first.ExpiresAt > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        await Assert.ThrowsAsync<HttpRequestException>(() => auth.SendCodeForTokenAsync(code));

        // Refresh takes the session id, not the access token. It yields a new access token for the
        // same user, and an unknown session id fails.
        var refreshed = (await auth.RefreshTokenAsync(first.SytarexToolsSessionId)).AuthInfo;
        Assert.NotEqual(first.AccessToken, refreshed.AccessToken);
        Assert.Equal(first.UserId, refreshed.UserId);
        await Assert.ThrowsAsync<HttpRequestException>(() => auth.RefreshTokenAsync("no-such-session"));

        // Sets the refreshed token directly on the active user to show that it authorizes a
        // projects call.
        Get<IStateService>().ActiveUser.Token = refreshed.AccessToken;
        Assert.NotEmpty((await Get<IToolsPlatformProjectsAPIClient>().ListProjectsAsync()).Items);
    }

    [Fact]
    public async Task AFileIsLinkedToAProjectReadBackAndUnlinked()
    {
        await SignInAsync();
        var projects = Get<IToolsPlatformProjectsAPIClient>();
        var project = (await projects.ListProjectsAsync()).Items.First(p => p.Name == "Riverside Library");
        // A fresh GUID keeps this attachment apart from any other created against the same
        // long-lived server.
        var fileId = Guid.NewGuid().ToString();

        var created = await projects.CreateAttachmentAsync(project.Id, fileId);
        var linked = await projects.GetAttachmentByFileIdAsync(fileId);
        Assert.Equal(created.Id, linked.Id);
        // CodeSet is keyed by discipline name; the seeded project maps "Fire" to a set named "Fire
        // Code".
        Assert.Equal("Fire Code", (await projects.GetProjectAsync(linked.ProjectId)).CodeSet["Fire"].Name);

        await projects.DeleteAttachmentByFileIdAsync(fileId);
        // After deletion the lookup returns null rather than throwing, so a missing attachment is
        // an ordinary result.
        Assert.Null(await projects.GetAttachmentByFileIdAsync(fileId));
    }

    [Fact]
    public async Task CodeElementsAreFilteredByTextAndDiscipline()
    {
        await SignInAsync();
        var projects = Get<IToolsPlatformProjectsAPIClient>();
        Assert.Equal(3, (await projects.ListCodeElementsAsync("p-100")).Items.Count);

        // Text and discipline filters combine: of the project's 3 elements, only one matches both
        // "fire" and Building.
        var fireText = await projects.ListCodeElementsAsync("p-100", "fire", CodeDiscipline.Building);
        var element = Assert.Single(fireText.Items);
        Assert.Equal(CodeDiscipline.Building, element.Discipline);
        Assert.Contains("fire partitions", Assert.IsType<CodeSearchResultContent>(element.Content).Content);
        // A JSON round trip must bring Content back as the concrete CodeSearchResultContent with
        // its type tag, not as a base type.
        var copy = JsonConvert.DeserializeObject<CodeElement>(JsonConvert.SerializeObject(element));
        Assert.Equal(CodeElementContentType.CODE_SEARCH_RESULT, Assert.IsType<CodeSearchResultContent>(copy.Content).Type);
        Assert.Equal("ce-1", (await projects.GetCodeElementAsync("ce-1", "p-100")).Id);
    }

    [Fact]
    public async Task ContentTreeIsWalkedAndSearchedWithinARoot()
    {
        await SignInAsync();
        var content = Get<IToolsPlatformContentAPIClient>();
        var roots = (await content.GetRootNodesAsync()).Items.Select(n => n.UniqueId);
        Assert.Equal(new[] { "bc-2024", "fc-2024" }, roots);
        // A null parent id asks for the root's top-level children; passing a chapter id lists that
        // chapter's children.
        var chapters = (await content.GetChildNodesAsync("bc-2024", null)).Items;
        Assert.Equal(new[] { "bc-ch10", "bc-ch11" }, chapters.Select(n => n.UniqueId));
        Assert.Equal(2, (await content.GetChildNodesAsync("bc-2024", "bc-ch10")).Items.Count);

        // Any word matches; the node matching the most words comes first.
        var hits = (await content.SearchAsync("sprinkler system", rootNodeUniqueIds: new[] { "fc-2024" })).Hits;
        Assert.Equal(new[] { "fc-903", "fc-ch9" }, hits.Select(h => h.Data.UniqueId));
        // Restricting the search to another root drops the hits, even though the word matches
        // under fc-2024.
        Assert.Empty((await content.SearchAsync("sprinkler", rootNodeUniqueIds: new[] { "bc-2024" })).Hits);
    }

    [Theory]
    [InlineData("")]
    [InlineData("not-an-issued-token")]
    public async Task AMissingOrUnknownTokenNeedsAuth(string token)
    {
        // An empty token and a token the server never issued both surface as NeedsAuthException
        // rather than a raw HTTP error.
        Get<IStateService>().ActiveUser.Token = token;
        await Assert.ThrowsAsync<NeedsAuthException>(() => Get<IToolsPlatformProjectsAPIClient>().ListProjectsAsync());
    }

    [Fact]
    public async Task TrackedEventsReachTheTracksEndpointOnFlush()
    {
        // A unique name ensures that a match in the shared tracks log can only come from this run.
        var eventName = $"tools_platform_test_{Guid.NewGuid():N}";
        Get<IObservabilityService>().TrackEvent(eventName, new Dictionary<string, object> { ["k"] = "v" }, "test");
        // Waits up to 5 seconds for queued events to be sent; without the flush the event could
        // still be queued when /tracks is read.
        await Get<IEngagementTrackQueue>().FlushAsync(TimeSpan.FromSeconds(5));

        // Checked by substring, so the exact JSON spelling matters, including no space after the
        // colon.
        var arrived = await new HttpClient().GetStringAsync($"{_server.BaseUrl}/tracks");
        Assert.Contains($"\"message\":\"{eventName}\"", arrived);
        // application_started must also arrive, although this test never tracks it.
        Assert.Contains("\"application_started\"", arrived);
    }

    [Fact]
    public async Task UpdateServiceFindsTheNewerManifest()
    {
        // Passes only if the manifest the server serves describes a newer version than the running
        // one.
        Assert.True(await Get<IUpdateService>().IsNewerAvailable());
    }
}
