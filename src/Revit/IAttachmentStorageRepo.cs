/*
 * Gets, sets and deletes a single stored attached file id.
 */
namespace MiteRix.Revit;
public interface IAttachmentStorageRepo
{
    string GetAttachedFileId();
    void SetAttachedFileId(string fileId);
    void DeleteAttachedFileId();
}
