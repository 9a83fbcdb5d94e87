using System.Drawing;

using Autodesk.AutoCAD.Windows;
using Microsoft.Extensions.Logging;

using MiteRix.Core.Logging;
using MiteRix.UIComponents.Controls.ToolsPanel;

namespace MiteRix.Autocad.PaletteSets;

/// <summary>
/// Manages the SYTAREX Tools PaletteSet that hosts the ToolsPanel control.
/// </summary>
public class SYTAREXToolsPaletteSet
{
    private ILogger? _loggerInstance;
    private readonly ToolsPanel _toolsPanel;
    private PaletteSet? _paletteSet;

    private const string PALETTE_SET_NAME = "SYTAREX Tools";
    private const string PALETTE_NAME = "Tools Panel";

    private ILogger Logger => _loggerInstance ?? (_loggerInstance = HostLogging.GetLogger(GetType()));

    public SYTAREXToolsPaletteSet(ToolsPanel toolsPanel)
    {
        _toolsPanel = toolsPanel ?? throw new ArgumentNullException(nameof(toolsPanel));
    }

    /// <summary>
    /// Gets the palette set, creating it if necessary.
    /// </summary>
    public PaletteSet PaletteSet
    {
        get
        {
            if (_paletteSet == null)
            {
                CreatePaletteSet();
            }
            // CreatePaletteSet either sets the field or rethrows, so the value is never null here.
            return _paletteSet!;
        }
    }

    /// <summary>
    /// Creates and configures the palette set.
    /// </summary>
    private void CreatePaletteSet()
    {
        try
        {
            Logger.LogInformation("Creating ToolsPanel palette set");

            // Create palette set with a unique GUID for the ToolsPanel
            var paletteGuid = new System.Guid("E8A8F5B3-2C4D-4A1E-9B6F-3D7C8E9A1B2C");
            _paletteSet = new PaletteSet(PALETTE_SET_NAME, paletteGuid)
            {
                Style = PaletteSetStyles.ShowCloseButton
                        | PaletteSetStyles.ShowPropertiesMenu,
                MinimumSize = new Size(300, 400),
                DockEnabled = DockSides.Left | DockSides.Right
            };

            // Initially hide the palette set
            _paletteSet.Visible = false;

            // Add the ToolsPanel as a palette
            _paletteSet.AddVisual(PALETTE_NAME, _toolsPanel);

            // Attempt to dock on the right side by default
            _paletteSet.Dock = DockSides.Right;

            Logger.LogInformation("ToolsPanel palette set created successfully");
        }
        catch (System.Exception ex)
        {
            Logger.LogError(ex, "Error creating ToolsPanel palette set");
            throw;
        }
    }

    /// <summary>
    /// Shows the ToolsPanel palette set.
    /// </summary>
    public void Show()
    {
        try
        {
            // The getter creates the palette on first use, so Show, Hide and Toggle build it
            // lazily; the null check is always true.
            if (PaletteSet != null)
            {
                PaletteSet.Visible = true;
                Logger.LogInformation("ToolsPanel palette set shown");
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogError(ex, "Error showing ToolsPanel palette set");
            throw;
        }
    }

    /// <summary>
    /// Hides the ToolsPanel palette set.
    /// </summary>
    public void Hide()
    {
        try
        {
            if (PaletteSet != null)
            {
                PaletteSet.Visible = false;
                Logger.LogInformation("ToolsPanel palette set hidden");
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogError(ex, "Error hiding ToolsPanel palette set");
            throw;
        }
    }

    /// <summary>
    /// Toggles the visibility of the ToolsPanel palette set.
    /// </summary>
    public void Toggle()
    {
        try
        {
            if (PaletteSet != null)
            {
                if (PaletteSet.Visible)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogError(ex, "Error toggling ToolsPanel palette set");
            throw;
        }
    }

    /// <summary>
    /// Gets whether the palette set is currently visible.
    /// </summary>
    public bool IsVisible => _paletteSet?.Visible ?? false;
}
