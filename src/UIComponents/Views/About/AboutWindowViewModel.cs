/*
 * Exposes the About controller's version, links and update check to the About window, and turns
 * each link action into a command the window can bind.
 */
using System.Windows.Input;
using MiteRix.UIComponents.Controllers.Contracts;
using MiteRix.UIComponents.Utils.MVVM;

namespace MiteRix.UIComponents.Views.About;

/// <summary>
/// Version and links from the About controller; the update check starts once, at construction.
/// </summary>
public class AboutWindowViewModel : BaseMVVM
{
    private readonly IAboutController _controller;

    public AboutWindowViewModel(IAboutController aboutController)
    {
        _controller = aboutController;
        // The controller's task is read once; the wrapper starts watching only when the first
        // binding listens, so a check that ends earlier still reports to it.
        UpdateAvailable = new NotifyTaskCompletion<bool>(aboutController.UpdateAvailable);
    }

    public string CurrentVersion => _controller.CurrentVersion;
    public string BaseUrl => _controller.BaseUrl;
    public string PrivacyUrl => _controller.PrivacyUrl;
    public string ContactUrl => _controller.ContactUrl;
    public NotifyTaskCompletion<bool> UpdateAvailable { get; }

    /// <summary>
    /// Each read builds a new command, and CanExecute is always true, so these buttons stay
    /// enabled.
    /// </summary>
    public ICommand GoToBaseCommand => new CommandHandler(_controller.GoToBase, () => true);
    public ICommand GoToPrivacyCommand => new CommandHandler(_controller.GoToPrivacy, () => true);
    public ICommand GoToContactCommand => new CommandHandler(_controller.GoToContact, () => true);
    public ICommand GoToUpdateCommand => new CommandHandler(_controller.GoToUpdate, () => true);
}
