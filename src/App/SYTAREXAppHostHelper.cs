/*
 * Registers services in a host's dependency-injection container, with one entry point for each app
 * feature: project selection, a dockable pane, sync schedule, about window, content search and
 * login. Each entry point first adds the common set of observability, user state, SQLite
 * repositories, notifications and the engagement and auth HTTP clients, then adds the API clients,
 * controllers, view models and views its feature needs. AddMockDockablePaneService reaches the
 * common set through AddProjectSelectorServices. Most base addresses are read from configuration
 * when the method runs, but the container builds the clients and handlers later.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Windows;
using MiteRix.App.Inserters;
using MiteRix.App.Server;
using MiteRix.Core.Observability;
using MiteRix.Core.Repositories;
using MiteRix.Core.Repositories.Contracts;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.RequestHandlers;
using MiteRix.Core.Shared.Services;
using MiteRix.Core.Shared.Services.Contracts;
using MiteRix.UIComponents.Controllers;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Controls.ProjectSelector;
using MiteRix.UIComponents.Controls.ToolsPanel;
using MiteRix.UIComponents.Views.About;
using MiteRix.UIComponents.Views.MockDockablePane;
using MiteRix.UIComponents.Views.SearchTree;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace MiteRix.App
{
    public static class SYTAREXAppHostHelper
    {

        /// <summary>
        /// Adds common app and http services to the host's dependency injection container.
        /// </summary>
        public static void AddCommonServices(HostBuilderContext context, IServiceCollection services)
        {
            
            // Observability context and engagement telemetry come first, so the observability
            // service registered below can resolve them.
            services.AddObservabilityContext();
            services.AddEngagementTelemetry(context.Configuration);
            
            // Scoped registrations give every service resolved in one scope the same active user
            // and state instance, so a token written during sign-in is visible to the API clients
            // in that scope.
            services.AddScoped<IActiveUser, ActiveUser>();
            services.AddScoped<IStateService, StateService>();
            
            services.AddScoped<IUserRepository, SQLiteUsersRepository>();

            // The value is read now and captured by the lambda. A missing key leaves it null, and
            // new Uri then throws ArgumentNullException when a client is configured, not at
            // registration.
            var engagementUrl = context.Configuration["toolsEngagementApiURL"];
            services.AddHttpClient<IToolsPlatformEngagementAPIClient, ToolsPlatformEngagementAPIClient>(client =>
            {
                client.BaseAddress = new Uri(engagementUrl);
            });

            services.AddScoped<IObservabilityService, EngagementObservabilityService>();
            services.AddScoped<INotificationRepository, SQLiteNotificationsRepository>();
            services.AddScoped<INotificationService, NotificationService>();

            var authUrl = context.Configuration["toolsAuthApiURL"];
            // The plain scoped registration is followed by AddHttpClient for the same interface.
            // With the standard container the later typed-client registration is the one resolved
            // for a single instance.
            services.AddScoped<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>();
            services.AddTransient<ToolsPlatformAuthRequestHandler>();
            // UseCookies = false stops the primary handler from keeping a cookie store, so any
            // Cookie header set on a request is sent as it is. The transient
            // ToolsPlatformAuthRequestHandler runs as a delegating handler ahead of the primary
            // handler on every request.
            services.AddHttpClient<IToolsPlatformAuthAPIClient, ToolsPlatformAuthAPIClient>(client =>
                 {
                     client.BaseAddress = new Uri(authUrl);
                 })
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { UseCookies = false })
                .AddHttpMessageHandler<ToolsPlatformAuthRequestHandler>();


        }
        /// <summary>
        /// Adds the common services plus the projects API client, the project-selector controller,
        /// view model and view, and the tools-panel controller.
        /// </summary>
        public static void AddProjectSelectorServices(HostBuilderContext context, IServiceCollection services)
        {

            AddCommonServices(context, services);

            var projectsUrl = context.Configuration["toolsProjectsApiURL"];
            services.AddScoped<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>();
            services.AddTransient<ToolsPlatformRequestHandler>();
            // The projects client keeps a default HttpClientHandler, so cookies are on, and every
            // request passes through ToolsPlatformRequestHandler first.
            services.AddHttpClient<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>(client =>
                {
                    client.BaseAddress = new Uri(projectsUrl);
                })
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
                .AddHttpMessageHandler<ToolsPlatformRequestHandler>();

            services.AddScoped<IProjectSelectorController, ProjectSelectorController>();
            services.AddScoped<ProjectSelectorViewModel>();
            services.AddScoped<ProjectSelector>();
            services.AddScoped<IToolsPanelController, ToolsPanelController>();
        }

        /// <summary>
        /// Builds on the project-selector registrations and adds the code-element browser, tools
        /// panel and dockable pane window with their view models.
        /// </summary>
        public static void AddMockDockablePaneService(HostBuilderContext context, IServiceCollection services)
        {
            AddProjectSelectorServices(context, services);

            // Maps document insertion to the message-box inserter, so an insert in this pane only
            // shows a notice.
            services.AddScoped<IDocumentInserter, MockDocumentInserter>();
            services.AddScoped<ICodeElementBrowserController,  CodeElementBrowserController>();
            services.AddScoped<CodeElementBrowserViewModel>();
            services.AddScoped<CodeElementBrowser>();
            services.AddScoped<ToolsPanelViewModel>();
            services.AddScoped<ToolsPanel>();
            services.AddScoped<MockDockablePaneWindowViewModel>();
            services.AddScoped<MockDockablePaneWindow>();
        }

        /// <summary>
        /// Registers the same projects client setup as the project selector, but no controllers or
        /// views.
        /// </summary>
        public static void AddSyncScheduleServices(HostBuilderContext context, IServiceCollection services)
        {
            AddCommonServices(context, services);

            var projectsUrl = context.Configuration["toolsProjectsApiURL"];
            services.AddScoped<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>();
            services.AddTransient<ToolsPlatformRequestHandler>();
            services.AddHttpClient<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>(client =>
                {
                    client.BaseAddress = new Uri(projectsUrl);
                })
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
                .AddHttpMessageHandler<ToolsPlatformRequestHandler>();

        }

        /// <summary>
        /// Adds the common services plus the update client and service and the about window with
        /// its controller and view model.
        /// </summary>
        public static void AddAboutServices(HostBuilderContext context, IServiceCollection services)
        {

 
            AddCommonServices(context, services);


            services.AddHttpClient<IUpdateAPIClient, UpdateAPIClient>(client =>
            {
                // Unlike the other clients, this one looks up manifestURL inside the lambda, so
                // the key is read each time a client is configured.
                client.BaseAddress = new Uri(context.Configuration["manifestURL"]);
            });
            services.AddScoped<IUpdateService, UpdateService>();
            services.AddScoped<IAboutController, AboutController>();
            services.AddScoped<AboutWindowViewModel>();
            services.AddScoped<AboutWindow>();
            
        }

        /// <summary>
        /// Adds the common services plus the content and projects API clients and the search-tree
        /// window, controller and view model.
        /// </summary>
        public static void AddContentServices(HostBuilderContext context, IServiceCollection services)
        {
            AddCommonServices(context, services);
      
            var contentUrl = context.Configuration["toolsContentApiURL"];
            services.AddScoped<IToolsPlatformContentAPIClient, ToolsPlatformContentAPIClient>();
            // ToolsPlatformRequestHandler is registered again below for the projects client. Both
            // descriptors name the same transient type, so either one resolves to a new handler.
            services.AddTransient<ToolsPlatformRequestHandler>();
            services.AddHttpClient<IToolsPlatformContentAPIClient, ToolsPlatformContentAPIClient>(client =>
            {
                client.BaseAddress = new Uri(contentUrl);
            })
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
            .AddHttpMessageHandler<ToolsPlatformRequestHandler>();

            var projectsUrl = context.Configuration["toolsProjectsApiURL"];
            services.AddScoped<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>();
            services.AddTransient<ToolsPlatformRequestHandler>();
            services.AddHttpClient<IToolsPlatformProjectsAPIClient, ToolsPlatformProjectsAPIClient>(client =>
                {
                    client.BaseAddress = new Uri(projectsUrl);
                })
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
                .AddHttpMessageHandler<ToolsPlatformRequestHandler>();


            services.AddScoped<ISearchTreeController, SearchTreeController>();
            services.AddScoped<SearchTreeWindowViewModel>();
            services.AddScoped<SearchTreeWindow>();
        }

        /// <summary>
        /// Adds the common services and AuthServer. Because AuthServer is transient, each
        /// resolution gets a fresh instance, and its constructor reads the auth configuration at
        /// that moment.
        /// </summary>
        public static void AddLoginServices(HostBuilderContext context, IServiceCollection services)
        {
            AddCommonServices(context, services);

            services.AddTransient<AuthServer>();

        }
    }

}
