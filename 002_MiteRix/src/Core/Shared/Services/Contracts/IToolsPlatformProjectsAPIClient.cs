using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;
using System.Threading.Tasks;

namespace MiteRix.Core.Shared.Services.Contracts
{
    /// <summary>
    /// Project, attachment and code element calls. Attachments link a drawing file id to a project.
    /// </summary>
    public interface IToolsPlatformProjectsAPIClient
    {
        Task<ListResponse<Project>> ListProjectsAsync();
        Task<Project> GetProjectAsync(string projectId);

        Task<Attachment> CreateAttachmentAsync(string projectId, string fileId);

        Task<Attachment> GetAttachmentByFileIdAsync(string fileId);

        Task DeleteAttachmentByFileIdAsync(string fileId);
        // Code Element Search
        Task<ListResponse<CodeElement>> ListCodeElementsAsync(string projectId, string? searchText = null,
            CodeDiscipline? codeDiscipline = null);

        /// <summary>
        /// Can return null when no element matches.
        /// </summary>
        Task<CodeElement?> GetCodeElementAsync(string codeElementId, string projectId);


    }
}
