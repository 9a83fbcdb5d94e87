/*
 * Supplies two Generic Host builder callbacks: one hands logging setup to the shared add-in
 * configuration, the other starts Sentry and fills the service collection. Registrations fall into
 * observability and user state, HTTP API clients whose base addresses come from configuration
 * keys, a drop handler shared with the Revit external event that runs it, and scoped controllers,
 * view models and panes. No service is resolved here; factories and client-configuration lambdas
 * run later, when the container first builds each instance.
 */
using System;
using System.IO;
using Autodesk.Revit.UI;
using MiteRix.Core.AssemblyLoading;
using static MiteRix.Core.Constants;
using MiteRix.Core.Logging;
using MiteRix.UIComponents.Controllers;
using MiteRix.UIComponents.Controllers.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using MiteRix.Core.Repositories;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using MiteRix.Revit.DockablePanes;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Core.Shared.RequestHandlers;
using MiteRix.Core.Observability;
using MiteRix.Revit.Shared.DropHandlers;
using MiteRix.Revit.Shared.ExternalEventHandlers;
using MiteRix.Revit.Shared.Inserters;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Controls.ProjectSelector;
using MiteRix.UIComponents.Controls.ToolsPanel;

namespace MiteRix.Revit;

/// <summary>
/// Host configuration helpers for the add-in: logging setup and
/// registration of the services, clients and UI components with the .NET Generic Host.
/// </summary>
public static class RevitHostHelper
{
    /// <summary>
    /// Matches the host's ConfigureLogging callback shape and delegates everything to the shared
    /// add-in logging setup.
    /// </summary>
    public static void ConfigureLogging(HostBuilderContext context, ILoggingBuilder logging)
    {
        HostLoggingConfiguration.ConfigureAddIn(context, logging);
    }

    /// <summary>
    /// Matches the host's ConfigureServices callback shape; it runs once while the host is built.
    /// </summary>
    public static void AddRevitServices(HostBuilderContext context, IServiceCollection services)
    {
        // Runs immediately during registration, before the container exists, so Sentry is
        // initialized even if no service is ever resolved.
        SentryObservabilityBootstrap.Initialize(context.Configuration, "revit-plugin", "MiteRix-Revit-@");
        services.AddSingleton<ILoggerFactory, SentryLoggerFactory>();
        services.AddObservabilityContext();
        services.AddEngagementTelemetry(context.Configuration);
        services.AddScoped<IActiveUser, ActiveUser>();
        services.AddScoped<IUserRepository, SQLiteUsersRepository>();
        services.AddScoped<IStateService, StateService>();

        // Read once here and captured by the lambda; if the key is missing, `new Uri(null)` throws
        // only when the client is first created.
        var engagementUrl = context.Configuration["toolsEngagementApiURL"]!;
        services.AddHttpClient<IToolsPlatformEngagementAPIClient, ToolsPlatformEngagementAPIClient>()
            .ConfigureHttpClient((sp, client) => client.BaseAddress = new Uri(engagementUrl));
        services.AddScoped<IObservabilityService, EngagementObservabilityService>();

        services.AddScoped<INotificationRepository, SQLiteNotificationsRepository>();
        services.AddScoped<INotificationService, NotificationService>();

        // Unlike the other URLs, `manifestURL` is read inside the lambda, so the configuration is
        // consulted each time a client is configured.
        services.AddHttpClient<IUpdateAPIClient, UpdateAPIClient>()
            .ConfigureHttpClient((sp, client) => client.BaseAddress = new Uri(context.Configuration["manifestURL"]!));
        services.AddScoped<IUpdateService, UpdateService>();

        var authUrl = context.Configuration["toolsAuthApiURL"]!;
        // The typed-client registration below also registers this interface, and a single resolve
        // returns the last registration for a service.
        services.AddScoped<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>();
        services.AddTransient<ToolsPlatformAuthRequestHandler>();
        // With `UseCookies` false the primary handler neither stores nor sends cookies
        // automatically, and each request passes through the auth request handler first.
        services.AddHttpClient<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>(client =>
            client.BaseAddress = new Uri(authUrl))
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { UseCookies = false })
            .AddHttpMessageHandler<ToolsPlatformAuthRequestHandler>();

        var projectsUrl = context.Configuration["toolsProjectsApiURL"]!;
        services.AddScoped<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>();
        services.AddTransient<ToolsPlatformRequestHandler>();
        services.AddHttpClient<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>(client =>
            client.BaseAddress = new Uri(projectsUrl))
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
            .AddHttpMessageHandler<ToolsPlatformRequestHandler>();

        // Built once from the root provider and shared, so every consumer of the handler sees the
        // same instance.
        services.AddSingleton<MiteRixDropHandler>(sp =>
        {
            var logger = sp.GetRequiredService<ILogger<MiteRixDropHandler>>();
            var stateService = sp.GetRequiredService<IStateService>();
            return new MiteRixDropHandler(logger, stateService);
        });
        // Forwards the interface to the concrete singleton, so both resolve to one object instead
        // of two.
        services.AddSingleton<IControllableDropHandler>(sp => sp.GetRequiredService<MiteRixDropHandler>());

        // Wraps that same drop handler, so work raised through the external event reaches the
        // shared instance.
        services.AddSingleton(sp => new InsertDocumentExternalEventHandler(sp.GetRequiredService<MiteRixDropHandler>()));
        // One ExternalEvent is created lazily, on the first resolve, and reused for the
        // container's lifetime.
        services.AddSingleton(sp => ExternalEvent.Create(sp.GetRequiredService<InsertDocumentExternalEventHandler>()));

        // Each scope gets its own inserter, but all of them share the singleton event and drop
        // handler.
        services.AddScoped<IDocumentInserter>(sp =>
        {
            var externalEvent = sp.GetRequiredService<ExternalEvent>();
            var handler = sp.GetRequiredService<MiteRixDropHandler>();
            return new RevitDocumentInserter(externalEvent, handler);
        });

        // UI controllers, view models and views are scoped, so each scope builds a separate set.
        services.AddScoped<ICodeElementBrowserController, CodeElementBrowserController>();
        services.AddScoped<IProjectSelectorController, ProjectSelectorController>();

        services.AddScoped<ProjectSelectorViewModel>();
        services.AddScoped<ProjectSelector>();

        services.AddScoped<CodeElementBrowserViewModel>();
        services.AddScoped<CodeElementBrowser>();
        services.AddScoped<ToolsPanelViewModel>();
        services.AddScoped<ToolsPanel>();
        services.AddScoped<SYTAREXToolsPanelDockablePane>();
        services.AddScoped<IToolsPanelController, ToolsPanelController>();
    }
}
