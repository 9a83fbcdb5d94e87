/*
 * Tests core services on a host built from AddServices. It covers the active user's auth state
 * read from the users row, notifications queued by recipient and status, the update check against
 * the build time, and batched engagement tracks. Two in-file clients take the network's place.
 * RecordingEngagementClient keeps each batch it accepts in a static list and throws while
 * FailuresLeft is above zero; FixedManifestClient answers with whatever TimeStamp a test sets.
 * Those fields are static, so tests set them before starting the host. LoggingTests checks log4net
 * file output, Sentry staying off, forwarding to the Sentry logger factory, and URL redaction.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Domain;
using MiteRix.Core.Logging;
using MiteRix.Core.Observability;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Providers;
using MiteRix.Core.Repositories;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.Services.Contracts;
using Xunit;

namespace MiteRix.Tests.Core;

public class CoreServicesTests : IDisposable
{
    private sealed class RecordingEngagementClient : IToolsPlatformEngagementAPIClient
    {
        /// <summary>
        /// Static because the client is registered as transient, so the test cannot reach the
        /// instance that sent. The list also serves as the lock.
        /// </summary>
        public static readonly List<IList<Track>> Batches = new();
        public static int FailuresLeft;

        public Task SendTrackAsync(IList<Track> tracks)
        {
            lock (Batches)
            {
                // Post-decrement: with FailuresLeft = 1, the first call sees 1, throws, and leaves
                // 0. The second call sees 0, records its batch, and leaves -1, so every later call
                // succeeds.
                if (FailuresLeft-- > 0)
                    throw new HttpRequestException("engagement API unreachable");
                Batches.Add(tracks);
            }
            return Task.CompletedTask;
        }
    }

    private sealed class FixedManifestClient : IUpdateAPIClient
    {
        public static string TimeStamp;
        public Task<AppManifest> GetInstallerManifest() => Task.FromResult(new AppManifest { TimeStamp = TimeStamp });
    }

    private static void AddServices(HostBuilderContext context, IServiceCollection services)
    {
        services.AddObservabilityContext();
        services.AddEngagementTelemetry(context.Configuration);
        services.AddScoped<IActiveUser, ActiveUser>();
        services.AddScoped<IStateService, StateService>();
        services.AddScoped<IUserRepository, SQLiteUsersRepository>();
        services.AddTransient<IToolsPlatformEngagementAPIClient, RecordingEngagementClient>();
        services.AddScoped<IObservabilityService, EngagementObservabilityService>();
        services.AddScoped<INotificationRepository, SQLiteNotificationsRepository>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddTransient<IUpdateAPIClient, FixedManifestClient>();
        services.AddScoped<IUpdateService, UpdateService>();
    }

    public void Dispose() => AppHostProvider.Stop();

    [Fact]
    public void ActiveUserAuthStateFollowsTheUsersRow()
    {
        // The host is kept so a second scope can be opened from it below.
        var host = TestHost.Start(AddServices);
        var user = AppHostProvider.GetService<IStateService>()!.ActiveUser;
        // A new database holds no token for the active user, so the state starts unauthorized.
        Assert.Equal(AuthState.UNAUTHORIZED, user.AuthState);

        user.Token = "token-1";
        // One hour ahead, so the token counts as current.
        user.ExpiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
        // Another scope reads the same row through its own repository connection.
        var reader = host.Services.CreateScope().ServiceProvider.GetRequiredService<IActiveUser>();
        Assert.Equal(AuthState.AUTHORIZED, reader.AuthState);
        Assert.Equal("token-1", reader.Token);

        // An expiry one second in the past gives NEEDS_REFRESH, not UNAUTHORIZED, while the token
        // is still set.
        user.ExpiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
        Assert.Equal(AuthState.NEEDS_REFRESH, reader.AuthState);

        // Logging out in the first scope shows up in the reader's scope, because the state is read
        // from the row each time.
        user.LogUserOut();
        Assert.Equal(AuthState.UNAUTHORIZED, reader.AuthState);
    }

    [Fact]
    public void NotificationQueuedForRevitIsReadBackByStatus()
    {
        TestHost.Start(AddServices);
        var notifications = AppHostProvider.GetService<INotificationService>()!;

        // Sent by App to Revit with a JSON body and a user id. The returned notification's id is
        // what the lookups below match.
        var sent = notifications.SendNotification(NotificationMessageType.ProjectSaved, NotificationPartyType.Revit,
            NotificationPartyType.App, "{\"id\":\"p1\"}", "user-1");

        var queued = Assert.Single(notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued));
        Assert.Equal(sent.Id, queued.Id);
        Assert.Equal(NotificationMessageType.ProjectSaved, queued.MessageType);
        Assert.Equal("{\"id\":\"p1\"}", queued.Body);
        // Queries filter by recipient: nothing is addressed to App, even though App sent the
        // notification.
        Assert.Empty(notifications.GetNotificationsByRecipient(NotificationPartyType.App));

        // The status change moves the notification out of the Queued query and into the Succeeded
        // one.
        notifications.UpdateNotificationStatus(sent.Id, NotificationStatus.Succeeded);
        Assert.Empty(notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued));
        Assert.Single(notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Succeeded));
    }

    /// <summary>
    /// A manifest time later than the build time, set through the timeStamp setting, counts as
    /// newer. An earlier or null time does not.
    /// </summary>
    [Theory]
    [InlineData("2030-01-01T00:00:00Z", true)]
    [InlineData("2020-01-01T00:00:00Z", false)]
    [InlineData(null, false)]
    public async Task UpdateServiceComparesTheManifestWithTheBuildTime(string? manifestTime, bool expected)
    {
        // Set before the host starts, because every client instance reads this static field.
        FixedManifestClient.TimeStamp = manifestTime;
        TestHost.Start(AddServices, ("timeStamp", "2026-01-01T00:00:00Z"));

        Assert.Equal(expected, await AppHostProvider.GetService<IUpdateService>()!.IsNewerAvailable());
    }

    [Fact]
    public async Task EngagementTracksAreDeliveredAsABatchAndKeptWhenASendFails()
    {
        RecordingEngagementClient.Batches.Clear();
        // One failure is allowed, so the first send throws and the tracks must be kept for the
        // retry.
        RecordingEngagementClient.FailuresLeft = 1;
        TestHost.Start(AddServices);
        var observability = AppHostProvider.GetService<IObservabilityService>()!;

        observability.TrackEvent("ribbon_about", source: "test");
        observability.TrackEvent("ribbon_ai", source: "test");
        // Waits up to five seconds for the queue to deliver what it holds.
        await AppHostProvider.GetService<IEngagementTrackQueue>()!.FlushAsync(TimeSpan.FromSeconds(5));

        // The first send failed; the same tracks went out together on the next try.
        var batch = Assert.Single(RecordingEngagementClient.Batches);
        // application_started is not tracked by the test and comes from starting the host. It
        // arrives ahead of the two tracked events, all in one batch.
        Assert.Equal(new[] { "application_started", "ribbon_about", "ribbon_ai" }, batch.Select(t => t.Message));
        // Every track carries the plug-in session id as its distinct id.
        Assert.All(batch, t => Assert.Equal(ObservabilityContext.Instance.PluginSessionId, t.DistinctId));
    }
}

/// <summary>
/// Checks where host and log4net messages end up, and that URL codes are hidden. Dispose stops the
/// host after each test.
/// </summary>
public class LoggingTests : IDisposable
{
    public void Dispose() => AppHostProvider.Stop();

    [Fact]
    public void HostLogsReachTheLog4NetFileAndSentryStaysOffWithoutAKey()
    {
        // The config is not beside the test assembly, so it is taken from the CommonApp folder.
        AddInBootstrap.InitializeEarly(typeof(LoggingTests).Assembly, "log4net.app.config", "app");
        // Stops any host left by an earlier test, so Start builds one with the add-in's logging
        // configuration.
        AppHostProvider.Stop();
        // The test configuration has no Sentry key, so initializing Sentry leaves SentrySdk
        // disabled.
        var host = AppHostProvider.Start(
            configureServices: (context, services) => SentryObservabilityBootstrap.Initialize(context.Configuration, "test", "MiteRix-Test-@"),
            configureLogging: HostLoggingConfiguration.ConfigureAddIn);
        // A fresh guid makes the line unique, so finding it in the file proves this run wrote it.
        var line = $"logged {Guid.NewGuid():N}";

        host.Services.GetRequiredService<ILogger<LoggingTests>>().LogInformation(line);

        Assert.False(Sentry.SentrySdk.IsEnabled);
        // FileShare.ReadWrite lets the file be read while the logger still holds it open for
        // writing.
        using var log = new FileStream(Path.Combine(AppContext.BaseDirectory, "logs", "miterix.app.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        Assert.Contains(line, new StreamReader(log).ReadToEnd());
    }

    [Fact]
    public void ALog4NetEventForwardedToTheSentryLoggerFactoryIsWrittenOnce()
    {
        AddInBootstrap.InitializeEarly(typeof(LoggingTests).Assembly, "log4net.app.config", "app");
        // Both appenders go on the repository root, so events from every logger reach them.
        var root = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(LoggingTests).Assembly)).Root;
        var written = new log4net.Appender.MemoryAppender();
        // Forwards log4net events into a Microsoft.Extensions.Logging factory. The test checks
        // that the event is not echoed back into log4net a second time.
        var forwarding = new MelForwardingAppender(new SentryLoggerFactory());
        root.AddAppender(written);
        root.AddAppender(forwarding);
        // The finally removes both appenders even if logging throws, so later tests do not get
        // them.
        try
        {
            log4net.LogManager.GetLogger(typeof(LoggingTests)).Info("forwarded once");
        }
        finally
        {
            root.RemoveAppender(forwarding);
            root.RemoveAppender(written);
        }

        // Single fails if the forwarded event came back and was appended again.
        Assert.Single(written.GetEvents(), e => e.RenderedMessage == "forwarded once");
    }

    [Fact]
    public void TheCodeInARelativeTokenUrlIsRedacted()
    {
        // Only the code value is replaced. The relative path and the other parameter are kept as
        // they are.
        Assert.Equal("token?code=<redacted>&clientId=miterix-addin", LoggingRedaction.RedactUrlForLog("token?code=abc&clientId=miterix-addin"));
    }
}
