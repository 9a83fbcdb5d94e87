/*
 * Keeps one string, an attachment file ID, in Revit extensible storage on the document's
 * ProjectInformation element. The schema is looked up or built on first access to AttachmentSchema
 * and reused after that, and the get, set and delete methods all go through it. Reading needs no
 * transaction, but SetAttachedFileId and DeleteAttachedFileId change the model, so they must run
 * inside a transaction the caller has opened, as AttachmentService does. Each method logs a
 * warning and does nothing when the document or its ProjectInformation is null.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using static MiteRix.Core.Constants;
using MiteRix.Core.Logging;
using Microsoft.Extensions.Logging;

namespace MiteRix.Revit.Repos
{
    public class AttachmentExtensibleStorageRepo : IAttachmentStorageRepo
    {
        private static ILogger? _logger;
        /// <summary>
        /// One logger is shared by all instances and is created on first use rather than when the
        /// type loads.
        /// </summary>
        static ILogger Logger => _logger ??= HostLogging.GetLogger<AttachmentExtensibleStorageRepo>();
        private Schema? _attachmentSchema;
        private Document? _doc;

        public AttachmentExtensibleStorageRepo(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Caches the schema per instance on first access; the static builder below hands back the
        /// session-wide schema for this GUID once it exists.
        /// </summary>
        public Schema AttachmentSchema
        {
            get
            {
                if (_attachmentSchema == null)
                {
                    _attachmentSchema = _createAttachmentSchema();
                }
                return _attachmentSchema;
            }
        }

        static Schema _createAttachmentSchema()
        {
            var guid = new Guid("07a749cb-f38b-46c0-bf42-97b330d77702");
            // A schema exists once per session, also when an opened model brought it along, and
            // building it again fails; so it is looked up first.
            if (Schema.Lookup(guid) is Schema existing)
                return existing;
            SchemaBuilder sb = new SchemaBuilder(guid);
            sb.SetReadAccessLevel(AccessLevel.Public);
            sb.SetWriteAccessLevel(AccessLevel.Public);
            sb.SetSchemaName("MiteRixAttachmentSchema");
            sb.SetDocumentation("Where MiteRix puts project info.");
            sb.SetVendorId("MiteRix");
            // Every method reads or writes this field by the name serializedData, so that name
            // must stay in step with them.
            sb.AddSimpleField("serializedData", RevitValues.TypeSerialiedData);
            return sb.Finish();
        }

        public string? GetAttachedFileId()
        {
            // Null-check guards: ProjectInformation is null for family documents,
            // so a project document is expected here.
            if (_doc == null)
            {
                Logger.LogWarning("Document is null, cannot get attached file ID");
                return null;
            }

            if (_doc.ProjectInformation == null)
            {
                Logger.LogWarning("ProjectInformation is null, cannot get attached file ID");
                return null;
            }

            Entity fileIdStorage = _doc.ProjectInformation.GetEntity(AttachmentSchema);
            // Only an entity whose schema GUID matches this schema is read; any other result
            // counts as no stored ID and yields null.
            if (fileIdStorage != null && fileIdStorage.SchemaGUID.ToString() == AttachmentSchema.GUID.ToString())
            {
                string fileId = fileIdStorage.Get<string>(AttachmentSchema.GetField("serializedData"));
                if (fileId != null)
                {
                    Logger.LogInformation($"Attached File Id: " + fileId);
                    return fileId;
                }
            }

            return null;
        }

        public void SetAttachedFileId(string fileId)
        {
            // Null-check guards: see GetAttachedFileId for context.
            if (_doc == null)
            {
                Logger.LogWarning("Document is null, cannot set attached file ID");
                return;
            }

            if (_doc.ProjectInformation == null)
            {
                Logger.LogWarning("ProjectInformation is null, cannot set attached file ID");
                return;
            }

            // A fresh entity replaces whatever entity of this schema the element held, so setting
            // again overwrites the old ID rather than adding a second one.
            Entity fileIdStorage = new Entity(AttachmentSchema);
            Field fileIdField = AttachmentSchema.GetField("serializedData");
            fileIdStorage.Set<string>(fileIdField, fileId);
            Logger.LogInformation("Set File ID: " + fileId);

            // SetEntity changes the model, so a transaction must already be open here.
            _doc.ProjectInformation.SetEntity(fileIdStorage);
        }

        public void DeleteAttachedFileId()
        {
            Logger.LogInformation("Deleting attached fileId");

            // Null-check guards: see GetAttachedFileId for context.
            if (_doc == null)
            {
                Logger.LogWarning("Document is null, cannot delete attached file ID");
                return;
            }

            if (_doc.ProjectInformation == null)
            {
                Logger.LogWarning("ProjectInformation is null, cannot delete attached file ID");
                return;
            }

            Entity fileIdStorage = _doc.ProjectInformation.GetEntity(AttachmentSchema);
            // When nothing is stored, the delete is skipped and only logged, so a second call just
            // logs.
            if (fileIdStorage != null && fileIdStorage.SchemaGUID.ToString() == AttachmentSchema.GUID.ToString())
            {
                Logger.LogInformation("Get entity, deleting");
                _doc.ProjectInformation.DeleteEntity(AttachmentSchema);
            }
            else
            {
                Logger.LogInformation("No Entity, will not delete");
            }
        }
    }
}
