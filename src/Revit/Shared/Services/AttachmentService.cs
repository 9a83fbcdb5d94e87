/*
 * Gives each Revit document a stable attachment file ID, created as a new GUID string the first
 * time one is asked for and kept in the document through AttachmentExtensibleStorageRepo.
 * AttachFile reads the stored ID first. Only when none exists and the document is writable does it
 * open a transaction, read again and write a new ID. DeleteFileId wraps the repo's delete in its
 * own transaction, and GetFileId only reads.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using MiteRix.Core.Logging;
using MiteRix.Revit.Repos;
using MiteRix.Revit.Shared.Services.Contracts;
using Microsoft.Extensions.Logging;

namespace MiteRix.Revit.Shared.Services
{
    internal class AttachmentService : IAttachmentService
    {
        private static ILogger? _logger;
        static ILogger Logger => _logger ??= HostLogging.GetLogger<AttachmentService>();
        private readonly IAttachmentStorageRepo _attachmentStorageRepo;
        private Document? _document;

        public AttachmentService(Document document)
        {
            _attachmentStorageRepo = new AttachmentExtensibleStorageRepo(document);
            _document = document;
            Logger.LogInformation("Creating attachment service for document " + document.PathName);
        }

        /// <summary>
        /// Returns the stored ID or a newly written one, or null when no ID is stored and the
        /// document is read-only or cannot be changed.
        /// </summary>
        public string? AttachFile()
        {
            Logger.LogInformation($"Attaching File");
            // This first read needs no transaction, so a document that already has an ID, even a
            // read-only one, returns it without touching the model.
            string? fileId = _attachmentStorageRepo.GetAttachedFileId();
            if (fileId != null)
            {
                Logger.LogInformation($"Attachment File Id Already exists " + fileId);
                return fileId;
            }

            // Don't attempt a transaction on documents that are read-only
            if (_document == null || _document.IsReadOnly)
            {
                Logger.LogWarning($"Document is null or read-only, cannot attach file ID");
                return null;
            }

            using (Transaction tr = new Transaction(_document, "Attach File ID"))
            {
                try
                {
                    var txStatus = tr.Start();
                    if (txStatus != TransactionStatus.Started)
                    {
                        Logger.LogWarning($"Cannot start transaction (status: {txStatus}). Document may be in read-only mode.");
                        // Try to get existing file ID one more time before returning null
                        return _attachmentStorageRepo.GetAttachedFileId();
                    }

                    // Reads again inside the transaction. If an ID is found, it is returned and
                    // the unused transaction is rolled back, so an existing ID is never replaced.
                    fileId = _attachmentStorageRepo.GetAttachedFileId();
                    if (fileId != null)
                    {
                        Logger.LogInformation($"Attachment File Id was created by another operation: " + fileId);
                        tr.RollBack();
                        return fileId;
                    }

                    fileId = Guid.NewGuid().ToString();
                    Logger.LogInformation($"Attachment File Id Does not Exist, Creating " + fileId);
                    _attachmentStorageRepo.SetAttachedFileId(fileId);
                    tr.Commit();
                    return fileId;
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
                {
                    // Transaction or document in invalid state (read-only, regeneration in progress, etc.)
                    Logger.LogWarning($"Cannot modify document: {ex.Message}. Document may be in read-only mode or another transaction is active.");

                    // Try to rollback if transaction was started
                    if (tr.GetStatus() == TransactionStatus.Started)
                    {
                        // The status is checked first because RollBack is valid only on a started
                        // transaction.
                        tr.RollBack();
                    }

                    // Try to get existing file ID before giving up
                    return _attachmentStorageRepo.GetAttachedFileId();
                }
            }
        }

        public void DeleteFileId()
        {
            // The repo's delete changes the model, so it runs in this transaction. If no ID is
            // stored, the repo only logs and the commit has nothing to save.
            using (Transaction tr = new Transaction(_document))
            {
                tr.Start("Deleting File Id");
                _attachmentStorageRepo.DeleteAttachedFileId();
                tr.Commit();
            }
        }

        public string? GetFileId()
        {
            return _attachmentStorageRepo.GetAttachedFileId();
        }
    }
}
