namespace MiteRix.UIComponents.Controllers.Contracts
{
    /// <summary>
    /// Encapsulates the panel's auth/logout operations so host wiring can be done by constructor injection.
    /// </summary>
    public interface IToolsPanelController
    {
        /// <summary>
        /// Synchronous check; CheckAuthAndNotify covers the async path.
        /// </summary>
        bool IsAuthenticated();

        /// <summary>Kicks off async auth check and notifies <see cref="StateChanged"/> when complete.</summary>
        void CheckAuthAndNotify();

        /// <summary>Fires <see cref="StateChanged"/> so the host can refresh UI.</summary>
        void NotifyStateChanged();

        /// <summary>
        /// Raised after auth checks or explicit notifies so the host can refresh its UI.
        /// </summary>
        event System.Action StateChanged;
    }
}
