/*
 * Stores a Project as one JSON string in extensible storage on ProjectInformation and reads it
 * back. The schema is found or built once and cached per instance. GetProjectData deserializes the
 * stored JSON, SetProjectData serializes and overwrites it, and DeleteProjectData removes the
 * entity. The writing methods use SubTransactions, so callers must already have a Transaction
 * open. Each method uses the document and its ProjectInformation directly, so both must be
 * present.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using static MiteRix.Core.Constants;
using MiteRix.Core.Domain;
using MiteRix.Core.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MiteRix.Revit.Repos
{
    public class ProjectExtensibleStorageRepo : IProjectStorageRepo
    {
        private static ILogger? _logger;
        static ILogger Logger => _logger ??= HostLogging.GetLogger<ProjectExtensibleStorageRepo>();
        private Schema? _projectSchema;
        private Document? _doc;

        public ProjectExtensibleStorageRepo(Document doc)
        {
            _doc = doc;
        }

        public Schema ProjectSchema
        {
            get
            {
                if (_projectSchema == null)
                {
                    _projectSchema = _createProjectSchema();
                }
                return _projectSchema;
            }
        }

        static Schema _createProjectSchema()
        {
            // This GUID differs from the attachment schema's, so both entities can sit on the same
            // ProjectInformation element without replacing each other.
            var guid = new Guid("3a95cf82-02e3-436a-8ff9-b92be07f5a64");
            // A schema exists once per session, also when an opened model brought it along, and
            // building it again fails; so it is looked up first.
            if (Schema.Lookup(guid) is Schema existing)
                return existing;
            SchemaBuilder sb = new SchemaBuilder(guid);
            sb.SetReadAccessLevel(AccessLevel.Public);
            sb.SetWriteAccessLevel(AccessLevel.Public);
            sb.SetSchemaName("MiteRixProjectSchema");
            sb.SetDocumentation("Where MiteRix puts project info.");
            sb.SetVendorId("MiteRix");
            sb.AddSimpleField("serializedData", RevitValues.TypeSerialiedData);
            return sb.Finish();
        }

        public Project? GetProjectData()
        {
            var entity = _doc!.ProjectInformation.GetEntity(ProjectSchema);
            // Returns null unless an entity of this schema holds a non-null string, which is then
            // deserialized into a Project.
            if (entity != null && entity.SchemaGUID.ToString() == ProjectSchema.GUID.ToString())
            {
                string? jsonData = entity.Get<string>(ProjectSchema.GetField("serializedData"));
                if (jsonData != null)
                {
                    Logger.LogInformation($"Project Data: " + jsonData);
                    return JsonConvert.DeserializeObject<Project>(jsonData);
                }
            }

            return null;
        }

        public void SetProjectData(Project info)
        {
            // A SubTransaction can start only inside an open Transaction, so this works only while
            // the caller has one running; the write then becomes part of the caller's undo step.
            using var t = new SubTransaction(_doc);
            t.Start();
            Entity storageEntity = new(ProjectSchema);
            // Get a field object from the schema        
            Field projectInfoField = ProjectSchema.GetField("serializedData");
            // The whole Project goes in as one JSON string, overwriting any entity of this schema
            // stored before.
            storageEntity.Set(projectInfoField, JsonConvert.SerializeObject(info));
            Logger.LogInformation($"Set Project Data: " + JsonConvert.SerializeObject(info));

            _doc!.ProjectInformation.SetEntity(storageEntity);
            t.Commit();
        }

        public void DeleteProjectData()
        {
            Logger.LogInformation($"Deleting project data");
            var entity = _doc!.ProjectInformation.GetEntity(ProjectSchema);
            if (entity != null && entity.SchemaGUID.ToString() == ProjectSchema.GUID.ToString())
            {
                Logger.LogInformation($"Get entitiy, deleting");
                using var t = new SubTransaction(_doc);
                t.Start();
                _doc.ProjectInformation.DeleteEntity(ProjectSchema);
                t.Commit();
            }
            else
            {
                Logger.LogInformation($"No Entity, will not delete");
            }
        }
    }
}
