/*
 * Backs an About view with the URLs and version to display, an awaitable update-available flag,
 * navigation actions and Finish.
 */
namespace MiteRix.UIComponents.Controllers.Contracts;

public interface IAboutController
{
    void GoToPrivacy();
    void GoToBase();
    void GoToContact();
    void GoToUpdate();
    void Finish();
    Task<bool> UpdateAvailable { get; }
    string PrivacyUrl { get; }
    string ContactUrl { get; }
    string BaseUrl { get; }
    string CurrentVersion { get; }
}
