using Newtonsoft.Json;

namespace MiteRix.Core.Shared.Domain
{
	/// <summary>
	/// Standard response model for list endpoints
	/// </summary>
	public class ListResponse<T>
	{
		/// <summary>
		/// Array of items in the response
		/// </summary>
		[JsonProperty(@"items", Required = Required.Default)]
		public List<T> Items { get; set; }

		/// <summary>
		/// Cursor for pagination
		/// </summary>
		[JsonProperty(@"next", Required = Required.Default)]
		public string Next { get; set; }
	}
}
