/*
 * Builds Record objects locally, without calling the server, and writes them to the pipeline,
 * where Add-Record accepts a piped Record. ProcessRecord creates a record with the name, the note,
 * and empty Tags and Attributes, then calls the virtual FillAttributes. The base version parses
 * the Template parameter, while each subclass sets a fixed template and adds attribute keys with
 * empty or given values. The account variants also check that the password and its repetition
 * agree.
 */
using System;
using System.Security;
using System.Management.Automation;
using System.Collections.Generic;

using SABClientNSwag;

namespace SecureAnyBox.PowerShell
{
	[Cmdlet(VerbsCommon.New, "Record")]
	[OutputType(typeof(Record))]
	public class NewRecord : Cmdlet
	{
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
		public string Name { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true)]
		public string Note { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string Template { get; set; } = "Account";


		override protected void BeginProcessing ()
		{
			base.BeginProcessing ();
		}


		/// <summary>
		/// Enum.Parse takes member names such as Account or Ccard, case-sensitively. Subclasses
		/// never read the Template parameter.
		/// </summary>
		virtual protected void FillAttributes(Record rec)
		{
			// Fill required record type specific attributes
			rec.Template = (RecordTemplate)Enum.Parse (typeof(RecordTemplate), Template);
		}
	
		override protected void ProcessRecord ()
		{
			// Tags and Attributes start as empty collections so FillAttributes overrides can Add
			// keys without a null check. Because each record gets a fresh dictionary, Add never
			// meets a duplicate key.
			var rec = new Record {
				Name = this.Name,
				Note = this.Note,
				Tags = new List<string>(),
                Attributes = new Dictionary<string, string>(),
			};
			FillAttributes (rec);

			WriteObject (rec);
		}
	}

	[Cmdlet(VerbsCommon.New, "Account")]
	[OutputType(typeof(Record))]
	public class NewAccount : NewRecord
	{
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string LoginName { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string Password { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string PasswordRe { get; set; }


		protected override void FillAttributes(Record rec)
		{
			// Fill required record type specific attributes
			rec.Template = RecordTemplate.Account;
			rec.Password = Password;
			// A blank PasswordRe copies Password, so the check below fails only when both are
			// given and differ. The ArgumentException leaves ProcessRecord before anything is
			// written out.
			if (string.IsNullOrWhiteSpace (PasswordRe))
				rec.PasswordRe = Password;
			else
				rec.PasswordRe = PasswordRe;
			if (rec.Password != rec.PasswordRe)
				throw new ArgumentException ("Password must match PasswordRe!");
			rec.LoginName = LoginName;
		}
	}

	[Cmdlet(VerbsCommon.New, "SecretAccount")]
	[OutputType(typeof(Record))]
	public class NewSecretAccount : NewRecord
	{
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string LoginName { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string Password { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = false)]
		public string PasswordRe { get; set; }


		protected override void FillAttributes(Record rec)
		{
			// Fill required record type specific attributes
			rec.Template = RecordTemplate.AccountSec;
			rec.Password = Password;
			if (string.IsNullOrWhiteSpace (PasswordRe))
				rec.PasswordRe = Password;
			else
				rec.PasswordRe = PasswordRe;
			if (rec.Password != rec.PasswordRe)
				throw new ArgumentException ("Password must match PasswordRe!");
			rec.Attributes.Add ("sec-serverAddress", "");
			rec.Attributes.Add ("sec-note", "");
			// Unlike New-Account, this stores the login name in the sec-loginName attribute, not
			// in the LoginName property.
			rec.Attributes.Add ("sec-loginName", LoginName);
		}
	}
	
	[Cmdlet(VerbsCommon.New, "File")]
	[OutputType(typeof(Record))]
	public class NewFile : NewRecord
	{
		/// <summary>
		/// Only the template and an empty sec-note attribute are set; this record type has no
		/// password parameters.
		/// </summary>
		protected override void FillAttributes(Record rec)
		{
			rec.Template = RecordTemplate.File;
			rec.Attributes.Add ("sec-note", "");
		}
	}

	[Cmdlet(VerbsCommon.New, "Certificate")]
	[OutputType(typeof(Record))]
	public class NewCertificate : NewRecord
	{
		protected override void FillAttributes(Record rec)
		{
			rec.Template = RecordTemplate.Cert;
			rec.Attributes.Add ("alias", "");
			rec.Attributes.Add ("sec-note", "");
			rec.Attributes.Add ("file", "");
			rec.Attributes.Add ("filePassword", "");
		}
	}

	[Cmdlet(VerbsCommon.New, "CreditCard")]
	[OutputType(typeof(Record))]
	public class NewCreditCard : NewRecord
	{
		protected override void FillAttributes(Record rec)
		{
			rec.Template = RecordTemplate.Ccard;
			rec.Attributes.Add ("number", "");
			rec.Attributes.Add ("expiration", "");
			rec.Attributes.Add ("cvv", "");
			rec.Attributes.Add ("pin", "");
			rec.Attributes.Add ("sec-note", "");
		}
	}
}
