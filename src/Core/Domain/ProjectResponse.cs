/*
 * JSON wrapper for a response whose single `project` property holds a Project.
 */
using Newtonsoft.Json;

namespace MiteRix.Core.Domain;

public class ProjectResponse
{
    [JsonProperty("project")]
    public Project? Project { get; set; }
}
