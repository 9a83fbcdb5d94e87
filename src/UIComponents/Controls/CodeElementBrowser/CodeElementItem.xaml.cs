/*
 * Item view for a code element that loads its drag icon from up to three sources in turn and stops
 * at the first that works. It tries a resource stream from a pack URI, then the same pack URI as a
 * bitmap source, then a file beside the assembly. Failures at each step are swallowed, so if all
 * three fail, the icon keeps whatever source the markup gave it. Hyperlinks in the item open
 * through the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MiteRix.UIComponents.Controls.CodeElementBrowser;

public partial class CodeElementItem : UserControl {
    public CodeElementItem() {
        InitializeComponent();
        TryLoadIcon();
    }

    private void TryLoadIcon() {
        // Prefer the assembly that actually hosts these resources (MiteRix.UIComponents.Shared)
        var executingAssembly = Assembly.GetAssembly(typeof(CodeElementItem));
        // The name falls back to a fixed assembly name only if the type's assembly can't be
        // resolved.
        var assemblyName = executingAssembly?.GetName().Name ?? "MiteRix.UIComponents.Shared";

        var packUri = new Uri($"pack://application:,,,/{assemblyName};component/Resources/Icons/Drag-And-Drop.png", UriKind.Absolute);

        // 1) Try to get the compiled resource stream
        try {
            var resourceInfo = Application.GetResourceStream(packUri);
            if (resourceInfo?.Stream != null) {
                using (var stream = resourceInfo.Stream) {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    // OnLoad reads the whole image during EndInit, which lets the stream be
                    // disposed at the end of the using block; Freeze makes the bitmap immutable
                    // and usable across threads.
                    bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bmp.StreamSource = stream;
                    bmp.EndInit();
                    bmp.Freeze();
                    DropIcon.Source = bmp;
                    return;
                }
            }
        }
        catch (Exception) {
            // ignore and try next approach
        }

        // 2) Try to load via pack URI directly (works for embedded resources & some hosting scenarios)
        try {
            var bmpFromUri = new System.Windows.Media.Imaging.BitmapImage();
            bmpFromUri.BeginInit();
            // If GetResourceStream returned no stream or threw, the same pack URI is decoded
            // directly.
            bmpFromUri.UriSource = packUri;
            bmpFromUri.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmpFromUri.EndInit();
            bmpFromUri.Freeze();
            DropIcon.Source = bmpFromUri;
            return;
        }
        catch (Exception) {
            // fall through to file-system fallback
        }

        // 3) Fallback to file path relative to executing assembly (helps Revit addin hosting where resources may be files)
        try {
            // A dynamically loaded assembly can have an empty Location, and then this step is
            // skipped too.
            var execLocation = executingAssembly?.Location;
            if (!string.IsNullOrEmpty(execLocation)) {
                var iconPath = Path.Combine(Path.GetDirectoryName(execLocation)!, "Resources", "Icons", "Drag-And-Drop.png");
                if (File.Exists(iconPath)) {
                    var bmp2 = new System.Windows.Media.Imaging.BitmapImage();
                    bmp2.BeginInit();
                    bmp2.UriSource = new Uri(iconPath, UriKind.Absolute);
                    bmp2.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bmp2.EndInit();
                    bmp2.Freeze();
                    DropIcon.Source = bmp2;
                    return;
                }
            }
        } catch (Exception) {
            // ignore
        }
    }

    /// <summary>
    /// UseShellExecute hands the address to the system's default handler; marking the event handled
    /// stops further navigation processing.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }
}
