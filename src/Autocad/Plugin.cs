/*
 * Boots logging and error reporting as AutoCAD loads this add-in, starts the application host, and
 * then keeps the add-in's shared state in step with AutoCAD's drawing lifecycle. Activating or
 * creating a drawing ties it to a file id stored in its database, creating one if missing, and
 * pushes that id into the state service and the tools panel view model; destroying the active
 * drawing clears them. The Idle handler retries building the ribbon up to a fixed limit and
 * refreshes authentication and button state on each pass. Terminate stops processes, the host and
 * error reporting in that order. A small ICommand sends a named command to the active drawing.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using MiteRix.Autocad;
using MiteRix.Autocad.Repos;
using MiteRix.Core.Providers;
using MiteRix.Core.Services;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace MiteRix.Autocad
{
    /// <summary>
    /// AutoCAD constructs this class when the assembly loads, then calls Initialize; Terminate runs
    /// when AutoCAD unloads it.
    /// </summary>
    public class Plugin : IExtensionApplication
    {
        private RibbonUIBuilder _ribbonUIBuilder;
        /// <summary>
        /// Becomes true once the ribbon is built or the retry limit is reached, after which
        /// Application_Idle skips ribbon work.
        /// </summary>
        private bool _ribbonInitialized = false;
        private int _ribbonInitAttempts = 0;
        /// <summary>
        /// Counted in Idle events, not time: the 60th failed CreateUI call ends the retries.
        /// </summary>
        private const int MaxRibbonInitAttempts = 60;

        public Plugin()
        {
            // This runs in the constructor so the bootstrap logger exists before Initialize, whose
            // catch block relies on it even when the host never starts.
            MiteRix.Core.Observability.AddInBootstrap.InitializeEarly(
                System.Reflection.Assembly.GetExecutingAssembly(),
                MiteRix.Core.Constants.LOG4NET_ACAD_CONFIG_PATH,
                "acad");
            MiteRix.Core.Observability.AddInBootstrap.GetLogger(typeof(Plugin)).Info("Created");
        }

        //
        // Core AutoCAD methods
        //

        public void Initialize()
        {
            try
            {
                var log = MiteRix.Core.Observability.AddInBootstrap.GetLogger(typeof(Plugin));
                log.Info("Started");
                log.Info("MiteRix Started Up");
                // Cloud error reporting starts before the host so host start-up failures can go
                // through ReportException in the catch below, which reuses these names.
                MiteRix.Core.Observability.AddInBootstrap.InitializeCloud(
                    System.Reflection.Assembly.GetExecutingAssembly(),
                    "autocad-plugin",
                    "MiteRix-AutoCAD-@");

                // The host must be running before _logger is fetched and before any event handler
                // resolves services through AppHostProvider.
                AppHostProvider.Start(
                    configureServices: AutocadHostHelper.AddAutocadServices,
                    configureLogging: AutocadHostHelper.ConfigureLogging);

                // The static _logger is assigned only here, and RegisterEvents and the handlers
                // use it without a null check, so they must run after this line.
                _logger = MiteRix.Core.Logging.HostLogging.GetLogger<Plugin>();
                
                // If registration fails it rethrows into the catch below, so buildVersionInfo is
                // skipped and the completion message is not logged.
                RegisterEvents();
                
                buildVersionInfo();

                _logger.LogInformation("MiteRix Initialization Complete");
            }
            catch (Exception ex)
            {
                MiteRix.Core.Observability.AddInBootstrap.GetLogger(typeof(Plugin))
                    .Error("Error during plugin startup", ex);
                MiteRix.Core.Observability.AddInBootstrap.ReportException(
                    ex,
                    "Error during plugin startup",
                    "autocad-plugin",
                    "MiteRix-AutoCAD-@");
                // Startup errors are shown to the user and swallowed, so AutoCAD keeps running
                // even if the add-in's features are missing.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public void Terminate()
        {
            try
            {
                // _logger is set only after the host starts; if Initialize failed before that,
                // nothing is logged here.
                _logger?.LogInformation("MiteRix Shutting Down");

                // Error reporting is closed last so that failures in stopping processes or the
                // host can still be captured by the catch below.
                State.ShutDownProcesses();

                AppHostProvider.Stop();

                Sentry.SentrySdk.Close();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error during plugin shutdown");

                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Static because the static _checkAuth writes to it as well.
        /// </summary>
        private static ILogger _logger;

        //
        // AutoCAD Event Handlers
        //

        private void RegisterEvents()
        {
            try
            {
                _logger.LogInformation("Registering AutoCAD events");
                
                var docManager = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
                docManager.DocumentActivated += DocumentManager_DocumentActivated;
                docManager.DocumentCreated += DocumentManager_DocumentCreated;
                docManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
                
                // Idle drives both the ribbon retries and the per-pass authentication refresh.
                Application.Idle += Application_Idle;
                
                _logger.LogInformation("AutoCAD events registered successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error registering AutoCAD events");
                
                Sentry.SentrySdk.CaptureException(ex);
                
                // The rethrow lets Initialize's catch report the failure and show it to the user.
                throw;
            }
        }

        private void DocumentManager_DocumentActivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            try
            {
                if (e.Document != null)
                {
                    _logger.LogInformation("Document activated: " + e.Document.Name);
                    // A newly created drawing is treated as the active one, just as on activation.
                    State.ActiveDocument = e.Document;
                    _updateActiveFileId(e.Document);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DocumentActivated handler");
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        private void DocumentManager_DocumentCreated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            try
            {
                if (e.Document != null)
                {
                    _logger.LogInformation("Document created: " + e.Document.Name);
                    State.ActiveDocument = e.Document;
                    _updateActiveFileId(e.Document);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DocumentCreated handler");
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        private void DocumentManager_DocumentToBeDestroyed(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            try
            {
                if (e.Document != null)
                {
                    _logger.LogInformation("Document to be destroyed: " + e.Document.Name);
                    
                    // Only closing the active drawing clears state; closing a background drawing
                    // leaves the current file id in place.
                    if (State.ActiveDocument == e.Document)
                    {
                        var stateService = AppHostProvider.GetService<IStateService>();
                        stateService.ActiveFileId = null;
                        // The tools panel may not be registered, so it is updated only when
                        // resolved.
                        var tp = AppHostProvider.GetService<MiteRix.UIComponents.Controls.ToolsPanel.ToolsPanelViewModel>();
                        if (tp != null) tp.ActiveFileId = null;
                        State.ActiveDocument = null;
                        
                        _logger.LogInformation("Cleared active file ID and document");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DocumentToBeDestroyed handler");
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        private void _updateActiveFileId(Autodesk.AutoCAD.ApplicationServices.Document document)
        {
            try
            {
                if (document == null)
                {
                    _logger.LogDebug("Document is null, skipping file ID update");
                    return;
                }

                _logger.LogInformation("Updating active file ID for document: " + document.Name);

                // The file id is persisted inside the drawing's database. A drawing with none gets
                // a new GUID written here, so later activations of the same drawing read that GUID
                // back instead of creating another.
                var repo = new AttachmentDictionaryRepo(document.Database);
                var fileId = repo.GetAttachedFileId();
                
                if (string.IsNullOrEmpty(fileId))
                {
                    fileId = Guid.NewGuid().ToString();
                    repo.SetAttachedFileId(fileId);
                    
                    _logger.LogInformation("Created new attachment file ID: " + fileId);
                }
                
                var stateService = AppHostProvider.GetService<IStateService>();
                stateService.ActiveFileId = fileId;
                var tp = AppHostProvider.GetService<MiteRix.UIComponents.Controls.ToolsPanel.ToolsPanelViewModel>();
                // The state service and the tools panel each hold their own copy of the id, and
                // both are updated together here and in the destroy handler.
                if (tp != null) tp.ActiveFileId = fileId;
                
                _logger.LogInformation("Successfully updated active file ID to: " + fileId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating active file ID for document {DocumentName}", document?.Name);
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                // Example: CreateUI returning false on passes 1 to 59 only raises the count; the
                // 60th failure sets the flag and logs an error, and no further attempts are made.
                if (!_ribbonInitialized)
                {
                    if (_ribbonUIBuilder == null)
                    {
                        _ribbonUIBuilder = new RibbonUIBuilder();
                    }

                    if (_ribbonUIBuilder.CreateUI())
                    {
                        _ribbonInitialized = true;
                        _logger.LogInformation("Ribbon initialization complete");
                    }
                    else
                    {
                        _ribbonInitAttempts++;
                        if (_ribbonInitAttempts >= MaxRibbonInitAttempts)
                        {
                            _ribbonInitialized = true;
                            _logger.LogError($"Ribbon initialization failed after {MaxRibbonInitAttempts} attempts.");
                        }
                    }
                }

                // Runs on every Idle pass, whether or not the ribbon is ready.
                _checkAuth();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during idle");
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        private static void _checkAuth()
        {
            try
            {
                var stateService = AppHostProvider.GetService<IStateService>();
                if (stateService?.ActiveUser != null)
                {
                    // The observability context is refreshed from the current user on each pass so
                    // reports carry the signed-in user.
                    MiteRix.Core.Observability.ObservabilityContext.Instance.RefreshFromActiveUser(stateService.ActiveUser);
                }
                var isAuthenticated = stateService?.ActiveUser?.AuthState ==
                                      MiteRix.Core.Shared.Domain.AuthState.AUTHORIZED;
                
                // A separate try keeps a tools-panel failure from stopping State.SetButtons below.
                try
                {
                    var tp = AppHostProvider.GetService<MiteRix.UIComponents.Controls.ToolsPanel.ToolsPanelViewModel>();
                    if (tp != null && stateService != null)
                    {
                        // Only an authenticated result is written to the panel; a false result
                        // leaves its IsAuthenticated value unchanged.
                        if (isAuthenticated)
                        {
                            tp.IsAuthenticated = isAuthenticated;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to update ToolsPanelViewModel auth state");
                    
                    Sentry.SentrySdk.CaptureException(ex);
                }

                // When the state service or its user is missing, isAuthenticated is false and the
                // buttons are set accordingly.
                State.SetButtons(isAuthenticated);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while checking auth");
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        private void buildVersionInfo()
        {
            try
            {
                // Example: version 24.3 gives "AutoCAD 24.3".
                var version = Application.Version;
                var major = version.Major;
                var minor = version.Minor;
                
                State.VersionInfo = $"AutoCAD {major}.{minor}";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error building version info");
                
                Sentry.SentrySdk.CaptureException(ex);
            }
        }
    }

    /// <summary>
    /// Lets a ribbon button run an AutoCAD command by name through WPF's ICommand.
    /// </summary>
    public class RibbonCommandHandler : ICommand
    {
        private string _commandName;
        
        /// <summary>
        /// The name is stored as given, without validation.
        /// </summary>
        public RibbonCommandHandler(string commandName)
        {
            _commandName = commandName;
        }
        
        /// <summary>
        /// The accessors are empty because CanExecute is constant, so there is never a change to
        /// signal.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
        
        public bool CanExecute(object parameter)
        {
            return true;
        }
        
        /// <summary>
        /// The leading dot tells AutoCAD to use the built-in command even if it has been redefined,
        /// and the trailing space acts as Enter. The true flag activates the document, and the last
        /// two flags skip inactive-document handling and echoing.
        /// </summary>
        public void Execute(object parameter)
        {
            try
            {
                // Execute the command directly 
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.SendStringToExecute(
                    "." + _commandName + " ", true, false, false);
            }
            catch (Exception ex)
            {
                // With no active document there is no command line to write to.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                    "\nError executing command: " + ex.Message + "\n");
            }
        }
    }
}
