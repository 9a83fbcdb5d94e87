/*
 * Supplies the two host-builder callbacks for the AutoCAD add-in: one hands logging setup to the
 * shared add-in configuration, the other fills the service container. Registration runs in groups.
 * Observability comes first, then user state, then the engagement, update, auth and projects HTTP
 * clients with base addresses read from configuration. After those come the document inserter,
 * controllers, view models, views and a singleton palette set. Each base address is parsed inside
 * its client's configure callback, so a missing or malformed key surfaces when that client is
 * first created, not during registration.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MiteRix.Autocad.PaletteSets;
using MiteRix.Autocad.Shared.Inserters;
using MiteRix.Core.Logging;
using MiteRix.Core.Repositories;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.RequestHandlers;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.Core.Observability;
using MiteRix.UIComponents.Controllers;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Controls.ProjectSelector;
using MiteRix.UIComponents.Controls.ToolsPanel;

namespace MiteRix.Autocad;

public static class AutocadHostHelper
{
    /// <summary>
    /// The signature matches the host builder's logging callback, so this can be passed as a method
    /// group.
    /// </summary>
    public static void ConfigureLogging(HostBuilderContext context, ILoggingBuilder logging)
    {
        HostLoggingConfiguration.ConfigureAddIn(context, logging);
    }

    public static void AddAutocadServices(HostBuilderContext context, IServiceCollection services)
    {
        // This runs eagerly at registration time, before the container is built, so it happens
        // even if no registered service is ever resolved.
        SentryObservabilityBootstrap.Initialize(context.Configuration, "autocad-plugin", "MiteRix-AutoCAD-@");
        services.AddSingleton<ILoggerFactory, SentryLoggerFactory>();
        services.AddObservabilityContext();
        services.AddEngagementTelemetry(context.Configuration);

        services.AddScoped<IActiveUser, ActiveUser>();
        services.AddScoped<IUserRepository, SQLiteUsersRepository>();
        services.AddScoped<IStateService, StateService>();

        // The value is read once here and captured by the lambda below, so later configuration
        // changes do not reach this client.
        var engagementUrl = context.Configuration["toolsEngagementApiURL"];
        services.AddHttpClient<IToolsPlatformEngagementAPIClient, ToolsPlatformEngagementAPIClient>(client =>
        {
            client.BaseAddress = new Uri(engagementUrl!);
        });
        services.AddScoped<IObservabilityService, EngagementObservabilityService>();

        services.AddScoped<INotificationRepository, SQLiteNotificationsRepository>();
        services.AddScoped<INotificationService, NotificationService>();

        // Add UpdateAPIClient with base address from configuration
        services.AddHttpClient<IUpdateAPIClient, UpdateAPIClient>(client =>
        {
            client.BaseAddress = new Uri(context.Configuration["manifestURL"]!);
        });

        // Add UpdateService
        services.AddScoped<IUpdateService, UpdateService>();

        var authUrl = context.Configuration["toolsAuthApiURL"];
        
        // The typed-client registration two lines down registers this interface again. The
        // container resolves the last registration, so instances come from the HTTP client factory
        // with the base address and handlers configured there.
        services.AddScoped<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>();
        // AddHttpMessageHandler resolves the delegating handler from the container each time a
        // handler pipeline is built, so it must be registered here. Transient gives each pipeline
        // its own instance.
        services.AddTransient<ToolsPlatformAuthRequestHandler>();
        services.AddHttpClient<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>(client =>
        {
            client.BaseAddress = new Uri(authUrl!);
        }).ConfigurePrimaryHttpMessageHandler(() =>
        {
            // With cookies off, this handler neither stores Set-Cookie responses nor adds stored
            // cookies to outgoing requests.
            var handler = new HttpClientHandler
            {
                UseCookies = false,
            };
            return handler;
        }).AddHttpMessageHandler<ToolsPlatformAuthRequestHandler>();

        var projectsUrl = context.Configuration["toolsProjectsApiURL"];
        services.AddScoped<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>();
        services.AddTransient<ToolsPlatformRequestHandler>();
        services.AddHttpClient<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>(client =>
        {
            client.BaseAddress = new Uri(projectsUrl!);
        }).ConfigurePrimaryHttpMessageHandler(() =>
        {
            // The handler keeps its default settings, so unlike the auth client it keeps cookies
            // in its own container for as long as the factory keeps the handler.
            var handler = new HttpClientHandler
            {
            };
            return handler;
        }).AddHttpMessageHandler<ToolsPlatformRequestHandler>();

        services.AddScoped<IDocumentInserter, AutocadDocumentInserter>();

        // Controllers for AutoCAD
        services.AddScoped<ICodeElementBrowserController, CodeElementBrowserController>();
        services.AddScoped<IProjectSelectorController, ProjectSelectorController>();

        // ViewModels / views for AutoCAD
        services.AddScoped<ProjectSelectorViewModel>();
        // Views are registered as concrete types and scoped like their view models, so one scope
        // yields one instance of each.
        services.AddScoped<ProjectSelector>();

        services.AddScoped<CodeElementBrowserViewModel>();
        services.AddScoped<CodeElementBrowser>();

        services.AddScoped<ToolsPanelViewModel>();
        services.AddScoped<ToolsPanel>();
        services.AddScoped<IToolsPanelController, ToolsPanelController>();

        // PaletteSet
        services.AddSingleton<SYTAREXToolsPaletteSet>();
    }
}
