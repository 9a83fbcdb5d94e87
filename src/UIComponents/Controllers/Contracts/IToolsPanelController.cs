namespace MiteRix.UIComponents.Controllers.Contracts;

/// <summary>
/// Auth state controller for the unified Tools Panel.
/// </summary>
public interface IToolsPanelController
{
    /// <summary>
    /// Returns true when the current session is valid.
    /// </summary>
    bool IsAuthenticated();

    /// <summary>
    /// Re-checks session state and notifies the user when appropriate.
    /// </summary>
    void CheckAuthAndNotify();

    /// <summary>
    /// Fires StateChanged.
    /// </summary>
    void NotifyStateChanged();

    /// <summary>
    /// Raised when auth state changes.
    /// </summary>
    event Action StateChanged;
}
