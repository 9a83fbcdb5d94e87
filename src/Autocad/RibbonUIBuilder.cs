/*
 * Builds the plug-in's panel on the AutoCAD ribbon and holds the shared static state that later
 * commands read and change. CreateUI gets the ribbon and removes a legacy tab. It then finds the
 * add-ins tab, first through an alias in the loaded customization file and otherwise by scanning
 * tab names. It replaces any earlier panel with a fresh one and fills it with large buttons whose
 * images are decoded and re-rendered at 16 and 32 pixels. It returns false rather than throwing
 * when the ribbon or tab is not ready, which its log messages report as a retry. Five of the
 * buttons are stored in State, where SetButtons later changes their text or enablement; State also
 * tracks the companion app processes that LaunchProcess starts or brings forward and that
 * KillProcess and ShutDownProcesses close.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MiteRix.Autocad;
using MiteRix.Core;
using Microsoft.Extensions.Configuration;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using MiteRix.Core.Logging;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using Microsoft.Extensions.Logging;
using Sentry;
using Exception = System.Exception;

namespace MiteRix.Autocad
{
    /// <summary>
    /// Stateless apart from its lazily created logger, so CreateUI can be called again on the same
    /// instance after it returns false.
    /// </summary>
    public class RibbonUIBuilder
    {
        /// <summary>
        /// Exact titles, compared ignoring case, that MatchesPlugInsTabName accepts before it falls
        /// back to its substring checks.
        /// </summary>
        private static readonly string[] PlugInsTabDisplayNames =
        {
            "Add-Ins",
            "Plug-ins",
            "Add.ins"
        };

        /// <summary>
        /// Alias that GetPlugInsTabFromCui looks up among the ribbon tabs of the main customization
        /// file, before any name-based scan is tried.
        /// </summary>
        const string PlugInsTabCuiAlias = "ID_ADDINSTAB";

        ILogger? _loggerInstance;

        /// <summary>
        /// The logger is created on first use and reused afterwards; GetType() names it after the
        /// runtime type of the instance.
        /// </summary>
        private ILogger Logger => _loggerInstance ??= HostLogging.GetLogger(GetType());

        /// <summary>
        /// Returns true once the panel and all nine buttons are on the tab. It returns false when
        /// the ribbon or the add-ins tab is not available yet, or when any step throws.
        /// </summary>
        public bool CreateUI()
        {
            try
            {
                Logger.LogInformation("Creating UI");

                var state = AppHostProvider.GetService<IStateService>();

                // Read once here. It only sets the buttons' initial text and enablement; later
                // login changes reach the buttons through State.SetButtons.
                var loggedIn = state.ActiveUser.AuthState == Core.Shared.Domain.AuthState.AUTHORIZED;

                var configuration = AppHostProvider.GetService<IConfiguration>();

                var supportUrl = configuration.GetValue<string>("supportURL");

                Logger.LogInformation("Creating Ribbon Panel on Add-Ins tab");

                var ribbonControl = ComponentManager.Ribbon;
                // The ribbon may not exist yet while AutoCAD is still starting, so this is
                // reported as not ready instead of as an error.
                if (ribbonControl == null)
                {
                    Logger.LogWarning("RibbonControl is null; will retry.");
                    return false;
                }

                Logger.LogInformation($"RibbonControl found. Total tabs: {ribbonControl.Tabs.Count}");

                // Runs on every call and does nothing when the legacy tab is absent, so repeated
                // calls are harmless.
                RemoveLegacyCustomTab(ribbonControl);

                var plugInsTab = GetPlugInsTab(ribbonControl);
                if (plugInsTab == null)
                {
                    // Every tab's title, id and automation name is written to the log so an
                    // unmatched tab name can be spotted there.
                    LogAvailableRibbonTabs(ribbonControl);
                    Logger.LogWarning("Add-Ins ribbon tab not found; will retry.");
                    return false;
                }

                // Any panel left by an earlier call is removed first, so a retried call does not
                // duplicate the buttons.
                var panelSource = GetOrAddPanel(plugInsTab);


                // The returned button is kept in State so SetButtons can switch its label between
                // Login and Logout without rebuilding the ribbon.
                State.AuthButton = CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = loggedIn ? "Logout" : "Login",
                    ToolTip = loggedIn ? "Log out of your Digital Codes account." : "Log into your Digital Codes account.",
                    ImageData = MiteRix.UI.Assets.Resources.Login,
                    CommandName = "MITERIX_AUTH",
                    LogName = "Auth",
                    IsEnabled = true
                });

                // The embedded line break splits the label over two lines; buttons are added in
                // call order, which is the order they appear in the panel.
                State.ProjectInfoButton = CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = " My \n Projects",
                    ToolTip = "View and manage your projects in Digital Codes Premium.",
                    ImageData = MiteRix.UI.Assets.Resources.ProjectInfo,
                    CommandName = "MITERIX_PROJECTINFO",
                    LogName = "My Projects",
                    IsEnabled = loggedIn
                });

                State.CodesLibraryButton = CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = " Codes \nLibrary",
                    ToolTip = "Access the building codes, standards and more exclusive content along with search, bookmarking, and note taking.",
                    ImageData = MiteRix.UI.Assets.Resources.CodesLibrary,
                    CommandName = "MITERIX_CODESLIBRARY",
                    LogName = "Code Library",
                    IsEnabled = loggedIn
                });

                // Not stored in State, so this button stays enabled whatever the login state; the
                // same holds for Quick Consult, Plan Review and Help.
                CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = "AI Nav",
                    ToolTip = "Get helpful answers to your basic compliance requirement questions anytime with this AI-powered tool.",
                    ImageData = MiteRix.UI.Assets.Resources.AINavigator,
                    CommandName = "MITERIX_AI",
                    LogName = "AI Navigator",
                    IsEnabled = true
                });

                // Starts disabled when logged out; SetButtons enables it after login together with
                // the other three stored feature buttons.
                State.AttachmentBrowserButton = CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = " Code Element\n Browser",
                    ToolTip ="Select and insert code excerpts directly into your drawing\r\nto support compliance annotations.",
                    ImageData = MiteRix.UI.Assets.Resources.Elements,
                    CommandName = "MITERIX_ATTACHMENTBROWSER",
                    LogName = "Attachment Browser",
                    IsEnabled = loggedIn
                });

                State.SyncScheduleButton = CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = "Code \n Block",
                    ToolTip = "Insert a CODE REVIEW summary (project info and applicable codes) from the active project at a point you pick.",
                    ImageData = MiteRix.UI.Assets.Resources.Schedule,
                    CommandName = "MITERIX_SYNCSCHEDULE",
                    LogName = "Sync Schedule",
                    IsEnabled = loggedIn
                });

                CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = "Quick \nConsult",
                    ToolTip = "For-fee service to consult with a Building Codes Expert.",
                    ImageData = MiteRix.UI.Assets.Resources.Consultations,
                    CommandName = "MITERIX_CONSULTATION",
                    LogName = "Consult",
                    IsEnabled = true
                });

                CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = "Plan \n Review",
                    ToolTip = "Verify Your Building Plans are Compliant.",
                    ImageData = MiteRix.UI.Assets.Resources.PlanReview,
                    CommandName = "MITERIX_PLANREVIEW",
                    LogName = "Plan Review",
                    IsEnabled = true
                });


                CreateButton(panelSource, new RibbonButtonConfig
                {
                    Text = "Help",
                    ToolTip = "Help and Support Documentaton",
                    ImageData = MiteRix.UI.Assets.Resources.Help,
                    CommandName = "MITERIX_SUPPORT",
                    LogName = "Support",
                    IsEnabled = true
                });

                Logger.LogInformation($"UI created successfully on ribbon tab '{plugInsTab.Title}' with {panelSource.Items.Count} items.");
                Logger.LogInformation($"Ribbon tab visible: {plugInsTab.IsVisible}, Tab ID: {plugInsTab.Id}");

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and sent to Sentry, then reported as false just like the
                // not-ready cases.
                Logger.LogError(ex, "Error creating UI");
                SentrySdk.CaptureException(ex);
                return false;
            }
        }

        /// <summary>
        /// Per-button settings passed to CreateButton; LogName is used only in the image-creation
        /// log messages.
        /// </summary>
        private class RibbonButtonConfig
        {
            public string Text { get; set; }
            public string ToolTip { get; set; }
            public byte[] ImageData { get; set; }
            public string CommandName { get; set; }
            public string LogName { get; set; }
            /// <summary>
            /// Defaults to enabled, but every button in CreateUI sets it explicitly.
            /// </summary>
            public bool IsEnabled { get; set; } = true;
        }

        /// <summary>
        /// Removes a whole tab that has the same title as the panel this class builds; a missing
        /// tab is not an error.
        /// </summary>
        private void RemoveLegacyCustomTab(RibbonControl ribbonControl)
        {
            var legacyTab = ribbonControl.FindTab("International Code Council");
            if (legacyTab == null)
            {
                return;
            }

            ribbonControl.Tabs.Remove(legacyTab);
            Logger.LogInformation("Removed legacy ribbon tab: International Code Council");
        }

        /// <summary>
        /// The customization-file alias is tried first, and the name scan runs only when that
        /// lookup returns null, including when it failed with an exception.
        /// </summary>
        private RibbonTab? GetPlugInsTab(RibbonControl ribbonControl)
        {
            var tabFromCui = GetPlugInsTabFromCui(ribbonControl);
            if (tabFromCui != null)
            {
                return tabFromCui;
            }

            // Returns the first tab in ribbon order that matches, so a later tab with a matching
            // name is ignored.
            foreach (var tab in ribbonControl.Tabs)
            {
                if (IsPlugInsTab(tab))
                {
                    Logger.LogInformation($"Found Add-Ins ribbon tab by scan: Title='{tab.Title}', Id='{tab.Id}', AutomationName='{tab.AutomationName}'");
                    return tab;
                }
            }

            return null;
        }

        private RibbonTab? GetPlugInsTabFromCui(RibbonControl ribbonControl)
        {
            try
            {
                // MENUNAME holds the path of the main customization file; an empty value ends the
                // lookup here so the name scan is used instead.
                var cuiName = Convert.ToString(Application.GetSystemVariable("MENUNAME"));
                if (string.IsNullOrWhiteSpace(cuiName))
                {
                    return null;
                }

                // The variable may omit the extension; for example a value ending in "\custom"
                // becomes "\custom.cuix" before the file is opened.
                if (!cuiName.EndsWith(".cuix", StringComparison.OrdinalIgnoreCase))
                {
                    cuiName += ".cuix";
                }

                // Reads the customization file; failures here or in the alias lookup are caught
                // below.
                var customization = new Autodesk.AutoCAD.Customization.CustomizationSection(cuiName);
                var plugInsTabSource = customization.MenuGroup.RibbonRoot.FindTabWithAlias(PlugInsTabCuiAlias);

                if (plugInsTabSource == null)
                {
                    Logger.LogInformation($"CUI alias '{PlugInsTabCuiAlias}' was not found in {cuiName}.");
                    return null;
                }

                // Tries the element id, then the id, then the name of the tab definition; blank
                // values are skipped and the first one that FindTab resolves on the live ribbon
                // wins.
                foreach (var tabId in new[] { plugInsTabSource.ElementID, plugInsTabSource.Id, plugInsTabSource.Name })
                {
                    if (string.IsNullOrWhiteSpace(tabId))
                    {
                        continue;
                    }

                    var tab = ribbonControl.FindTab(tabId);
                    if (tab != null)
                    {
                        Logger.LogInformation($"Found Add-Ins ribbon tab via CUI alias '{PlugInsTabCuiAlias}' (Id='{tabId}').");
                        return tab;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a warning, because the null returned below lets GetPlugInsTab fall back to
                // scanning tab names.
                Logger.LogWarning(ex, "Could not resolve Add-Ins ribbon tab from CUI.");
            }

            return null;
        }

        /// <summary>
        /// The id is checked before the title and automation name; a null tab never matches.
        /// </summary>
        private static bool IsPlugInsTab(RibbonTab? tab)
        {
            if (tab == null)
            {
                return false;
            }

            if (MatchesPlugInsTabName(tab.Id))
            {
                return true;
            }

            if (MatchesPlugInsTabName(tab.Title) ||
                MatchesPlugInsTabName(tab.AutomationName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blank values never match. For example "Add-ins" equals the listed "Add-Ins" ignoring
        /// case, and "ID_ADDINSTAB" fails the exact checks but contains "ADDINS", so both return
        /// true.
        /// </summary>
        private static bool MatchesPlugInsTabName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            foreach (var displayName in PlugInsTabDisplayNames)
            {
                if (value.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return value.IndexOf("ADDINS", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   value.IndexOf("ADD_INS", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   value.IndexOf("PLUGINS", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   value.IndexOf("PLUG_INS", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Diagnostic only; called when no add-ins tab was found, just before CreateUI returns
        /// false.
        /// </summary>
        private void LogAvailableRibbonTabs(RibbonControl ribbonControl)
        {
            foreach (var tab in ribbonControl.Tabs)
            {
                Logger.LogInformation($"Ribbon tab: Title='{tab.Title}', Id='{tab.Id}', AutomationName='{tab.AutomationName}'");
            }
        }

        private RibbonPanelSource GetOrAddPanel(RibbonTab ribbonTab)
        {
            // Runs backwards so RemoveAt does not shift an unvisited panel into the index just
            // handled; going forwards, two matching panels at 2 and 3 would leave the one moved to
            // 2 behind.
            for (var i = ribbonTab.Panels.Count - 1; i >= 0; i--)
            {
                if (ribbonTab.Panels[i].Source?.Title == "International Code Council")
                {
                    Logger.LogInformation("Removing existing ribbon panel: International Code Council");
                    ribbonTab.Panels.RemoveAt(i);
                }
            }

            var panelSource = new RibbonPanelSource
            {
                Title = "International Code Council"
            };

            // The new panel is appended after whatever panels remain on the tab, and its source is
            // returned so buttons can be added to it.
            ribbonTab.Panels.Add(new RibbonPanel { Source = panelSource });
            return panelSource;
        }

        /// <summary>
        /// Every button is large, vertical and labelled; the command name is wrapped in a
        /// RibbonCommandHandler that runs it when the button is clicked.
        /// </summary>
        private RibbonButton CreateButton(RibbonPanelSource panelSource, RibbonButtonConfig config)
        {
            // Either image may be null; the button is still created and added, just without that
            // image.
            var (smallImage, largeImage) = CreateAndLogButtonImages(config.ImageData, config.LogName);

            var button = new RibbonButton
            {
                Text = config.Text,
                ToolTip = config.ToolTip,
                Image = smallImage,
                LargeImage = largeImage,
                Orientation = System.Windows.Controls.Orientation.Vertical,
                CommandHandler = new RibbonCommandHandler(config.CommandName),
                ShowText = true,
                Size = RibbonItemSize.Large,
                IsEnabled = config.IsEnabled
            };

            panelSource.Items.Add(button);
            return button;
        }

        /// <summary>
        /// Renders the same bytes twice, at 16x16 for Image and 32x32 for LargeImage; a failure on
        /// one size leaves that image null without stopping the other.
        /// </summary>
        private (BitmapSource? SmallImage, BitmapSource? LargeImage) CreateAndLogButtonImages(byte[] imageData, string buttonName)
        {
            BitmapSource? smallImage = null;
            BitmapSource? largeImage = null;

            try
            {
                Logger.LogInformation("Creating images for " + buttonName + " button");

                // Null or empty data returns two nulls right away, with a warning instead of an
                // error.
                if (imageData == null || imageData.Length == 0)
                {
                    Logger.LogWarning(buttonName + " button: No image data provided");
                    return (null, null);
                }

                smallImage = CreateResizedImage(imageData, 16, 16);

                if (smallImage != null)
                {
                    Logger.LogInformation($"{buttonName} button small image created successfully - Width: {smallImage.Width}, Height: {smallImage.Height}, PixelWidth: {smallImage.PixelWidth}, PixelHeight: {smallImage.PixelHeight}");
                }
                else
                {
                    Logger.LogWarning(buttonName + " button: Small image conversion resulted in null");
                }


                largeImage = CreateResizedImage(imageData, 32, 32);

                if (largeImage != null)
                {
                    Logger.LogInformation($"{buttonName} button large image created successfully - Width: {largeImage.Width}, Height: {largeImage.Height}, PixelWidth: {largeImage.PixelWidth}, PixelHeight: {largeImage.PixelHeight}");
                }
                else
                {
                    Logger.LogWarning(buttonName + " button: Large image conversion resulted in null");
                }
            }
            catch (Exception ex)
            {
                // Whatever was built before the exception is still returned; for example a small
                // image made before a failure gives (small, null).
                Logger.LogError(ex, "Error creating images for {ButtonName} button", buttonName);
                SentrySdk.CaptureException(ex);
            }


            return (smallImage, largeImage);
        }

        /// <summary>
        /// Create a resized image using WPF rendering with high quality and customizable scaling
        /// </summary>
        /// <param name="imageData">The raw image data</param>
        /// <param name="width">Target width in pixels</param>
        /// <param name="height">Target height in pixels</param>
        /// <returns>Resized BitmapSource or null if error</returns>
        private BitmapSource? CreateResizedImage(byte[] imageData, int width, int height)
        {

            try
            {
                using var stream = new MemoryStream(imageData);
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the MemoryStream can be
                // disposed when this method returns without losing the pixels.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                // Setting both decode sizes makes the decoder produce exactly width by height
                // pixels.
                bitmapImage.DecodePixelWidth = width;
                bitmapImage.DecodePixelHeight = height;
                bitmapImage.EndInit();

                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    context.DrawImage(bitmapImage, new Rect(0, 0, width, height));
                }

                // At 96 DPI one device-independent unit is one pixel, so Width and PixelWidth both
                // come out as 16 for the small image and 32 for the large one, as the log lines
                // show.
                var renderBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                renderBitmap.Render(visual);
                // Freezing makes the bitmap read-only so the ribbon can use it from any thread
                // without copying.
                renderBitmap.Freeze();

                return renderBitmap;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error resizing image to {Width}x{Height}", width, height);
                SentrySdk.CaptureException(ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Process-wide shared state: CreateUI fills in the button references, and commands elsewhere
    /// read and update the process and document fields.
    /// </summary>
    public static class State
    {
        /// <summary>
        /// Primary entry point for logging.
        /// </summary>
        private static ILogger? _loggerInstance;
        static ILogger Logger => _loggerInstance ??= HostLogging.GetLogger(typeof(State));

        /// <summary>
        /// Plain public fields rather than properties, so they can be passed by ref to
        /// LaunchProcess and KillProcess, which replace or clear them.
        /// </summary>
        public static Process? AboutWindowProcess;

        public static Process? ProjectInfoWindowProcess;

        public static Process? ProjectSelectorWindowProcess;



        public static Process? LoginWindowProcess;

        public static Core.Domain.Project? ActiveProjectInfo { get; set; }
        /// <summary>
        /// The dwg/Activedocument instance
        /// </summary>
        public static Document? ActiveDocument { get; set; }

        /// <summary>
        /// Null until CreateUI stores the buttons, which is why SetButtons checks each one before
        /// using it.
        /// </summary>
        public static RibbonButton? AuthButton { get; set; } = null;
        public static RibbonButton? CodesLibraryButton { get; set; } = null;
        public static RibbonButton? ProjectInfoButton { get; set; } = null;
        public static RibbonButton? AttachmentBrowserButton { get; set; } = null;
        public static RibbonButton? SyncScheduleButton { get; set; } = null;
        public static string? VersionInfo { get; set; }

        /// <summary>
        /// Mirrors the login-dependent setup in CreateUI: the auth button's label and tooltip flip,
        /// and the four feature buttons are enabled only when logged in.
        /// </summary>
        public static void SetButtons(bool loggedIn)
        {
            if (AuthButton != null)
            {
                AuthButton.ToolTip = loggedIn ? "Log out of your Digital Codes account." : "Log into your Digital Codes account.";
                AuthButton.Text = loggedIn ? "Logout" : "Login";
            }
            if (CodesLibraryButton != null)
            {
                CodesLibraryButton.IsEnabled = loggedIn;
            }
            if (ProjectInfoButton != null)
            {
                ProjectInfoButton.IsEnabled = loggedIn;
            }
            if (AttachmentBrowserButton != null)
            {
                AttachmentBrowserButton.IsEnabled = loggedIn;
            }
            if (SyncScheduleButton != null)
            {
                SyncScheduleButton.IsEnabled = loggedIn;
            }
        }

        /// <summary>
        /// Launch the companion app process, or bring it to the front if it is already running
        /// </summary>
        /// <param name="process">The process reference to start or reuse</param>
        /// <param name="appArgument">The argument passed to the app</param>
        public static void LaunchProcess(ref Process process, string appArgument)
        {
            // A null reference is logged as "none"; otherwise the id of the currently tracked
            // process is logged.
            Logger.LogInformation("Starting process " + (process?.Id.ToString() ?? "none"));

            // The companion executable is resolved from the common resources folder of the
            // assembly that contains this code.
            var resourcePath = Core.Providers.ResourcePathProvider.GetCommonResourcesPath(Assembly.GetExecutingAssembly());
            var path = Path.Combine(resourcePath, "MiteRix.App.exe");

            // Once HasExited is true, WaitForExit returns without blocking, and the exited
            // process's id is logged before it is reused (its name can no longer be read).
            if (process != null && process.HasExited)
            {
                process.WaitForExit();
                Logger.LogInformation($"Process is {process.Id}");
            }

            // Three cases: no process yet, so start one; a tracked process that has exited, so
            // start a replacement; a running process, so bring its window forward instead of
            // starting a second copy.
            if (process == null)
            {
                Logger.LogInformation("Process is null, recreating for " + appArgument + " at " + path);
                Process newProcess = new Process();
                newProcess.StartInfo.FileName = path;
                newProcess.StartInfo.Arguments = appArgument;
                newProcess.StartInfo.UseShellExecute = true;
                // EnableRaisingEvents is needed for the Exited handler below to be called.
                newProcess.EnableRaisingEvents = true;
                newProcess.Exited += Process_Exited;
                newProcess.ErrorDataReceived += Process_ErrorDataReceived;
                newProcess.Start();
                process = newProcess;
                Logger.LogInformation($"Created process is {process.ProcessName} {process.Id}");
            }
            else if (process.HasExited)
            {
                Logger.LogInformation($"Process {process.Id} was created but had exited, restarting");
                // The replacement comes from the static Process.Start overload, so the handlers
                // attached in the first branch are not attached to it.
                process = System.Diagnostics.Process.Start(path, appArgument);
                Logger.LogInformation($"Process is now {process.ProcessName} {process.Id}");
            }
            else
            {
                Logger.LogInformation($"Process is already running and had not exited {process.ProcessName} {process.Id}");
                // The app argument is not passed on when the process is already running; the
                // existing window is just restored and focused.
                WindowHelper.BringProcessToFront(process);
            }
        }


        /// <summary>
        /// A running process is asked to close; either way this side's handle is released and the
        /// caller's reference cleared.
        /// </summary>
        public static void KillProcess(ref Process process)
        {
            if (process == null)
            {
                return;
            }
            // CloseMainWindow only asks the window to close and does not wait for the process to
            // end.
            if (!process.HasExited)
            {
                process.CloseMainWindow();
            }
            process.Close();
            // Clearing the caller's reference makes the next LaunchProcess call start a fresh
            // process.
            process = null;
        }

        /// <summary>
        /// Only logs; the error text in the event data is not recorded.
        /// </summary>
        private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Logger.LogInformation("Process errored ");
            return;
        }

        /// <summary>
        /// Only logs; the tracked field is not cleared here, and LaunchProcess detects an exit
        /// through HasExited instead.
        /// </summary>
        private static void Process_Exited(object sender, EventArgs e)
        {
            Logger.LogInformation("Process Exited ");
            return;
        }

        /// <summary>
        /// Applies the same close-request, handle-release and clear sequence to each of the four
        /// tracked window processes.
        /// </summary>
        public static void ShutDownProcesses()
        {
            if (AboutWindowProcess != null)
            {
                AboutWindowProcess.CloseMainWindow();
                AboutWindowProcess.Close();
                AboutWindowProcess = null;
            }
            if (ProjectInfoWindowProcess != null)
            {
                ProjectInfoWindowProcess.CloseMainWindow();
                ProjectInfoWindowProcess.Close();
                ProjectInfoWindowProcess = null;
            }
            if (ProjectSelectorWindowProcess != null)
            {
                ProjectSelectorWindowProcess.CloseMainWindow();
                ProjectSelectorWindowProcess.Close();
                ProjectSelectorWindowProcess = null;
            }
            if (LoginWindowProcess != null)
            {
                LoginWindowProcess.CloseMainWindow();
                LoginWindowProcess.Close();
                LoginWindowProcess = null;
            }
        }

        /// <summary>
        /// Helper class that restores a window and brings it to the front
        /// </summary>
        public static class WindowHelper
        {
            /// <summary>
            /// The ShowWindow command that restores a minimized window to its previous size and
            /// position.
            /// </summary>
            private const int SW_RESTORE = 9;
            [System.Runtime.InteropServices.DllImport("User32.dll")]
            private static extern bool SetForegroundWindow(IntPtr handle);
            [System.Runtime.InteropServices.DllImport("User32.dll")]
            private static extern bool ShowWindow(IntPtr handle, int nCmdShow);
            [System.Runtime.InteropServices.DllImport("User32.dll")]
            private static extern bool IsIconic(IntPtr handle);

            /// <summary>
            /// Brings the process gui interface to the front of all other interfaces and in focus
            /// </summary>
            /// <param name="process">The process to bring to the front</param>
            public static void BringProcessToFront(System.Diagnostics.Process process)
            {
                // IsIconic reports whether the main window is minimized; only then is it restored,
                // and in both cases it is asked to become the foreground window.
                IntPtr handle = process.MainWindowHandle;
                if (IsIconic(handle))
                {
                    ShowWindow(handle, SW_RESTORE);
                }

                SetForegroundWindow(handle);
            }
        }
    }
}
