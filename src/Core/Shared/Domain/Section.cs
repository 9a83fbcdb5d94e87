/*
 * Models code-text content and the responses of a search over it. Section and ContentBase hold a
 * section's text, summaries and identifiers. ContentNodeSearchResponse holds a page of SearchHit
 * results along with Pagination. Each hit pairs a ContentNode with its Highlight entries and
 * TextMatchInfo scores. Search keys use snake_case while content keys are camelCase, so each
 * property names its key explicitly.
 */
using Newtonsoft.Json;

namespace MiteRix.Core.Shared.Domain
{
    public class Section
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("ordinal")] public string Ordinal { get; set; }
        [JsonProperty("ordinalClean")] public string OrdinalClean { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("bookId")] public string BookId { get; set; }
        [JsonProperty("chapterId")] public string ChapterId { get; set; }
        [JsonProperty("content")] public string Content { get; set; }
        [JsonProperty("summarySimple")] public string SummarySimple { get; set; }
        [JsonProperty("summaryComplex")] public string SummaryComplex { get; set; }
        [JsonProperty("keywords")] public string[] Keywords { get; set; }
        [JsonProperty("category")] public string Category { get; set; }
        /// <summary>
        /// The C# name differs from the key: the JSON "entityKind" value lands in Kind.
        /// </summary>
        [JsonProperty("entityKind")] public string Kind { get; set; }
        [JsonProperty("label")] public string Label { get; set; }
        [JsonProperty("xmlId")] public string XmlId { get; set; }
        [JsonProperty("footnote")] public string FootNote { get; set; }
    }

	public class ContentBase
	{
        [JsonProperty("id")] public string Id { get; set; }
		[JsonProperty("ordinal")] public string Ordinal { get; set; }
		[JsonProperty("title")] public string Title { get; set; }
		[JsonProperty("xmlId")] public string XmlId { get; set; }
        /// <summary>
        /// ContentBase splits the text into raw and formatted forms, where Section has a single
        /// Content field.
        /// </summary>
        [JsonProperty("rawContent")] public string RawContent { get; set; }
		[JsonProperty("formattedContent")] public string FormattedContent { get; set; }
		[JsonProperty("summarySimple")] public string SummarySimple { get; set; }
		[JsonProperty("summaryComplex")] public string SummaryComplex { get; set; }
        [JsonProperty("keywords")] public string[] Keywords { get; set; }
		[JsonProperty("category")] public string Category { get; set; }
		[JsonProperty("url")] public string URL { get; set; }
		[JsonProperty("entityKind")] public string Kind { get; set; }
        [JsonProperty("bookId")] public string BookId { get; set; }
        [JsonProperty("chapterId")] public string ChapterId { get; set; }
        [JsonProperty("searchInfo")] public string SearchInfo { get; set; }
	}

	public class ContentNodeSearchResponse
	{
		/// <summary>
		/// Hits is null, not empty, when the key is missing, so callers must check before
		/// iterating.
		/// </summary>
		[JsonProperty("hits")]
		public IList<SearchHit> Hits { get; set; }
		[JsonProperty("pagination")]
		public Pagination Pagination { get; set; }
	}

	public class TextMatchInfo
	{
		[JsonProperty("best_field_score")]
		public double BestFieldScore { get; set; }
		[JsonProperty("best_field_weight")]
		public int BestFieldWeight { get; set; }
		[JsonProperty("fields_matched")]
		public int FieldsMatched { get; set; }
		[JsonProperty("num_tokens_dropped")]
		public int NumTokensDropped { get; set; }
		/// <summary>
		/// Score is held as text, unlike the numeric BestFieldScore, so any comparison needs
		/// parsing first.
		/// </summary>
		[JsonProperty("score")] public string Score { get; set; }
		[JsonProperty("tokens_matched")]
		public int TokensMatched { get; set; }
		[JsonProperty("typo_prefix_score")]
		public int TypoPrefixScore { get; set; }
	}

	public class Pagination
	{
		[JsonProperty("page")] public int Page { get; set; }
		[JsonProperty("total")] public int Total { get; set; }
	}


    public class SearchHit
	{
		[JsonProperty("data")]
		public ContentNode Data { get; set; }
		[JsonProperty("highlights")]
		public IList<Highlight> Highlights { get; set; }
		/// <summary>
		/// The text_match value is held as a double next to the text_match_info object.
		/// </summary>
		[JsonProperty("text_match")]
		public double TextMatch { get; set; }
		[JsonProperty("text_match_info")]
		public TextMatchInfo TextMatchInfo { get; set; }
	}


	public class Highlight
	{
		[JsonProperty("field")] public string Field { get; set; }
		/// <summary>
		/// Both a single Snippet and a Snippets list are mapped, so a highlight may fill either one
		/// depending on the response.
		/// </summary>
		[JsonProperty("snippet")] public string Snippet { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
		[JsonProperty("snippets")] public IList<string> Snippets { get; set; }
		/// <summary>
		/// Indices is typed as double, so whole-number JSON indices are read as doubles and need
		/// casting before use as integers.
		/// </summary>
		[JsonProperty("indices")] public IList<double> Indices { get; set; }
		[JsonProperty("matched_tokens")] public IList<string> MatchedTokens { get; set; }
	}

}
