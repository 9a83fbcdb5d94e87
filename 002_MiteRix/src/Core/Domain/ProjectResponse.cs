using Newtonsoft.Json;
using MiteRix.Core;

namespace MiteRix.Core.Domain
{
    /// <summary>
    /// Wrapper whose single "project" field is optional, so a body without it leaves Project null.
    /// </summary>
    public class ProjectResponse
    {
        [JsonProperty("project", Required = Required.Default)]
        public Project Project { get; set; }
    }
}
