// Does Revit's part for the MiteRix Revit add-in, on the Revit stand-in (stubs/Revit): creates the
// add-in, starts it, opens a model, fires an idle tick, runs one of its commands and shuts it down.
// Windows only in practice: OnStartup names MessageBox and the dockable pane holds a WPF panel.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MiteRix.Core;
using MiteRix.Revit;

static class Program
{
    // Revit calls its add-ins on its single-threaded UI thread.
    [STAThread]
    static void Main()
    {
        var application = new UIControlledApplication();
        var plugin = new Plugin();
        Console.WriteLine($"OnStartup: {plugin.OnStartup(application)}");

        application.OpenDocument(new Document(Path.Combine(Path.GetTempPath(), "Library.rvt")));
        // The idle tick sets the ribbon from the sign-in state and handles the notifications queued for Revit.
        application.Idle();
        var buttons = application.GetRibbonPanels(Constants.UITextValues.RibbonTabName).SelectMany(p => p.GetItems()).Cast<PushButton>().ToList();
        foreach (var button in buttons)
            Console.WriteLine($"{button.ItemText.Replace("\n", "").Trim()} ({(button.Enabled ? "enabled" : "disabled")})");

        // The Code Element Browser button shows the dockable pane holding the Tools Panel.
        var browser = buttons.First(b => b == State.AttachmentBrowserButton);
        Console.WriteLine($"Code Element Browser: {browser.Press(application.UIApplication)}");

        application.Close();
        Console.WriteLine($"OnShutdown: {plugin.OnShutdown(application)}");
    }
}
