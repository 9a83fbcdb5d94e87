/*
 * Reads and writes one Project record held on the Revit side.
 */
using MiteRix.Core.Domain;

namespace MiteRix.Revit;

public interface IProjectStorageRepo
{
    Project GetProjectData();
    void SetProjectData(Project info);
}
