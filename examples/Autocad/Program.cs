// Does AutoCAD's part for the MiteRix AutoCAD plug-in, on the AutoCAD stand-in (stubs/Autocad): loads
// the plug-in, opens a drawing, fires an idle tick, runs two of its commands and unloads it.
// Windows only in practice: Plugin.Initialize names MessageBox, and WPF runs only there.
using Autodesk.AutoCAD.Geometry;
using Autodesk.Windows;
using MiteRix.Autocad;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

static class Program
{
    // AutoCAD calls its plug-ins on its single-threaded UI thread.
    [STAThread]
    static void Main()
    {
        var plugin = new Plugin();
        plugin.Initialize();

        var doc = Application.DocumentManager.Add("Drawing1.dwg");
        // The first idle tick builds the ribbon panel and sets its buttons from the sign-in state.
        Application.RaiseIdle();
        foreach (var button in ComponentManager.Ribbon.Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Source.Items))
            Console.WriteLine($"{button.Text.Replace("\n", "")} ({(button.IsEnabled ? "enabled" : "disabled")})");

        doc.SendStringToExecute("MITERIX_PROJECTINFO ", true, false, false);
        // The corners the user picks for the CODE REVIEW table (signed in, with the drawing linked to a project).
        doc.Editor.PickedPoints.Enqueue(new Point3d(1, 20, 0));
        doc.Editor.PickedPoints.Enqueue(new Point3d(16, 5, 0));
        doc.SendStringToExecute("MITERIX_SYNCSCHEDULE ", true, false, false);

        Application.DocumentManager.Close(doc);
        plugin.Terminate();
        Console.Write(string.Concat(doc.Editor.Messages));
    }
}
