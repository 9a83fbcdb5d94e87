using MiteRix.Core.Services.Contracts;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Controls.ToolsPanel;
using MiteRix.UIComponents.Utils.MVVM;

namespace MiteRix.UIComponents.Views.MockDockablePane;

/// <summary>
/// Does for the Tools Panel what a host plug-in does: passes in the auth state, then the state's
/// active file id (the panel hands that on only when authenticated).
/// </summary>
public class MockDockablePaneWindowViewModel : BaseMVVM
{
    public MockDockablePaneWindowViewModel(ToolsPanelViewModel toolsPanelViewModel, IToolsPanelController toolsPanelController, IStateService stateService)
    {
        toolsPanelViewModel.IsAuthenticated = toolsPanelController.IsAuthenticated();
        toolsPanelViewModel.ActiveFileId = stateService.ActiveFileId;
    }
}
