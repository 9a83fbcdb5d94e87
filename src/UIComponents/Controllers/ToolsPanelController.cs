using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.UIComponents.Controllers.Contracts;
using Microsoft.Extensions.Logging;

namespace MiteRix.UIComponents.Controllers;

/// <summary>
/// Reads the auth state from the active user's stored session.
/// </summary>
public class ToolsPanelController : IToolsPanelController
{
    private readonly ILogger<ToolsPanelController> _logger;
    private readonly IStateService _stateService;
    private bool? _lastAuthenticated;

    public ToolsPanelController(ILogger<ToolsPanelController> logger, IStateService stateService)
    {
        _logger = logger;
        _stateService = stateService;
    }

    public event Action StateChanged;

    public bool IsAuthenticated() => _stateService.ActiveUser?.AuthState == AuthState.AUTHORIZED;

    /// <summary>
    /// Raises StateChanged only when the state differs from the one seen last time.
    /// </summary>
    public void CheckAuthAndNotify()
    {
        var authenticated = IsAuthenticated();
        if (authenticated != _lastAuthenticated)
        {
            _logger.LogInformation("Auth state is now {Authenticated}", authenticated);
            _lastAuthenticated = authenticated;
            NotifyStateChanged();
        }
    }

    public void NotifyStateChanged() => StateChanged?.Invoke();
}
