/*
 * Wraps each vault route in one typed method, and every such method goes through the private
 * SendAsync. SendAsync builds the URL from the trimmed base, adds the access code header only when
 * one is given, and turns any reply other than success into an ApiException. The generic overload
 * then reads the reply body as JSON into the expected model type. DownloadAsync and
 * GetStationPasswordAsync use the raw reply instead: one keeps its stream and headers, the other
 * its text.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SABClientNSwag
{
	/// <summary>
	/// The HTTP client of the vault server. Bodies are JSON through JsonConvert, so its default
	/// settings apply; the access code goes in the X-Access-Code header and the session in the
	/// cookies of the HttpClient.
	/// </summary>
	public class Client
	{
		private readonly string _baseUrl;
		private readonly HttpClient _httpClient;

		public Client(string baseUrl, HttpClient httpClient)
		{
			_baseUrl = baseUrl.TrimEnd('/');
			_httpClient = httpClient;
		}

		public Task<LoginStatusResponse> LoginAsync(string username, string password)
		{
			// The anonymous object serializes with its member names as written, giving
			// {"username":…,"password":…}.
			return SendAsync<LoginStatusResponse>(HttpMethod.Post, "api/login", null, Json(new { username, password }));
		}

		public Task LogoutAsync()
		{
			return SendAsync(HttpMethod.Post, "api/logout", null, null);
		}

		public Task<LoginStatusResponse> GetLoginStatusAsync()
		{
			return SendAsync<LoginStatusResponse>(HttpMethod.Get, "api/login", null, null);
		}

		public Task<LoginStatusResponse> Authenticate2FAsync(string code)
		{
			return SendAsync<LoginStatusResponse>(HttpMethod.Post, "api/login/2fa", null, Json(new { code }));
		}

		public Task<SafeBoxes> GetSafeBoxesAsync()
		{
			return SendAsync<SafeBoxes>(HttpMethod.Get, "api/safeboxes", null, null);
		}

		public Task<SafeBoxes> GetChildSafeBoxesAsync(long id)
		{
			return SendAsync<SafeBoxes>(HttpMethod.Get, $"api/safeboxes/{id}/children", null, null);
		}

		public Task<SafeBoxResponse> GetSafeBoxAsync(long id)
		{
			return SendAsync<SafeBoxResponse>(HttpMethod.Get, $"api/safeboxes/{id}", null, null);
		}

		public Task<SafeBoxPermissions> GetSafeBoxPermissionsAsync(long id)
		{
			return SendAsync<SafeBoxPermissions>(HttpMethod.Get, $"api/safeboxes/{id}/permissions", null, null);
		}

		public Task<NewRecordId> CreateSafeBoxAsync(string accessCode, SafeBox body)
		{
			return SendAsync<NewRecordId>(HttpMethod.Post, "api/safeboxes", accessCode, Json(body));
		}

		public Task<NewRecordId> CreateChildSafeBoxAsync(string accessCode, SafeBox body, long id)
		{
			return SendAsync<NewRecordId>(HttpMethod.Post, $"api/safeboxes/{id}/children", accessCode, Json(body));
		}

		public Task DeleteChildSafeBoxAsync(long id)
		{
			// This is the same path as any box's delete and carries no access code.
			return SendAsync(HttpMethod.Delete, $"api/safeboxes/{id}", null, null);
		}

		public Task<Records> GetRecordsAsync(long id)
		{
			return SendAsync<Records>(HttpMethod.Get, $"api/safeboxes/{id}/records", null, null);
		}

		public Task<RecordResponse> GetRecordAsync(long id, string accessCode)
		{
			return SendAsync<RecordResponse>(HttpMethod.Get, $"api/records/{id}", accessCode, null);
		}

		public Task<NewRecordId> CreateRecordAsync(Record body, long id, string accessCode)
		{
			return SendAsync<NewRecordId>(HttpMethod.Post, $"api/safeboxes/{id}/records", accessCode, Json(body));
		}

		public Task<RecordResponse> UpdateRecordAsync(Record body, long id, string accessCode)
		{
			return SendAsync<RecordResponse>(HttpMethod.Put, $"api/records/{id}", accessCode, Json(body));
		}

		public Task DeleteRecordAsync(long id)
		{
			return SendAsync(HttpMethod.Delete, $"api/records/{id}", null, null);
		}

		public Task<PasswordResponse> GetPasswordAsync(string accessCode, long id)
		{
			return SendAsync<PasswordResponse>(HttpMethod.Get, $"api/records/{id}/password", accessCode, null);
		}

		public Task SetPasswordAsync(string accessCode, Body body, long id)
		{
			return SendAsync(HttpMethod.Put, $"api/records/{id}/password", accessCode, Json(body));
		}

		/// <summary>The body stream with all headers of the reply, its content headers included.</summary>
		public async Task<FileResponse> DownloadAsync(string accessCode, long id, string attribute)
		{
			// Escaping keeps the attribute a single path segment, so "my file" becomes
			// "my%20file"; a null attribute makes Uri.EscapeDataString throw an
			// ArgumentNullException.
			var response = await SendAsync(HttpMethod.Get, $"api/records/{id}/files/{Uri.EscapeDataString(attribute)}", accessCode, null);
			// Keys compare without regard to case, so a lookup of "content-disposition" finds
			// "Content-Disposition".
			var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value, StringComparer.OrdinalIgnoreCase);
			// The response is not disposed here, so the returned stream is left for the caller to
			// read and close.
			return new FileResponse(headers, await response.Content.ReadAsStreamAsync());
		}

		public Task UploadAsync(string accessCode, long id, string attribute, FileParameter file)
		{
			// The stream is wrapped, not copied; it is read only when the request is sent, so it
			// must stay open until the task ends.
			var part = new StreamContent(file.Data);
			// A malformed content type throws a FormatException before any request is made.
			part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType);
			var content = new MultipartFormDataContent { { part, "file", file.FileName } };
			return SendAsync(HttpMethod.Post, $"api/records/{id}/files/{Uri.EscapeDataString(attribute)}", accessCode, content);
		}

		public Task<PasswordResponse> GenerateUserPasswordAsync(Type type)
		{
			// The parameter's ToString goes into the path unescaped.
			return SendAsync<PasswordResponse>(HttpMethod.Get, $"api/passwords/{type}", null, null);
		}

		public Task<PasswordResponse> GenerateCustomPasswordAsync(PasswordRequirements body)
		{
			return SendAsync<PasswordResponse>(HttpMethod.Post, "api/passwords", null, Json(body));
		}

		/// <summary>The reply is text: the status, then its fields, comma-separated.</summary>
		public async Task<string> GetStationPasswordAsync(string ticket, string stationName, Platform? platform, string userName)
		{
			// Null strings become empty values, and a null platform interpolates as nothing,
			// giving "…&platform=". A ticket "a b" is sent as "a%20b".
			var response = await SendAsync(HttpMethod.Get, $"api/station-password?ticket={Uri.EscapeDataString(ticket ?? "")}&station={Uri.EscapeDataString(stationName ?? "")}&user={Uri.EscapeDataString(userName ?? "")}&platform={platform}", null, null);
			// The text is returned unparsed; splitting the status from its fields is left to the
			// caller.
			return await response.Content.ReadAsStringAsync();
		}

		private static HttpContent Json(object body)
		{
			// StringContent marks the body as application/json with charset utf-8.
			return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
		}

		private async Task<T> SendAsync<T>(HttpMethod method, string path, string accessCode, HttpContent content)
		{
			var response = await SendAsync(method, path, accessCode, content);
			// An empty body or the JSON literal null yields null for a reference type T.
			return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
		}

		/// <summary>A reply other than success throws an ApiException with the server's message.</summary>
		private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string accessCode, HttpContent content)
		{
			// Content is null for the GET and DELETE calls, so no body is sent.
			var request = new HttpRequestMessage(method, _baseUrl + "/" + path) { Content = content };
			if (accessCode != null)
				request.Headers.Add("X-Access-Code", accessCode);
			var response = await _httpClient.SendAsync(request);
			if (!response.IsSuccessStatusCode)
				throw new ApiException((int)response.StatusCode, $"{await response.Content.ReadAsStringAsync()} (HTTP {(int)response.StatusCode})");
			return response;
		}
	}
}
