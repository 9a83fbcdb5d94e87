/*
 * Panel view model that connects the project selector to the code browser. A ProjectChanged event
 * from the selector sets ActiveProject here, which pushes the project to the browser and makes it
 * reload. The authenticate command only raises AuthenticateRequested. ActiveFileId is forwarded to
 * the selector only while IsAuthenticated is true.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MiteRix.Core.Domain;
using MiteRix.UIComponents.Controls.CodeElementBrowser;
using MiteRix.UIComponents.Controls.ProjectSelector;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Utils.MVVM;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace MiteRix.UIComponents.Controls.ToolsPanel {
    public class ToolsPanelViewModel : BaseMVVM {

        private readonly ILogger<ToolsPanelViewModel> _logger;
        private readonly IToolsPanelController _toolsPanelController;
        private bool _isAuthenticated;
        private Project? _activeProject;

        public ProjectSelectorViewModel ProjectSelectorVm { get; }
        public CodeElementBrowserViewModel CodeBrowserVm { get; }

        public ToolsPanelViewModel(
            ILogger<ToolsPanelViewModel> logger,
            ProjectSelectorViewModel projectSelectorVm,
            CodeElementBrowserViewModel codeElementBrowserVm,
            IToolsPanelController toolsPanelController
        ) {
            _logger = logger;
            ProjectSelectorVm = projectSelectorVm;
            CodeBrowserVm = codeElementBrowserVm;

            // Only the controller is required; a null logger or child view model is tolerated by
            // the null checks below.
            _toolsPanelController = toolsPanelController ?? throw new ArgumentNullException(nameof(toolsPanelController));
            if (ProjectSelectorVm != null) {
                // The handler has no await, so the whole chain runs synchronously, including the
                // browser starting its reload. Any exception thrown by the setters is logged as a
                // warning instead of escaping the event.
                ProjectSelectorVm.ProjectChanged += async (proj) => {
                    try {
                        ActiveProject = proj;
                    } catch (Exception ex) {
                        _logger?.LogWarning(ex, "Error handling ProjectSelector ProjectChanged event");
                    }
                };
            }
        }

        public bool IsAuthenticated {
            get => _isAuthenticated;
            set => SetProperty(ref _isAuthenticated, value);
        }

        public Project? ActiveProject {
            get => _activeProject;
            // Private, so only the selector's event changes it; each set pushes the value on, and
            // the browser's setter then calls LoadElements.
            private set {
                this.SetProperty(ref _activeProject, value);

                // Propagate to children
                if (CodeBrowserVm != null) {
                    CodeBrowserVm.ActiveProject = _activeProject;
                }
            }
        }

        private ICommand _authenticateCommand;
        public ICommand AuthenticateCommand =>
            _authenticateCommand ?? (_authenticateCommand = new CommandHandler(async () => {
                // Does nothing if no one has subscribed; the actual sign-in is left to
                // subscribers.
                AuthenticateRequested?.Invoke();
                await Task.CompletedTask;
            }, () => true));

        public event Action AuthenticateRequested;
        private string _activeFileId;

        public string ActiveFileId {
            get => _activeFileId;
            set {
                SetProperty(ref _activeFileId, value);

                // Propagate into child ProjectSelectorVm if authenticated and the changed value originated elsewhere.
                if (ProjectSelectorVm != null && _activeFileId != ProjectSelectorVm.ActiveFileId && IsAuthenticated) {
                    ProjectSelectorVm.ActiveFileId = _activeFileId;
                }

            }
        }
    }
}
