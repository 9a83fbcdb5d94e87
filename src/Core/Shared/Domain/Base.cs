/*
 * Base types for JSON response models, mapped by Json.NET to camelCase keys. Base holds creation
 * and update timestamps as raw strings, so no date parsing happens during deserialization.
 * TenantBase extends it with creator, updater and tenant IDs plus a display name for each.
 */
using Newtonsoft.Json;

namespace MiteRix.Core.Shared.Domain
{
	public class Base
	{
		[JsonProperty(@"createdAt", Required = Required.Default)]
		public string CreatedAt { get; set; }

		[JsonProperty(@"updatedAt", Required = Required.Default)]
		public string UpdatedAt { get; set; }

		
	}

	public class TenantBase : Base
	{
		[JsonProperty(@"createdBy", Required = Required.Default)]
		public string CreatedBy { get; set; }

		[JsonProperty(@"updatedBy", Required = Required.Default)]
		public string UpdatedBy { get; set; }

		[JsonProperty(@"tenantId", Required = Required.Default)]
		public string TenantId { get; set; }

		[JsonProperty(@"createdByDisplayName", Required = Required.Default)]
		public string CreatedByDisplayName { get; set; }


		[JsonProperty(@"updatedByDisplayName", Required = Required.Default)]
		public string UpdatedByDisplayName { get; set; }


		[JsonProperty(@"tenantDisplayName", Required = Required.Default)]
		public string TenantDisplayName { get; set; }
	}
}
