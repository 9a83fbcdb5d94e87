using System.Threading.Tasks;

namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Completes with true when a newer version than the installed one is available.
    /// </summary>
    public interface IUpdateService
    {
        public Task<bool> IsNewerAvailable();
    }

}
