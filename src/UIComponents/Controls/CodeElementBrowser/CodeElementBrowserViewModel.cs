/*
 * View models for browsing a project's code elements: a browser model, a label and value pair for
 * the status filter, and a model for each listed element. The browser reloads from the controller
 * when the project, search text, discipline or status filter changes. Each reload wraps the
 * controller task, narrowed by status when needed, in a new NotifyTaskCompletion. The Elements
 * setter moves a PropertyChanged subscription onto that wrapper so the count and status message
 * follow it. Nothing loads while ActiveProject is null.
 */
using MiteRix.Core.Domain;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Utils.MVVM;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MiteRix.UIComponents.Controls.CodeElementBrowser;

/// <summary>
/// DisplayName is the label shown to the user; FilterValue is compared with each item's
/// StatusDisplay, and "All" turns the status filter off.
/// </summary>
public class FilterOptionViewModel : BaseMVVM {
    private string _displayName;
    private string _filterValue;

    public string DisplayName {
        get => _displayName;
        set => SetProperty(ref _displayName, value);
    }

    public string FilterValue {
        get => _filterValue;
        set => SetProperty(ref _filterValue, value);
    }
}

public class CodeElementBrowserViewModel : BaseMVVM {
    private readonly ILogger<CodeElementBrowserViewModel> _logger;
    private readonly ICodeElementBrowserController _codeElementBrowserController;
    /// <summary>
    /// Replaced by a new wrapper on each load rather than changed in place, so bindings see a fresh
    /// task every time.
    /// </summary>
    private NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>> _elements;
    private CodeElementItemViewModel _selectedElement;
    private string _searchText;
    private FilterOptionViewModel _selectedFilter;
    private ObservableCollection<FilterOptionViewModel> _filterOptions;
    private int _elementCount;
    private string _statusMessage;
    private bool _isUppercasePresentation = false;
    private ICommand _refreshCommand;
    private ICommand _goToSearchCommand;

    private CodeDiscipline _selectedDiscipline;
    public NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>> Elements {
        get => _elements;
        set {
            // Unsubscribing from the old wrapper keeps a slower earlier load from overwriting the
            // count and message once a newer load has started.
            if (_elements != null) {
                _elements.PropertyChanged -= OnElementsPropertyChanged;
            }
            SetProperty(ref _elements, value);
            if (_elements != null) {
                _elements.PropertyChanged += OnElementsPropertyChanged;
            }
        }
    }

    /// <summary>
    /// Maps the wrapper's state changes to the status text. On success, 0 items gives "No code
    /// elements found.", 1 gives "Loaded 1 code element." and 3 gives "Loaded 3 code elements."
    /// ElementCount is only updated on success, so a fault keeps the previous count.
    /// </summary>
    private void OnElementsPropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName == nameof(NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>.IsSuccessfullyCompleted)) {
            if ((sender as NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>)?.IsSuccessfullyCompleted == true) {
                var count = (sender as NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>)?.Result?.Count ?? 0;
                ElementCount = count;
                StatusMessage = count > 0 ? $"Loaded {count} code element{(count == 1 ? "" : "s")}." : "No code elements found.";
            }
        } else if (e.PropertyName == nameof(NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>.IsFaulted)) {
            if ((sender as NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>)?.IsFaulted == true) {
                StatusMessage = "Error loading code elements: " + (sender as NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>).ErrorMessage;
            }
        } else if (e.PropertyName == nameof(NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>.IsNotCompleted)) {
            if ((sender as NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>)?.IsNotCompleted == true) {
                StatusMessage = "Loading code elements...";
            }
        }
    }

    public CodeElementItemViewModel SelectedElement {
        get => _selectedElement;
        set => SetProperty(ref _selectedElement, value);
    }

    /// <summary>
    /// Each assignment calls LoadElements, so each change of the bound text starts a new controller
    /// query.
    /// </summary>
    public string SearchText {
        get => _searchText;
        set {
            SetProperty(ref _searchText, value);
            LoadElements();
        }
    }

    public FilterOptionViewModel SelectedFilter {
        get => _selectedFilter;
        set {
            SetProperty(ref _selectedFilter, value);
            LoadElements();
        }
    }

    public ObservableCollection<FilterOptionViewModel> FilterOptions {
        get => _filterOptions;
        set => SetProperty(ref _filterOptions, value);
    }

    public int ElementCount {
        get => _elementCount;
        set => SetProperty(ref _elementCount, value);
    }

    public string StatusMessage {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool IsUppercasePresentation {
        get => _isUppercasePresentation;
        set => SetProperty(ref _isUppercasePresentation, value);
    }

    /// <summary>
    /// Re-runs the load with the current project, search text, discipline and filter; the command
    /// can always execute.
    /// </summary>
    public ICommand RefreshCommand =>
        _refreshCommand ?? (_refreshCommand = new CommandHandler(async () => {
            _logger.LogInformation("Refreshing elements");
            LoadElements();
        }, () => true));

    /// <summary>
    /// Passes ActiveProject as it stands, which may still be null if no project has been chosen.
    /// </summary>
    public ICommand GoToSearchCommand =>
        _goToSearchCommand ?? (_goToSearchCommand = new CommandHandler(async () => {
            _logger.LogInformation("Refreshing elements");
            _codeElementBrowserController.GoToSearch(ActiveProject);
        }, () => true));

    public CodeDiscipline SelectedDiscipline {
        get => _selectedDiscipline;
        set {
            SetProperty(ref _selectedDiscipline, value);
            LoadElements();
        }
    }

    private ObservableCollection<CodeDiscipline> _disciplineOptions;
    public ObservableCollection<CodeDiscipline> DisciplineOptions {
        get => _disciplineOptions;
        set => SetProperty(ref _disciplineOptions, value);
    }

    private Project? _activeProject;

    /// <summary>
    /// Usually set by the tools panel when the project selector changes; a null value makes
    /// LoadElements return at once and leaves the last list in place.
    /// </summary>
    public Project? ActiveProject {
        get => _activeProject;
        set {
            SetProperty(ref _activeProject, value);

            // When the active project is set or changed,
            // load the code elements for that project.
            LoadElements();
        }
    }

    /// <summary>
    /// The two option initialisers set SelectedFilter and SelectedDiscipline, whose setters call
    /// LoadElements, but no project is set yet, so those calls and the final one return at once.
    /// Elements starts as an already completed empty collection so bindings have a result before
    /// any project is chosen.
    /// </summary>
    public CodeElementBrowserViewModel(
        ILogger<CodeElementBrowserViewModel> logger,
        ICodeElementBrowserController codeElementBrowserController
    ) {
        _logger = logger;
        _codeElementBrowserController = codeElementBrowserController;

        InitializeFilterOptions();
        InitializeDisciplineOptions();

        Elements = new NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>(
            Task.FromResult(new ObservableCollection<CodeElementItemViewModel>()));
        StatusMessage = "Code Element Browser Ready";

        LoadElements();
    }

    /// <summary>
    /// Starts a controller query for the current criteria and publishes it through Elements without
    /// awaiting it. The catch only sees exceptions thrown while the task is being started; a
    /// failure inside the task shows up later through IsFaulted on the wrapper.
    /// </summary>
    private void LoadElements() {
        if (ActiveProject == null) {
            return;
        }

        try {
            var elementsTask = _codeElementBrowserController.GetCodeElementViewModelsAsync(ActiveProject, _searchText, SelectedDiscipline);
            // The status filter is applied to the loaded list; "All" keeps every element.
            var status = SelectedFilter?.FilterValue;
            // Example: with "PENDING" selected, only items whose StatusDisplay is exactly
            // "PENDING" are kept; a null selection or "All" keeps the controller's list unchanged.
            if (status != null && status != "All")
                elementsTask = WithStatus(elementsTask, status);
            // Wrap in NotifyTaskCompletion so bindings (IsSuccessfullyCompleted) work.
            Elements = new NotifyTaskCompletion<ObservableCollection<CodeElementItemViewModel>>(elementsTask);
        }
        catch (Exception ex) {
            _logger.LogError(ex, "Error loading code elements");
            StatusMessage = "Error loading code elements.";
        }

        // Awaits the full load and copies the matching items into a new collection; if the load
        // fails, this task fails with it.
        static async Task<ObservableCollection<CodeElementItemViewModel>> WithStatus(Task<ObservableCollection<CodeElementItemViewModel>> load, string status) =>
            new((await load).Where(e => e.StatusDisplay == status));
    }

    private void InitializeFilterOptions() {
        FilterOptions = new ObservableCollection<FilterOptionViewModel> {
            new() { DisplayName = "All Commits", FilterValue = "All" },
            new() { DisplayName = "Pending", FilterValue = "PENDING" },
            new() { DisplayName = "Accepted", FilterValue = "ACCEPTED" },
            new() { DisplayName = "Rejected", FilterValue = "REJECTED" }
        };

        // Choosing the first option, "All", means the first loads have no status filter.
        SelectedFilter = FilterOptions.First();
    }

    private void InitializeDisciplineOptions() {
        // Lists every enum value in declaration order, and the first one becomes the default
        // discipline.
        var disciplines = Enum.GetValues(typeof(CodeDiscipline)).Cast<CodeDiscipline>().ToList();

        DisciplineOptions = new ObservableCollection<CodeDiscipline>(disciplines);
        SelectedDiscipline = DisciplineOptions.FirstOrDefault();
    }

    /// <summary>
    /// Called by the list's drag code after a drag ends; it hands the underlying domain element to
    /// the controller together with the uppercase option.
    /// </summary>
    public void InsertDocument(CodeElementItemViewModel element) {
        _codeElementBrowserController.InsertCodeElement(element.Element, IsUppercasePresentation);
    }
}

/// <summary>
/// Read-only display projection of one CodeElement, built once in the constructor and keeping the
/// source element for insertion.
/// </summary>
public class CodeElementItemViewModel {
    private const int PreviewLength = 300; // Limit for content preview

    public string Id { get; set; }
    /// <summary>
    /// The enum member name, such as "PENDING", which the browser's status filter compares against.
    /// </summary>
    public string StatusDisplay => Status.ToString();
    public DateTime CreatedAt { get; }
    public string CreatedBy { get; }
    public string ContentPreview { get; }
    public string Content { get; }
    public AttachmentCommitStatus Status { get; }
    public CodeElement Element { get; }

    public CodeElementItemViewModel(CodeElement element) {
        Id = element.Id;
        Status = element.Status;
        // An unparseable or missing timestamp falls back to the current local time, so such an
        // item looks as if it had just been created.
        CreatedAt = DateTime.TryParse(element.CreatedAt, out var dt) ? dt : DateTime.Now;
        // Prefers the display name and uses the raw creator value when it is null.
        CreatedBy = element.CreatedByDisplayName ?? element.CreatedBy;
        Element = element;

        // Only code search results produce text. Highlighted content wins, and plain content is
        // used when it is null or empty. Every other content type gets empty strings.
        if (element.ContentType == CodeElementContentType.CODE_SEARCH_RESULT && element.Content is CodeSearchResultContent content) {
            string preview = content.HighlightedContent;
            if (string.IsNullOrEmpty(preview)) {
                preview = content.Content;
            }

            Content = preview;
            // Example: a 450-character text shows its first 300 characters plus "...", 303 in all;
            // a text of 300 or fewer characters is shown whole.
            ContentPreview = string.IsNullOrEmpty(preview) ? string.Empty :
                (preview.Length <= PreviewLength ? preview : preview.Substring(0, PreviewLength) + "...");
        } else {
            Content = string.Empty;
            ContentPreview = string.Empty;
        }
    }
}
