/*
 * Holds the session's shared state: the active user given at construction, plus the active project
 * and file id. Callers set and read the project and file id without checks, and both start null.
 */
namespace MiteRix.Core.Services;

using Contracts;
using Domain;
using Microsoft.Extensions.Logging;

public class StateService : IStateService
{
    Project _activeProject;
    string _activeFileId;
    IActiveUser _activeUser;
    private ILogger _logger;



    public StateService(IActiveUser activeUser, ILogger<StateService> logger)
    {
        _logger = logger;
        _logger.LogInformation("Creating StateService");

        _activeUser = activeUser;
    }

    public IActiveUser ActiveUser => _activeUser;

    public Project ActiveProject { get => _activeProject; set => _activeProject = value; }

    public string ActiveFileId { get => _activeFileId; set => _activeFileId = value; }

}
