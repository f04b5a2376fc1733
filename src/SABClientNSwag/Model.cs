/*
 * Request and reply bodies of Client, read and written by JsonConvert with its default settings.
 * Outgoing names are therefore the property names as written, and incoming ones are matched to
 * them without regard to case. Nullable value types let a field the server leaves out stay null
 * instead of becoming zero. FileParameter and FileResponse are not JSON: they carry the upload
 * stream and the downloaded stream with its headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SABClientNSwag
{
	public class LoginStatusResponse
	{
		public bool Authenticated { get; set; }
	}

	public class Record
	{
		public long? Id { get; set; }
		public RecordTemplate? Template { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Note { get; set; }
		public string LoginName { get; set; }
		public string Password { get; set; }
		public string PasswordRe { get; set; }
		public string ServerAddress { get; set; }
		public string Site { get; set; }
		public string FileName { get; set; }
		public RecordLauncher? Launcher { get; set; }
		public ICollection<string> Tags { get; set; }
		public Dictionary<string, string> Attributes { get; set; }
	}

	public class Records
	{
		/// <summary>
		/// A member cannot share the name of its enclosing type, so the property is renamed and
		/// mapped back to "records" here.
		/// </summary>
		[JsonProperty("records")]
		public ICollection<Record> Records1 { get; set; }
	}

	public class RecordResponse
	{
		public Record Record { get; set; }
	}

	public class SafeBox
	{
		public long? Id { get; set; }
		public string Name { get; set; }
		public long? ParentId { get; set; }
		public SafeBoxType? Type { get; set; }
	}

	public class SafeBoxes
	{
		public ICollection<SafeBox> Safeboxes { get; set; }
	}

	public class SafeBoxResponse
	{
		public SafeBox Safebox { get; set; }
	}

	public class SafeBoxPermissions
	{
		public ICollection<Permission> Permissions { get; set; }
	}

	public class Permission
	{
		public string User { get; set; }
		public ICollection<string> Rights { get; set; }

		public override string ToString()
		{
			// For example, User "carol" with Rights ["read"] gives "carol: read"; null Rights
			// makes string.Join throw an ArgumentNullException.
			return User + ": " + string.Join(",", Rights);
		}
	}

	public class NewRecordId
	{
		public long? Id { get; set; }
	}

	public class PasswordResponse
	{
		public string Password { get; set; }
	}

	/// <summary>
	/// This is the body that SetPasswordAsync serializes.
	/// </summary>
	public class Body
	{
		public string Password { get; set; }
		public string PasswordRe { get; set; }
	}

	/// <summary>
	/// Unset counts are sent as 0 and unset switches as false; they are written, not left out.
	/// </summary>
	public class PasswordRequirements
	{
		public int MinLength { get; set; }
		public int MinDigits { get; set; }
		public int MinLower { get; set; }
		public int MinUpper { get; set; }
		public int MinSpecial { get; set; }
		public int MinEntropy { get; set; }
		public bool UseDigits { get; set; }
		public bool UseLower { get; set; }
		public bool UseUpper { get; set; }
		public bool UseSpecial { get; set; }
		public string IncludeChars { get; set; }
		public string ExcludeChars { get; set; }
	}

	public class FileParameter
	{
		public FileParameter(Stream data, string fileName, string contentType)
		{
			Data = data;
			FileName = fileName;
			ContentType = contentType;
		}

		/// <summary>
		/// The stream is kept as given and read only when UploadAsync's request goes out.
		/// </summary>
		public Stream Data { get; }
		public string FileName { get; }
		public string ContentType { get; }
	}

	public class FileResponse
	{
		public FileResponse(IReadOnlyDictionary<string, IEnumerable<string>> headers, Stream stream)
		{
			Headers = headers;
			Stream = stream;
		}

		public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }
		public Stream Stream { get; }
	}

	/// <summary>A reply other than success: its status and the server's message.</summary>
	public class ApiException : Exception
	{
		public ApiException(int statusCode, string message) : base(message)
		{
			StatusCode = statusCode;
		}

		/// <summary>
		/// This holds the numeric HTTP status of the failed reply, such as 404.
		/// </summary>
		public int StatusCode { get; }
	}
}
