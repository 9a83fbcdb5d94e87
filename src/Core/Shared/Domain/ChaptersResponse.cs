/*
 * ChaptersResponse groups Section lists into chapters, front matter, back matter and appendices.
 * SectionsResponse carries one flat list. Because Required.Default allows missing keys, a list
 * whose key is absent stays null rather than empty.
 */
namespace MiteRix.Core.Shared.Domain;

using System.Collections.Generic;

using Newtonsoft.Json;

public class ChaptersResponse
{
	[JsonProperty(@"chapters", Required = Required.Default)]
	public IList<Section> Chapters { get; set; }

	[JsonProperty(@"frontMatter", Required = Required.Default)]
	public IList<Section> FrontMatter { get; set; }

	[JsonProperty(@"backMatter", Required = Required.Default)]
	public IList<Section> BackMatter { get; set; }

	[JsonProperty(@"appendices", Required = Required.Default)]
	public IList<Section> Appendices { get; set; }
}


public class SectionsResponse
{
	[JsonProperty(@"sections", Required = Required.Default)]
	public IList<Section> Sections { get; set; }
}
