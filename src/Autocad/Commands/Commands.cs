/*
 * Registers AutoCAD commands for the plugin's ribbon: an about window, a login/logout toggle, a
 * palette-set toggle, and five commands that open a configured web address. Except for the
 * attachment browser, each entry method calls the base class's RunHostedCommand and keeps the
 * command's own work in a DoCommand override. Any exception is logged and its message shown in a
 * message box. The link commands share one flow: record a ribbon-command telemetry event with
 * State.VersionInfo, read a URL from IConfiguration, then open it through the shell. Services are
 * fetched from AppHostProvider on every run rather than held in fields.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MiteRix.Autocad.PaletteSets;
using MiteRix.Autocad.Shared.Commands;
using MiteRix.Core.Logging;
using MiteRix.Core.Observability;
using MiteRix.Core.Observability.Contracts;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.UIComponents.Controls.ToolsPanel;
namespace MiteRix.Autocad.Commands;

public class ShowAboutCommand : BaseCommand
{
   /// <summary>
   /// The attribute makes Execute the entry point for MITERIX_ABOUT typed at the AutoCAD prompt;
   /// the other commands below follow the same pattern with their own names.
   /// </summary>
   [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_ABOUT")]
    public void Execute() 
    {
        try
        {
            RunHostedCommand();
        }
        catch (System.Exception ex)
        {
            // The null-conditional keeps a missing Logger from throwing a second exception inside
            // the handler, so the message box is still reached.
            Logger?.LogError(ex, "Command failed");
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    protected override void DoCommand() 
    {
        Logger.LogInformation("ShowAboutCommand Pressed");
        // AboutWindowProcess is passed by ref, so LaunchProcess can assign the process it works
        // with back into State's own field rather than a copy.
        State.LaunchProcess(ref State.AboutWindowProcess, "ABOUT");
    }
}

public class ShowAiCommand : BaseCommand
{
   [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_AI")]
    public void Execute() 
    {
        try
        {
            RunHostedCommand();
        }
        catch (System.Exception ex)
        {
            Logger?.LogError(ex, "Command failed");
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    protected override void DoCommand()
    {
        Logger.LogInformation("ShowAiCommand Pressed");
        var observability = AppHostProvider.GetService<IObservabilityService>();
        // Telemetry is recorded before the URL is read, so the click is tracked even when no
        // address is configured and nothing opens.
        ObservabilityTelemetry.TrackRibbonCommand(
            observability,
            "ai_navigator_command",
            State.VersionInfo);
        var configuration = AppHostProvider.GetService<IConfiguration>();

        // A missing key yields null, which the check below treats the same as an empty value.
        var urlString = configuration.GetValue<string>("aiNavigatorURL");
        // Null and empty values skip the launch; a value made only of spaces is not filtered and
        // still reaches ProcessStartInfo.
        if (urlString != null && urlString != string.Empty)
        {
            // With UseShellExecute true the operating system opens the URL with its default
            // handler; with it false, Process.Start would try to run the string as an executable
            // file.
            var psi = new ProcessStartInfo(urlString) { UseShellExecute = true };
            var proc = new Process { StartInfo = psi };
            // The Process is neither kept nor waited on, so the command returns as soon as the
            // handler has been started.
            proc.Start();
        }
    }
}


/// <summary>
/// Unlike the other commands, this one derives from HostCommandBase, does its work directly in
/// Execute, and reports problems on the active document's command line instead of in a message box.
/// </summary>
public class ShowAttachmentBrowserCommand : HostCommandBase
{
    [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_ATTACHMENTBROWSER")]
    public void Execute()
    {
        // BeginHostLogging runs outside the try block, so an exception it throws leaves the
        // command instead of reaching the handler below.
        BeginHostLogging();
        try
        {
            Logger.LogInformation("ShowAttachmentBrowserCommand executed");
            var observability = AppHostProvider.GetService<IObservabilityService>();
            ObservabilityTelemetry.TrackRibbonCommand(
                observability,
                "code_element_explorer_command",
                State.VersionInfo);
            // A null palette set falls to the else branch, which logs a warning and asks the user
            // to restart AutoCAD.
            var paletteSet = AppHostProvider.GetService<SYTAREXToolsPaletteSet>();
            if (paletteSet != null)
            {
                // This command keeps no visibility state of its own; each run simply calls Toggle
                // again.
                paletteSet.Toggle();
                Logger.LogInformation("AttachmentBrowser palette set toggled");
            }
            else
            {
                Logger.LogWarning("AttachmentBrowser palette set not found.");
                // MdiActiveDocument is null when no drawing is open, and the null-conditional then
                // skips the message without raising an error.
                Autodesk.AutoCAD.ApplicationServices.Core.Application
                    .DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                        "\nAttachmentBrowser palette set not found. Please restart AutoCAD.\n");
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogError(ex, "Error in ShowAttachmentBrowserCommand");
            // The exception is shown on the command line only as its message; the full exception
            // goes to the log on the line above.
            Autodesk.AutoCAD.ApplicationServices.Core.Application
                .DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                    $"\nError: {ex.Message}\n");
        }
    }
}

public class ShowAuthCommand : BaseCommand
{
  [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_AUTH")]
  public void Execute()
  {
    try
    {
      RunHostedCommand();
    }
    catch (System.Exception ex)
    {
      Logger?.LogError(ex, "Command failed");
      System.Windows.MessageBox.Show(ex.Message);
    }
  }

  protected override void DoCommand()
  {
    Logger.LogInformation("ShowAuthCommand Pressed");

    IStateService stateService = AppHostProvider.GetService<IStateService>();
    var toolsPanelViewModel = AppHostProvider.GetService<ToolsPanelViewModel>();
    var observability = AppHostProvider.GetService<IObservabilityService>();
    var observabilityContext = AppHostProvider.GetService<IObservabilityContext>();
    // The current AuthState picks the branch: AUTHORIZED and NEEDS_REFRESH count as signed in and
    // lead to logout, while every other state starts a login.
    var authState = stateService.ActiveUser.AuthState;

    if (authState == AuthState.AUTHORIZED ||
      authState == AuthState.NEEDS_REFRESH)
    {
      Logger.LogInformation("Doing Logout");
      // Logout is tracked before LogUserOut runs, so the event is recorded while the active user
      // is still signed in.
      ObservabilityTelemetry.TrackAuthLogout(observability, State.VersionInfo);
      stateService.ActiveUser.LogUserOut();
      // The observability context may be absent; when present it is refreshed from ActiveUser
      // after LogUserOut, so it reads the user's post-logout state.
      observabilityContext?.RefreshFromActiveUser(stateService.ActiveUser);
      // The panel flag, the launched-process shutdown and the button update happen only on the
      // logout branch, after the user object has already been logged out.
      toolsPanelViewModel.IsAuthenticated = false;
      State.ShutDownProcesses();
      State.SetButtons(false);
    }
    else
    {
      Logger.LogInformation("Doing LogIn");
      ObservabilityTelemetry.TrackAuthStarted(observability, State.VersionInfo);
      // Login only starts a process, stored into State.LoginWindowProcess through ref; AuthState,
      // the panel flag and the buttons are not changed here.
      State.LaunchProcess(ref State.LoginWindowProcess, "LOGIN");
    }
  }
}

public class ShowCodesLibraryCommand : BaseCommand
{
   [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_CODESLIBRARY")]
    public void Execute() 
    {
        try
        {
            RunHostedCommand();
        }
        catch (System.Exception ex)
        {
            Logger?.LogError(ex, "Command failed");
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    protected override void DoCommand()
    {
        Logger.LogInformation("ShowCodesLibraryCommand Pressed");
        var observability = AppHostProvider.GetService<IObservabilityService>();
        ObservabilityTelemetry.TrackRibbonCommand(
            observability,
            "codes_library_command",
            State.VersionInfo);
        var configuration = AppHostProvider.GetService<IConfiguration>();

        // Configuration keys are matched without regard to case, so "codesLibraryUrl" is found
        // even if the settings source spells the suffix differently.
        var urlString = configuration.GetValue<string>("codesLibraryUrl");
        if (urlString != null && urlString != string.Empty)
        {
            var psi = new ProcessStartInfo(urlString) { UseShellExecute = true };
            var proc = new Process { StartInfo = psi };
            proc.Start();
        }
    }
}

public class ShowCommunityCommand : BaseCommand
{
    [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_COMMUNITY")]
    public void Execute()
    {
        try
        {
            RunHostedCommand();
        }
        catch (System.Exception ex)
        {
            Logger?.LogError(ex, "Command failed");
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Same flow as the AI command, tracked as community_command and opening the communityURL
    /// setting.
    /// </summary>
    protected override void DoCommand()
    {
        Logger.LogInformation("ShowCommunityCommand Pressed");
        var observability = AppHostProvider.GetService<IObservabilityService>();
        ObservabilityTelemetry.TrackRibbonCommand(
            observability,
            "community_command",
            State.VersionInfo);
        var configuration = AppHostProvider.GetService<IConfiguration>();

        var urlString = configuration.GetValue<string>("communityURL");
        if (urlString != null && urlString != string.Empty)
        {
            var psi = new ProcessStartInfo(urlString) { UseShellExecute = true };
            var proc = new Process { StartInfo = psi };
            proc.Start();
        }
    }
}    


public class ShowConsultationCommand : BaseCommand
{
    [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_CONSULTATION")]
    public void Execute()
    {
        try
        {
            RunHostedCommand();
        }
        catch (System.Exception ex)
        {
            Logger?.LogError(ex, "Command failed");
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Same flow again, tracked as consultation_command; nothing opens unless consultationURL is
    /// set.
    /// </summary>
    protected override void DoCommand() 
    {
        Logger.LogInformation("ShowConsultationCommand Pressed");
        var observability = AppHostProvider.GetService<IObservabilityService>();
        ObservabilityTelemetry.TrackRibbonCommand(
            observability,
            "consultation_command",
            State.VersionInfo);
        var configuration = AppHostProvider.GetService<IConfiguration>();

        var urlString = configuration.GetValue<string>("consultationURL");
        if (urlString != null && urlString != string.Empty)
        {
            var psi = new ProcessStartInfo(urlString) { UseShellExecute = true };
            var proc = new Process { StartInfo = psi };
            proc.Start();
        }
    }
}

public class ShowPlanReviewCommand : BaseCommand
{
    [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_PLANREVIEW")]
    public void Execute()
    {
        try
        {
            RunHostedCommand();
        }
        catch (System.Exception ex)
        {
            Logger?.LogError(ex, "Command failed");
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Tracked as plan_review_command; the planReviewURL setting supplies the address.
    /// </summary>
    protected override void DoCommand()
    {
        Logger.LogInformation("ShowPlanReviewCommand Pressed");
        var observability = AppHostProvider.GetService<IObservabilityService>();
        ObservabilityTelemetry.TrackRibbonCommand(
            observability,
            "plan_review_command",
            State.VersionInfo);
        var configuration = AppHostProvider.GetService<IConfiguration>();

        var urlString = configuration.GetValue<string>("planReviewURL");
        if (urlString != null && urlString != string.Empty)
        {
            var psi = new ProcessStartInfo(urlString) { UseShellExecute = true };
            var proc = new Process { StartInfo = psi };
            proc.Start();
        }
    }
}
