using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MiteRix.Core.Domain;
using MiteRix.Core.Providers;
using MiteRix.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace MiteRix.Revit
{
  /// <summary>
  /// Process-wide static state shared by the event handlers and the commands. It holds at most one
  /// process per companion window.
  /// </summary>
  public static class State
  {
    private static ILogger _logger;
    private static ILogger Logger => _logger ??= HostLogging.GetLogger(typeof(State));

    public static Process AboutWindowProcess;
    public static Process ProjectInfoWindowProcess;
    public static Process ProjectSelectorWindowProcess;
    public static Process SyncScheduleWindowProcess;
    public static UIApplication UIApplication;
    public static Process LoginWindowProcess;
    #region Static props

    public static Project ActiveProjectInfo { get; set; }

    public static ExternalEvent SaveProjectInfo { get; set; }
    public static Document ActiveDocument { get; set; }

    public static PushButton AuthButton { get; set; }
    public static PushButton CodesLibraryButton { get; set; }
    public static PushButton ProjectInfoButton { get; set; }
    public static PushButton AttachmentBrowserButton { get; set; }
    public static PushButton SyncScheduleButton { get; set; }
    public static string VersionInfo { get; set; }
    #endregion
    /// <summary>
    /// A button that has not been created yet is skipped, so this is safe to call before CreateUI
    /// has finished.
    /// </summary>
    public static void SetButtons(bool loggedIn)
    {
      if (AuthButton != null)
      {
        AuthButton.ToolTip = loggedIn ? "Log out of your Digital Codes account." : "Log into your Digital Codes account.";
        AuthButton.ItemText = loggedIn ? "Logout" : "Login";
      }
      if (CodesLibraryButton != null)
      {
        CodesLibraryButton.Enabled = loggedIn;
      }
      if (ProjectInfoButton != null)
      {
        ProjectInfoButton.Enabled = loggedIn;
      }
      if (AttachmentBrowserButton != null)
      {
        AttachmentBrowserButton.Enabled = loggedIn;
      }
      if (SyncScheduleButton != null)
      {
        SyncScheduleButton.Enabled = loggedIn;
      }
    }
    /// <summary>
    /// Launches the provided process. Each application can only have one process running.
    /// </summary>
    /// <param name="process"></param>
    /// <param name="appArgument"></param>
    public static void LaunchProcess(ref Process process, string appArgument)
    {
      Logger.LogInformation("Starting process " + (process?.Id.ToString() ?? "none"));
      var commonPath = ResourcePathProvider.GetCommonResourcesPath(System.Reflection.Assembly.GetExecutingAssembly());
      var appPath = Path.Combine(commonPath, "MiteRix.App.exe");
      // WaitForExit on a process that has already exited returns at once, and it makes sure its
      // exit state has been fully collected. An exited process's name can no longer be read.
      if (process != null && process.HasExited)
      {
        process.WaitForExit();
        Logger.LogInformation($"Process is {process.Id}");
      }
      if (process is null)
      {
        Logger.LogInformation("Process is null, recreating for " + appArgument + " at " + appPath);
        // UseShellExecute is true, so no output is redirected and ErrorDataReceived will not fire
        // for this process.
        var newProcess = new Process() { StartInfo = { FileName = appPath, Arguments = appArgument, UseShellExecute = true }, EnableRaisingEvents = true };
        newProcess.Exited += Process_Exited;
        newProcess.ErrorDataReceived += Process_ErrorDataReceived;
        newProcess.Start();
        process = newProcess;
        Logger.LogInformation($"Created process is {process.ProcessName} {process.Id}");
      }
      else if (process.HasExited)
      {
        // Just incase somehow this process was created without the event handler and then exited.
        Logger.LogInformation($"Process {process.Id} was created but had exited, restarting");
        // The restarted process is started without the Exited and ErrorDataReceived handlers.
        process = Process.Start(appPath, appArgument);
        Logger.LogInformation($"Process is now {process.ProcessName} {process.Id}");
      }
      else
      {
        Logger.LogInformation($"Process is already running and had not exited {process.ProcessName} {process.Id}");
        // A process with no main window yet has a zero handle, and the calls below then do nothing
        // visible.
        WindowHelper.BringProcessToFront(process);
      }
    }
    /// <summary>
    /// Kill the provided process. Each application can only have one process running.
    /// </summary>
    /// <param name="process"></param>
    public static void KillProcess(ref Process process)
    {
      if (process == null)
        return;
      if (!process.HasExited)
      {
        process.CloseMainWindow();
      }
      process.Close();
      process = null;
    }
    private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
      Logger.LogInformation("Process errored ");
    }

    private static void Process_Exited(object sender, EventArgs e)
    {
      Logger.LogInformation("Process Exited ");
    }
    /// <summary>
    /// CloseMainWindow only asks each window to close. Close then releases the handle without
    /// waiting, so a companion app may keep running briefly after this returns.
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
      if (SyncScheduleWindowProcess != null)
      {
        SyncScheduleWindowProcess.CloseMainWindow();
        SyncScheduleWindowProcess.Close();
        SyncScheduleWindowProcess = null;
      }

    }
    #region Utilities

    public static class WindowHelper
    {
      /// <summary>
      /// SW_RESTORE
      /// </summary>
      private const int SW_RESTORE = 9;

      /// <summary>
      /// Brings the specified window to the foreground.
      /// </summary>
      /// <param name="handle">Handle to the window</param>
      /// <returns>Nonzero if the window was brought to the foreground.</returns>
      [DllImport("User32.dll")]
      private static extern bool SetForegroundWindow(IntPtr handle);
      /// <summary>
      /// Sets the specified window's show state.
      /// </summary>
      /// <param name="handle">Handle to the window</param>
      /// <param name="nCmdShow">Specifies how the window is to be shown</param>
      /// <returns>The return value specifies the window's previous visibility state.</returns>
      [DllImport("User32.dll")]
      private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

      /// <summary>
      /// Determines whether the specified window is minimized (iconic).
      /// </summary>
      /// <param name="handle">Handle to the window</param>
      /// <returns>If the window is iconic, the return value is nonzero.</returns>
      [DllImport("User32.dll")]
      private static extern bool IsIconic(IntPtr handle);

      /// <summary>
      /// Bring the specified process to the front. 
      /// </summary>
      /// <param name="process">The process.</param>
      public static void BringProcessToFront(Process process)
      {
        // ShowWindow with SW_RESTORE is needed first, because SetForegroundWindow alone does not
        // restore a minimized window.
        IntPtr handle = process.MainWindowHandle;
        if (IsIconic(handle))
        {
          ShowWindow(handle, SW_RESTORE);
        }

        SetForegroundWindow(handle);
      }
    }

    #endregion
  }
}
