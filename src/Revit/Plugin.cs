/*
 * Revit add-in entry point that ties the MiteRix host to Revit's lifetime. The constructor runs an
 * early bootstrap. OnStartup then sets up error reporting, starts the dependency-injection host,
 * builds the UI and dockable pane, subscribes to Revit events and records the version string. The
 * document and view handlers keep State.ActiveDocument and the state service's ActiveFileId in
 * step with what the user has open. The Idling handler polls login state and queued Revit
 * notifications on each idle pass. The static _logger exists only once the host has started, so
 * the early paths fall back to the bootstrap logger.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using MiteRix.Core;
using MiteRix.Core.Domain;
using MiteRix.Core.Observability;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Providers;
using log4net;
using log4net.Config;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Logging;
using MiteRix.Revit.DockablePanes;
using MiteRix.Revit.NotificationHandlers;
using MiteRix.Revit.Shared.Services;
using MiteRix.UIComponents.Controls.ToolsPanel;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Linq;
using Sentry;

namespace MiteRix.Revit
{
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public partial class Plugin : IExternalApplication
  {
    /// <summary>
    /// Filled from the host in OnStartup right after AppHostProvider.Start, and null until then. It
    /// stays null if startup throws before that point. Event handlers are subscribed only
    /// afterwards, so they use it directly.
    /// </summary>
    private static Microsoft.Extensions.Logging.ILogger _logger;

    public Plugin()
    {
      // Runs at construction, ahead of OnStartup, so this bootstrap step always comes before any
      // host startup.
      AddInBootstrap.InitializeEarly(Assembly.GetExecutingAssembly(), Constants.LOG4NET_REVIT_CONFIG_PATH, "revit");
      AddInBootstrap.GetLogger(typeof(Plugin)).Info("Created");
    }

    public Result OnShutdown(UIControlledApplication application)
    {
      // _logger is null when OnStartup threw before the host started, so the bootstrap logger
      // writes the message instead.
      if (_logger != null)
      {
        _logger.LogInformation("MiteRix Shutting Down");
      }
      else
      {
        AddInBootstrap.GetLogger(typeof(Plugin)).Info("MiteRix Shutting Down");
      }

      // ShutDownProcesses also runs from Application_ApplicationClosing. Because it sets each
      // process field to null after closing it, this second call acts only on windows that are
      // still open.
      State.ShutDownProcesses();
      AppHostProvider.Stop();
      SentrySdk.Close();
      return Result.Succeeded;
    }

    public Result OnStartup(UIControlledApplication application)
    {
      try
      {
        var log = AddInBootstrap.GetLogger(typeof(Plugin));
        log.Info("Started");
        log.Info("MiteRix Started Up");
        // Runs before the host starts, with the same component tags that the catch block passes to
        // ReportException.
        AddInBootstrap.InitializeCloud(Assembly.GetExecutingAssembly(), "revit-plugin", "MiteRix-Revit-@");
        // The host must be running before _logger is fetched from it and before
        // RegisterDockablePanes resolves its pane through AppHostProvider.
        AppHostProvider.Start(
          RevitHostHelper.AddRevitServices,
          configureLogging: RevitHostHelper.ConfigureLogging);
        _logger = HostLogging.GetLogger<Plugin>();

        CreateUI(application);
        RegisterDockablePanes(application);

        // Subscribed only after the host, logger and UI exist, because the handlers log through
        // _logger. Idling fires repeatedly while Revit is idle, so the auth and notification
        // checks run many times.
        application.Idling += Application_Idling;
        application.ViewActivated += Application_ViewActivated;
        application.ControlledApplication.DocumentOpened += Application_DocumentOpened;
        application.ControlledApplication.DocumentClosing += Application_DocumentClosing;
        application.ApplicationClosing += Application_ApplicationClosing;
        application.ControlledApplication.DocumentOpening += ControlledApplication_DocumentOpening;
        // buildVersionInfo catches its own errors, so a failure there does not fail startup.
        buildVersionInfo(application);

        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        // Any failure above, including one rethrown by RegisterDockablePanes, lands here. The
        // bootstrap logger is used because _logger may still be null; the error is then reported,
        // shown to the user and turned into Result.Failed.
        AddInBootstrap.GetLogger(typeof(Plugin)).Error("Error during plugin startup", ex);
        AddInBootstrap.ReportException(ex, "Error during plugin startup", "revit-plugin", "MiteRix-Revit-@");
        System.Windows.MessageBox.Show(ex.Message);
        return Result.Failed;
      }
    }

    private void ControlledApplication_DocumentOpening(object sender, Autodesk.Revit.DB.Events.DocumentOpeningEventArgs e)
    {
      try
      {
        // Only a UIApplication sender is stored; any other sender leaves State.UIApplication as it
        // was.
        if (sender is Autodesk.Revit.UI.UIApplication uiApp)
        {
          State.UIApplication = uiApp;
        }
      }
      catch (Exception ex)
      {
        // Errors in the event handlers are logged and reported but not rethrown, so they never
        // propagate back into Revit's event dispatch.
        _logger.LogError(ex, "Error in DocumentOpening handler");
        SentrySdk.CaptureException(ex);
      }
    }

    private void RegisterDockablePanes(UIControlledApplication application)
    {
      try
      {
        _logger.LogInformation("Registering dockable panes");
        // Revit identifies the pane by this fixed id, so the same value is needed wherever the
        // pane is shown or looked up.
        var toolsPanelPaneId = new DockablePaneId(new Guid("{79620BCA-D585-4D01-9478-0494AE151CCB}"));
        var toolsPanelPane = AppHostProvider.GetService<SYTAREXToolsPanelDockablePane>();
        application.RegisterDockablePane(toolsPanelPaneId, "Code Element Browser", toolsPanelPane);
        _logger.LogInformation("Dockable panes registered successfully");
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error registering dockable panes");
        SentrySdk.CaptureException(ex);
        // Unlike the other helpers this rethrows. A failed registration therefore reaches
        // OnStartup's catch, and startup returns Result.Failed.
        throw;
      }
    }

    private void buildVersionInfo(UIControlledApplication application)
    {
      try
      {
        var versionName = application.ControlledApplication.VersionName;
        var versionNumber = application.ControlledApplication.VersionNumber;
        var versionBuild = application.ControlledApplication.VersionBuild;
        // For name A, number B and build C this stores "A : B : C".
        State.VersionInfo = $"{versionName} : {versionNumber} : {versionBuild}";
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error building version info");
        SentrySdk.CaptureException(ex);
      }
    }

    private void Application_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
    {
      // A failure here is only logged and reported, and Revit's closing carries on.
      try
      {
        // Shutdown any running processes
        State.ShutDownProcesses();
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error during application closing");
        SentrySdk.CaptureException(ex);
      }
    }

    private void Application_ViewActivated(object sender, ViewActivatedEventArgs e)
    {
      try
      {
        // Fires on every view switch, including switches between documents. The active document
        // and its attached file id therefore follow whichever view the user brings forward.
        State.ActiveDocument = e.Document;
        _updateActiveFileId(e.Document);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error in ViewActivated handler");
        SentrySdk.CaptureException(ex);
      }
    }

    private void Application_DocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
      try
      {
        // Sets the same state as ViewActivated, so a newly opened document becomes active when it
        // opens.
        _logger.LogInformation("Document opened: " + e.Document.PathName);
        State.ActiveDocument = e.Document;
        _updateActiveFileId(e.Document);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error in DocumentOpened handler");
        SentrySdk.CaptureException(ex);
      }
    }

    private void Application_DocumentClosing(object sender, DocumentClosingEventArgs e)
    {
      try
      {
        _logger.LogInformation("Document closing: " + e.Document.PathName);
        // Only closing the active document clears state; closing a background document leaves the
        // active document and file id untouched.
        if (State.ActiveDocument == e.Document)
        {
          // Clear the active file ID and document when closing
          var stateService = AppHostProvider.GetService<IStateService>();
          // Only the state service is cleared here. The tools panel view model picks up the null
          // on a later idle pass, when _checkAuth copies ActiveFileId across while the user is
          // logged in.
          stateService.ActiveFileId = null;
          State.ActiveDocument = null;
          _logger.LogInformation("Cleared active file ID and document");
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error in DocumentClosing handler");
        SentrySdk.CaptureException(ex);
      }
    }

    private void _updateActiveFileId(Document document)
    {
      try
      {
        // Both ViewActivated and DocumentOpened route here; a null document leaves the current
        // file id unchanged.
        if (document == null)
        {
          _logger.LogDebug("Document is null, skipping file ID update");
          return;
        }

        _logger.LogInformation("Updating active file ID for document: " + document.PathName);
        // A fresh AttachmentService is built for each call and bound to the given document. Its
        // AttachFile result is what gets stored on the state service and view model below.
        var attachmentService = new AttachmentService(document);
        var activeFileId = attachmentService.AttachFile();

        // Always update UI, even if activeFileId is null (file not synced)
        var stateService = AppHostProvider.GetService<IStateService>();
        stateService.ActiveFileId = activeFileId;

        var viewModel = AppHostProvider.GetService<ToolsPanelViewModel>();
        // The null check skips the view model when the lookup returns none.
        if (viewModel != null)
        {
          viewModel.ActiveFileId = activeFileId; // This will be null if file not synced
        }
        _logger.LogInformation("Successfully updated active file ID to: " + activeFileId);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error updating active file ID for document {DocumentPath}", document?.PathName);
        SentrySdk.CaptureException(ex);
      }
    }

    private void Application_Idling(object sender, IdlingEventArgs e)
    {
      try
      {
        // The auth check runs on every idle pass. Notifications are processed only while some
        // document is active, since each handler is given that document.
        var doc = State.ActiveDocument;
        _checkAuth();
        if (doc != null)
        {
          _checkProjects(doc);
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error during idle");
        SentrySdk.CaptureException(ex);
      }
    }

    private static void _checkProjects(Document doc)
    {
      try
      {
        // The host registers no plain ILogger, so the handlers log through the add-in's own logger.
        var log = _logger;
        var notifications = AppHostProvider.GetService<INotificationService>();
        // Only notifications addressed to Revit that are still queued are fetched; a null or empty
        // result ends the pass early.
        IList<Notification> revitNotifications = notifications.GetNotificationsByRecipient(NotificationPartyType.Revit, NotificationStatus.Queued);
        if (revitNotifications == null || revitNotifications.Count == 0)
          return;

        // At most one notification per type is handled per idle pass, in the order saved, deleted,
        // then annotation. Further notifications of the same type are not handled in this pass.
        // Each handler receives the active document, the notification, the notification service
        // and the logger.
        var projectSavedNotification = revitNotifications.Where(n => n.MessageType == NotificationMessageType.ProjectSaved).FirstOrDefault();
        if (projectSavedNotification != null)
        {
          var projectSavedHandler = new ProjectSavedNotificationHandler(doc, projectSavedNotification, notifications, log);
          projectSavedHandler.HandleNotification();
        }

        var projectDeletedNotification = revitNotifications.Where(n => n.MessageType == NotificationMessageType.ProjectDeleted).FirstOrDefault();
        if (projectDeletedNotification != null)
        {
          var projectDeletedHandler = new ProjectDeletedNotificationHandler(doc, projectDeletedNotification, notifications, log);
          projectDeletedHandler.HandleNotification();
        }

        var placeAnnotationNotification = revitNotifications.Where(n => n.MessageType == NotificationMessageType.PlaceAnnotation).FirstOrDefault();
        if (placeAnnotationNotification != null)
        {
          var placeAnnotationHandler = new PlaceAnnotationNotificationHandler(doc, placeAnnotationNotification, notifications, log);
          placeAnnotationHandler.Handle();
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error checking projects");
        SentrySdk.CaptureException(ex);
      }
    }

    private static void _checkAuth()
    {
      try
      {
        var stateService = AppHostProvider.GetService<IStateService>();
        // While a user exists, the observability context is refreshed from that user on every idle
        // pass.
        if (stateService?.ActiveUser != null)
        {
          ObservabilityContext.Instance.RefreshFromActiveUser(stateService.ActiveUser);
        }
        // loggedIn is false when the service or user is missing or the auth state is anything but
        // AUTHORIZED; the null-conditional chain keeps this from throwing.
        var loggedIn = stateService?.ActiveUser?.AuthState == AuthState.AUTHORIZED;
        // The inner try keeps a view-model failure from skipping SetButtons below, so the ribbon
        // still reflects the login state.
        try
        {
          // Update CodeElementBrowserViewModel if it exists
          var codeElementBrowserViewModel = AppHostProvider.GetService<ToolsPanelViewModel>();
          if (codeElementBrowserViewModel != null && stateService != null)
          {
            // Values are pushed only while logged in. When logged out, the view model keeps its
            // previous IsAuthenticated and ActiveFileId, and only the buttons change.
            if (loggedIn)
            {
              codeElementBrowserViewModel.IsAuthenticated = loggedIn;
              codeElementBrowserViewModel.ActiveFileId = stateService.ActiveFileId;
            }
          }
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Failed to update CodeElementBrowserViewModel auth state");
          SentrySdk.CaptureException(ex);
        }

        // Runs on each idle pass. True enables each of the four feature buttons that is set and
        // labels the auth button Logout; false disables them and shows Login.
        State.SetButtons(loggedIn);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error while checking auth");
        SentrySdk.CaptureException(ex);
      }
    }

    private BitmapImage ResizeImage(BitmapImage image)
    {
      image.DecodePixelHeight = 32;
      image.DecodePixelWidth = 32;
      return image;
    }

    #region Utilities

    private static string _assemblyPath = Assembly.GetExecutingAssembly().Location;

    #endregion

  }
}
