/*
 * Revit-side access to the file id: read it, delete it, or attach the file and get an id back.
 */
namespace MiteRix.Revit.Shared.Services.Contracts;

public interface IAttachmentService
{
    string GetFileId();
    void DeleteFileId();
    string AttachFile();
}
