/*
 * Async client contract for projects, file attachments and code elements. Attachments are read and
 * deleted by file id alone, while code elements are listed or fetched within a project id.
 */
using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;

namespace MiteRix.Core.Shared.Services.Contracts;

public interface IToolsPlatformProjectsAPIClient
{
    Task<ListResponse<Project>> ListProjectsAsync();
    Task<Project> GetProjectAsync(string projectId);
    /// <summary>
    /// Links a file id to a project and returns the resulting Attachment.
    /// </summary>
    Task<Attachment> CreateAttachmentAsync(string projectId, string fileId);
    Task<Attachment> GetAttachmentByFileIdAsync(string fileId);
    Task DeleteAttachmentByFileIdAsync(string fileId);
    Task<ListResponse<CodeElement>> ListCodeElementsAsync(string projectId, string searchText = null, CodeDiscipline? codeDiscipline = null);
    Task<CodeElement> GetCodeElementAsync(string codeElementId, string projectId);
}
