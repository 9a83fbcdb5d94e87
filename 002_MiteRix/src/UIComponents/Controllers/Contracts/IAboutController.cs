using System.Threading.Tasks;

#if !ZWCAD_2025
using MiteRix.UIComponents.Views.About;
#else
using MiteRix.UIComponents.ZWCAD2025.Views.About;
#endif

namespace MiteRix.UIComponents.Controllers.Contracts
{
    public interface IAboutController
    {
        #region Commands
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

        #endregion

    }
}
