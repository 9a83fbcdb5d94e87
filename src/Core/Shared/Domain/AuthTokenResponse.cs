using Newtonsoft.Json;

namespace MiteRix.Core.Shared.Domain
{
	/// <summary>
	/// Response model when requesting an authentication token
	/// </summary>
	public class AuthTokenResponse
	{
		/// <summary>
		/// No field is required, so a body without authInfo deserializes with AuthInfo left null,
		/// and callers must check it.
		/// </summary>
		[JsonProperty(@"authInfo", Required = Required.Default)]
		public AuthInfo AuthInfo { get; set; }
	}


	public class AuthInfo
	{

		[JsonProperty(@"accessToken", Required = Required.Default)]
		public string AccessToken { get; set; }


		/// <summary>
		/// Missing expiry deserializes to 0, which is indistinguishable from an explicit zero.
		/// </summary>
		[JsonProperty(@"expiresAt", Required = Required.Default)]
		public long ExpiresAt { get; set; }

		[JsonProperty(@"userId", Required = Required.Default)]
		public string UserId { get; set; }

		/// <summary>
		/// Kept so the session can later be refreshed through RefreshTokenAsync.
		/// </summary>
		[JsonProperty(@"sytarexToolsSessionId", Required = Required.Default)]
		public string SytarexToolsSessionId { get; set; }
	}
	/// <summary>
	/// Response model when requesting user data
	/// </summary>
	public class UserMeResponse
	{
		/// <summary>
		/// User profile information
		/// </summary>
		[JsonProperty(@"user", Required = Required.Default)]
		public UserMe UserMe { get; set; }
	}

	/// <summary>
	/// User profile information
	/// </summary>
	public class UserMe
	{
		/// <summary>
		/// Unique identifier for the user
		/// </summary>
		[JsonProperty(@"id", Required = Required.Default)]
		public int Id { get; set; }

		/// <summary>
		/// User's first name
		/// </summary>
		[JsonProperty(@"first_name", Required = Required.Default)]
		public string FirstName { get; set; }

		/// <summary>
		/// User's last name
		/// </summary>
		[JsonProperty(@"last_name", Required = Required.Default)]
		public string LastName { get; set; }

		/// <summary>
		/// User's email address
		/// </summary>
		[JsonProperty(@"email", Required = Required.Default)]
		public string Email { get; set; }

		/// <summary>
		/// Timestamp of user's last login
		/// </summary>
		[JsonProperty(@"last_login", Required = Required.Default)]
		public string LastLogin { get; set; }

		/// <summary>
		/// Timestamp of when the user was created
		/// </summary>
		[JsonProperty(@"created_at", Required = Required.Default)]
		public string CreatedAt { get; set; }
	}

}
