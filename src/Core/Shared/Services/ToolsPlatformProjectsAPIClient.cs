/*
 * Wraps the Tools Platform project endpoints: listing and fetching projects, creating, finding and
 * deleting a file's attachment, and listing or fetching code elements. Every method calls
 * EnsureSuccessStatusCode before reading any body, so a non-success status surfaces as
 * HttpRequestException. Bodies are deserialized with Json.NET, and single-item envelopes such as
 * ProjectResponse and AttachmentResponse are unwrapped. Paths begin with a slash, so they resolve
 * from the host root of the base address rather than below any base path.
 */
using MiteRix.Core.Domain;
using MiteRix.Core.Shared.Domain;
using MiteRix.Core.Shared.Services.Contracts;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System.Text;
using System.Web;

namespace MiteRix.Core.Shared.Services
{
	public class ToolsPlatformProjectsAPIClient : IToolsPlatformProjectsAPIClient
	{
		private HttpClient _toolsClient;
		private readonly ILogger _logger;

		public ToolsPlatformProjectsAPIClient(HttpClient client, ILogger<ToolsPlatformProjectsAPIClient> logger, IConfiguration configuration)
		{
			_toolsClient = client;
			_logger = logger;
		}

		public async Task<ListResponse<Project>> ListProjectsAsync()
		{
			_logger.LogInformation("Fecthing projcets");
			var response = await _toolsClient.GetAsync($"/projects");
			response.EnsureSuccessStatusCode();
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructuted = JsonConvert.DeserializeObject<ListResponse<Project>>(responseBody);
			// The whole response is serialized back to JSON only to write this log line.
			_logger.LogInformation($"Recieved {JsonConvert.SerializeObject(responseStructuted)}");
			return responseStructuted;
		}

		public async Task<Project> GetProjectAsync(string projectId)
		{
			_logger.LogInformation("Fecthing projcet " + projectId);
			var response = await _toolsClient.GetAsync($"/projects/{projectId}");
			response.EnsureSuccessStatusCode();
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructuted = JsonConvert.DeserializeObject<ProjectResponse>(responseBody);
			_logger.LogInformation($"Recieved {JsonConvert.SerializeObject(responseStructuted)}");
			// The project is taken out of its ProjectResponse wrapper; a null body returns null
			// rather than throwing.
			return responseStructuted?.Project;
		}

		public async Task<Attachment> CreateAttachmentAsync(string projectId, string fileId)
		{
			_logger.LogInformation("Creating Attachment");
			var requestBody = new CreateAttachmentRequest()
			{
				FileId = fileId,
				ProjectId = projectId
			};
			// The request body is CreateAttachmentRequest serialized to JSON and sent as UTF-8
			// application/json.
			var content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");
			var response = await _toolsClient.PostAsync($"/attachments", content);
			response.EnsureSuccessStatusCode();
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructuted = JsonConvert.DeserializeObject<AttachmentResponse>(responseBody);
			_logger.LogInformation($"Recieved {JsonConvert.SerializeObject(responseStructuted)}");
			return responseStructuted?.Attachment;
		}

		public async Task<Attachment> GetAttachmentByFileIdAsync(string fileId)
		{
			_logger.LogInformation("Fetching attachment of " + fileId);
			// Attachments are looked up by file rather than by project, and the body is read as a
			// single AttachmentResponse.
			var response = await _toolsClient.GetAsync($"/files/{fileId}/attachments");
			response.EnsureSuccessStatusCode();
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructuted = JsonConvert.DeserializeObject<AttachmentResponse>(responseBody);
			_logger.LogInformation($"Recieved {JsonConvert.SerializeObject(responseStructuted)}");
			return responseStructuted?.Attachment;
		}

		public async Task DeleteAttachmentByFileIdAsync(string fileId)
		{
			_logger.LogInformation("Fetching attachment of " + fileId);
			// Deletion uses the same file-scoped path as the lookup, and no response body is read.
			var response = await _toolsClient.DeleteAsync($"/files/{fileId}/attachments");
			response.EnsureSuccessStatusCode();
			_logger.LogInformation($"Deleted Attachment for fileId");
		}


		public async Task<ListResponse<CodeElement>> ListCodeElementsAsync(string projectId, string? searchText = null, CodeDiscipline? codeDiscipline = default)
		{
			_logger.LogInformation("Listing Code Elements for " + projectId);
			// With projectId "p1", searchText "a b" and no discipline, the query is
			// "/code-elements?projectId=p1&searchText=a+b".
			var query = $"/code-elements?projectId={projectId}";

			if (!string.IsNullOrEmpty(searchText))
			{
				var encodedSearchText = HttpUtility.UrlEncode(searchText);
				query = query + $"&searchText={encodedSearchText}";
			}

			if (codeDiscipline != null)
			{
				// The discipline is appended through its ToString, without encoding.
				query = query + $"&codeDiscipline={codeDiscipline}";
			}
			var response = await _toolsClient.GetAsync(query);
			response.EnsureSuccessStatusCode();
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructuted = JsonConvert.DeserializeObject<ListResponse<CodeElement>>(responseBody);
			_logger.LogInformation($"Received {responseStructuted?.Items?.Count ?? 0} attachment commits");
			// A null result, such as from an empty body, becomes a response with an empty Items
			// list.
			return responseStructuted ?? new ListResponse<CodeElement>() { Items = new List<CodeElement>() };
		}
		public async Task<CodeElement> GetCodeElementAsync(string codeElementId, string projectId)
		{
			_logger.LogInformation($"Getting code element {codeElementId} for project {projectId}");
			// Only codeElementId goes into the path; projectId appears only in the log message.
			var response = await _toolsClient.GetAsync($"/code-element/{codeElementId}");
			response.EnsureSuccessStatusCode();
			var responseBody = await response.Content.ReadAsStringAsync();
			var responseStructured = JsonConvert.DeserializeObject<CodeElement>(responseBody);
			_logger.LogInformation($"Retrieved code element {responseStructured?.Id}");
			return responseStructured;
		}

	}
}
