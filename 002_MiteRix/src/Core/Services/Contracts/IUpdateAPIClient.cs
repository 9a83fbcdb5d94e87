using MiteRix.Core.Domain;
using System.Threading.Tasks;

namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Fetches the installer manifest used to look for updates.
    /// </summary>
    public interface IUpdateAPIClient
    {
        Task<AppManifest> GetInstallerManifest();
    }
}
