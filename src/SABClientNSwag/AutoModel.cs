using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SABClientNSwag
{
	#pragma warning disable // Disable all warnings

	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum AccountTemplate
	{
		[EnumMember(Value = "account")]
		Account = 0,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum CertificateRecordTemplate
	{
		[EnumMember(Value = "cert")]
		Cert = 0,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum CreditCardRecordTemplate
	{
		[EnumMember(Value = "ccard")]
		Ccard = 0,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum FileRecordTemplate
	{
		[EnumMember(Value = "file")]
		File = 0,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum MessageSeverity
	{
		[EnumMember(Value = "SUCCESS")]
		SUCCESS = 0,
		[EnumMember(Value = "INFO")]
		INFO = 1,
		[EnumMember(Value = "WARNING")]
		WARNING = 2,
		[EnumMember(Value = "ERROR")]
		ERROR = 3,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum PathItemTemplate
	{
		[EnumMember(Value = "account")]
		Account = 0,
		[EnumMember(Value = "accountSec")]
		AccountSec = 1,
		[EnumMember(Value = "file")]
		File = 2,
		[EnumMember(Value = "cert")]
		Cert = 3,
		[EnumMember(Value = "ccard")]
		Ccard = 4,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum PathItemType
	{
		[EnumMember(Value = "ACCOUNT")]
		ACCOUNT = 0,
		[EnumMember(Value = "SAFEBOX")]
		SAFEBOX = 1,
		[EnumMember(Value = "SAFEBOX_GROUP")]
		SAFEBOX_GROUP = 2,
		[EnumMember(Value = "WHITEBOX")]
		WHITEBOX = 3,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum Platform
	{
		[EnumMember(Value = "WINDOWS")]
		WINDOWS = 0,
		[EnumMember(Value = "LINUX")]
		LINUX = 1,
		[EnumMember(Value = "MAC")]
		MAC = 2,
		[EnumMember(Value = "LDAP")]
		LDAP = 3,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum Platform2
	{
		[EnumMember(Value = "WINDOWS")]
		WINDOWS = 0,
		[EnumMember(Value = "LINUX")]
		LINUX = 1,
		[EnumMember(Value = "MAC")]
		MAC = 2,
		[EnumMember(Value = "LDAP")]
		LDAP = 3,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum Platform3
	{
		[EnumMember(Value = "WINDOWS")]
		WINDOWS = 0,
		[EnumMember(Value = "LINUX")]
		LINUX = 1,
		[EnumMember(Value = "MAC")]
		MAC = 2,
		[EnumMember(Value = "LDAP")]
		LDAP = 3,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum RecordLauncher
	{
		[EnumMember(Value = "NONE")]
		NONE = 0,
		[EnumMember(Value = "REMOTE_DESKTOP")]
		REMOTE_DESKTOP = 1,
		[EnumMember(Value = "SSH")]
		SSH = 2,
		[EnumMember(Value = "SFTP")]
		SFTP = 3,
		[EnumMember(Value = "SCP")]
		SCP = 4,
		[EnumMember(Value = "TELNET")]
		TELNET = 5,
		[EnumMember(Value = "FTP")]
		FTP = 6,
		[EnumMember(Value = "RASDIAL")]
		RASDIAL = 7,
		[EnumMember(Value = "WINBOX")]
		WINBOX = 8,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum RecordTemplate
	{
		[EnumMember(Value = "account")]
		Account = 0,
		[EnumMember(Value = "account-sec")]
		AccountSec = 1,
		[EnumMember(Value = "file")]
		File = 2,
		[EnumMember(Value = "cert")]
		Cert = 3,
		[EnumMember(Value = "ccard")]
		Ccard = 4,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum SafeBoxType
	{
		[EnumMember(Value = "SAFEBOX")]
		SAFEBOX = 0,
		[EnumMember(Value = "SAFEBOX_GROUP")]
		SAFEBOX_GROUP = 1,
		[EnumMember(Value = "WHITEBOX")]
		WHITEBOX = 2,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum SecretAccountTemplate
	{
		[EnumMember(Value = "account-sec")]
		AccountSec = 0,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum Type
	{
		[EnumMember(Value = "login")]
		Login = 0,
		[EnumMember(Value = "accessCode")]
		AccessCode = 1,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum Type2
	{
		[EnumMember(Value = "login")]
		Login = 0,
		[EnumMember(Value = "accessCode")]
		AccessCode = 1,
	}
	
	/// <summary>Enumeration.</summary>
	[GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public enum WhiteBoxType
	{
		[EnumMember(Value = "WHITEBOX")]
		WHITEBOX = 0,
	}
}
