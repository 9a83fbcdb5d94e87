using MiteRix.Core.Domain;

namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Shared session state; ActiveFileId is what the commands use to look up the linked project.
    /// </summary>
    public interface IStateService
    {

        IActiveUser ActiveUser { get; }
        Project ActiveProject { get; set; }
        
        string ActiveFileId { get; set; }

    }
}
