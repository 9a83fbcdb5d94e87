/*
 * Maps an installer manifest JSON document onto one class: file names, the host application and
 * its supported versions, the plugin version, timestamps and keys. Every value stays a string,
 * timestamps included, so nothing is parsed on read.
 */
using Newtonsoft.Json;
namespace MiteRix.Core.Domain;

// Core domain models

#region Table: public.app_manifest_cache

public class AppManifest
{
	[JsonProperty("installerFileName")] public string InstallerFileName { get; set; }
	[JsonProperty("installerBuildTimeStamp")] public string InstallerBuildTimeStamp { get; set; }
	[JsonProperty("hostApp")] public string HostApp { get; set; }
	[JsonProperty("hostAppVersions")] public System.Collections.Generic.IList<string> HostAppVersions { get; set; }
	[JsonProperty("pluginVersion")] public string PluginVersion { get; set; }
	[JsonProperty("releaseNotesFileName")] public string ReleaseNotesFileName { get; set; }
	[JsonProperty("description")] public string Description { get; set; }
	/// <summary>
	/// This JSON key is capitalized, unlike the camelCase keys around it, and Json.NET writes it
	/// exactly as given.
	/// </summary>
	[JsonProperty("ShortSha")] public string ShortSha { get; set; }
	[JsonProperty("timeStamp")] public string TimeStamp { get; set; }
	[JsonProperty("sentryKey")] public string SentryKey { get; set; }
	[JsonProperty("manifestURL")] public string manifestURL { get; set; }
}

#endregion
