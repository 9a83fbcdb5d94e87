/*
 * Keeps a project list and one file's active project as two observable async loads, and derives
 * the selected project from them. Setting ActiveFileId starts both loads. The completion handler
 * of each load picks the list's instance matching the active project's Id, so whichever load
 * finishes last settles the selection. SetFileProjectCommand sends the current selection to the
 * controller and wraps the returned task as the new active load, whose success raises
 * ProjectChanged. UnlinkCommand clears the file id, the active load and the selection, while the
 * other commands only forward to the controller.
 */
using System.Windows.Input;
using MiteRix.Core.Domain;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Utils.MVVM;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MiteRix.UIComponents.Controls.ProjectSelector
{
    public class ProjectSelectorViewModel : BaseMVVM
    {
        private readonly IProjectSelectorController _controller;

        private string? _activeFileId;
        /// <summary>
        /// Each set reloads both the list and the active project through LoadProjectState, even
        /// when the value is unchanged, because the call does not depend on SetProperty's outcome.
        /// </summary>
        public string? ActiveFileId
        {
            get => _activeFileId;
            set
            {
                SetProperty(ref _activeFileId, value);
                LoadProjectState();
            }
        }

        private NotifyTaskCompletion<Project?>? _activeProject;
        public NotifyTaskCompletion<Project?>? ActiveProject
        {
            get => _activeProject;
            // The completion handler moves from the old wrapper to the new one, so a late result
            // from a replaced load can no longer change the selection or raise ProjectChanged.
            set
            {
                if (_activeProject != null)
                {
                    _activeProject.PropertyChanged -= OnActiveProjectPropertyChanged;
                }
                
                SetProperty(ref _activeProject, value);
                
                if (_activeProject != null)
                {
                    _activeProject.PropertyChanged += OnActiveProjectPropertyChanged;
                }
            }
        }

        /// <summary>
        /// On a successful active-project load, selects the list's item with its Id when the list
        /// has completed, else the loaded project, and raises ProjectChanged; faulted loads change
        /// nothing.
        /// </summary>
        private void OnActiveProjectPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NotifyTaskCompletion<Project?>.IsSuccessfullyCompleted))
            {
                if (sender is NotifyTaskCompletion<Project?> activeProjectEntry && activeProjectEntry.IsSuccessfullyCompleted)
                {
                    var activeProject = activeProjectEntry.Result;
                    // Example: if active project Id 7 loads while the list is still pending, the
                    // loaded instance is selected; once a list holding Id 7 succeeds,
                    // OnProjectsPropertyChanged swaps in the list's own object.
                    SelectedProject = Projects != null && Projects.IsSuccessfullyCompleted && activeProject != null
                        ? Projects.Result?.FirstOrDefault(p => p.Id == activeProject.Id) ?? activeProject
                        : activeProject;
                    // This is raised even when the result is null, so listeners hear when a file
                    // has no active project.
                    ProjectChanged?.Invoke(activeProjectEntry.Result);
                }
            }
        }

        private NotifyTaskCompletion<ObservableCollection<Project>>? _projects;
        public NotifyTaskCompletion<ObservableCollection<Project>>? Projects
        {
            get => _projects;
            set
            {
                if (_projects != null)
                {
                    _projects.PropertyChanged -= OnProjectsPropertyChanged;
                }
                
                SetProperty(ref _projects, value);
                
                if (_projects != null)
                {
                    _projects.PropertyChanged += OnProjectsPropertyChanged;
                }
            }
        }

        private void OnProjectsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NotifyTaskCompletion<ObservableCollection<Project>>.IsSuccessfullyCompleted))
            {
                if (sender is NotifyTaskCompletion<ObservableCollection<Project>> projectsEntry && projectsEntry.IsSuccessfullyCompleted)
                {
                    // The selection changes only if the active load has already succeeded with a
                    // non-null project, and this path never raises ProjectChanged.
                    if (ActiveProject != null && ActiveProject.IsSuccessfullyCompleted && ActiveProject.Result != null)
                    {
                        var activeProject = ActiveProject.Result;
                        // If the new list lacks the Id, the loaded project stays selected. For
                        // example, a list of Ids 1 and 2 with active Id 5 still selects project 5.
                        var matchingProject = projectsEntry.Result?.FirstOrDefault(p => p.Id == activeProject.Id) ?? activeProject;
                        SelectedProject = matchingProject;
                    }
                }
            }
        }

        private Project? _selectedProject;
        public Project? SelectedProject
        {
            get => _selectedProject;
            set
            {
                SetProperty(ref _selectedProject, value);
            }
        }

        /// <summary>
        /// Raised with the loaded project after each successful active load, and with null on
        /// unlink.
        /// </summary>
        public event Action<Project?>? ProjectChanged;

        public ProjectSelectorViewModel(IProjectSelectorController projectSelectorController)
        {
            _controller = projectSelectorController;
            // Starting with completed empty wrappers gives bindings non-null Projects and
            // ActiveProject before the first real load.
            Projects = new(Task.FromResult(new ObservableCollection<Project>()));
            ActiveProject = new(Task.FromResult<Project?>(null));
        }

        private ICommand? _createProjectCommand;
        public ICommand CreateProjectCommand
        {
            get =>
                _createProjectCommand ??= new CommandHandler(
                    () => _controller.CreateProject(),
                    () => true);


        }

        /// <summary>
        /// Set ActiveProject on the model
        /// </summary>
        private ICommand? _setFileProjectCommand;
        public ICommand SetFileProjectCommand {
            get => _setFileProjectCommand ??= new CommandHandler(
                async () =>
                {
                    try
                    {
                        // The task is not awaited, so the catch only sees exceptions thrown while
                        // starting the call. A fault inside the task lands in the wrapper, where
                        // the completion handler ignores it because it checks
                        // IsSuccessfullyCompleted.
                        var task = _controller.SetActiveProjectAsync(_selectedProject);
                        ActiveProject = new NotifyTaskCompletion<Project?>(task);
                    }
                    catch
                    {
                    }
                },
                () => true);
        }

        private ICommand? _cancelCommand;
        public ICommand CancelCommand {
            get => _cancelCommand ??= new CommandHandler(
                () => _controller.CancelSelection(),
                () => true);
        }

        private ICommand? _unlinkCommand;
        public ICommand UnlinkCommand {
            get => _unlinkCommand ??= new CommandHandler(
                () =>
                {
                    _controller.UnlinkProject();

                    // This runs LoadProjectState, which starts a list reload and a
                    // GetActiveProjectAsync(null) load. The wrapper set two lines below replaces
                    // that active load and detaches its handler, so its result cannot reselect
                    // anything.
                    ActiveFileId = null;
                    ProjectChanged?.Invoke(null);
                    ActiveProject = new NotifyTaskCompletion<Project?>(Task.FromResult<Project?>(null));
                    SelectedProject = null;
                },
                () => true);
        }

        private ICommand? _refreshProjectsCommand;
        public ICommand RefreshProjectsCommand {
            get => _refreshProjectsCommand ??= new CommandHandler(
                () => RefreshProjects(),
                () => true);
        }
        

        public void RefreshProjects()
        {
            // Only the list is replaced. The active project stays, and when the new list succeeds,
            // its matching instance is selected again.
            var projectsTask = _controller.GetProjectsAsync();
            Projects = new NotifyTaskCompletion<ObservableCollection<Project>>(projectsTask);
        }

        /// <summary>
        /// Both loads run at once and can finish in either order; whichever completes last selects
        /// the list's own instance of the active project.
        /// </summary>
        private void LoadProjectState()
        {
            var projectsTask = _controller.GetProjectsAsync();
            Projects = new NotifyTaskCompletion<ObservableCollection<Project>>(projectsTask);

            // The setter stores _activeFileId before calling here, so this reads the new id, and
            // null is passed on unchanged.
            var activeProjectTask = _controller.GetActiveProjectAsync(_activeFileId);
            
            ActiveProject = new NotifyTaskCompletion<Project?>(activeProjectTask);
        }
    }
}
