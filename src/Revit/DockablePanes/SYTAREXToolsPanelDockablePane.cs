/*
 * Gives Revit the injected ToolsPanel as the content of a dockable pane, docked on the right and
 * hidden by default. Revit calls SetupDockablePane while registering the pane; any error is logged
 * and rethrown.
 */
using Autodesk.Revit.UI;
using MiteRix.UIComponents.Controls.ToolsPanel;
using Microsoft.Extensions.Logging;

namespace MiteRix.Revit.DockablePanes;

public class SYTAREXToolsPanelDockablePane(
    ILogger<SYTAREXToolsPanelDockablePane> logger,
    ToolsPanel toolsPanel
) : IDockablePaneProvider
{
    private readonly ILogger<SYTAREXToolsPanelDockablePane> _logger = logger;
    private readonly ToolsPanel _toolsPanel = toolsPanel;

    public void SetupDockablePane(DockablePaneProviderData data)
    {
        try
        {
            _logger.LogInformation("Setting up ToolsPanel dockable pane");

            // Set the ToolsPanel as the dockable pane content
            data.FrameworkElement = _toolsPanel;

            // Configure the dockable pane properties
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Right
            };
            // Stays hidden until a command or the user shows the pane.
            data.VisibleByDefault = false;

            _logger.LogInformation("ToolsPanel dockable pane setup completed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting up ToolsPanel dockable pane");
            // Rethrowing passes the failure to the registering code instead of leaving a pane with
            // no content.
            throw;
        }
    }
}
