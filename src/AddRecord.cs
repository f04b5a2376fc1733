/*
 * Creates a record on the server from a Record piped in, from command parameters, or from both.
 * Parameter values that are set replace the matching fields of the piped record. The result is
 * sent with CreateRecordAsync together with the Id parameter and the access code, and the record
 * is written out carrying the Id from the response. Any exception, including one from a bad
 * template name, goes to Stop.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;

using SABClientNSwag;
using System.Security;

namespace SecureAnyBox.PowerShell
{
	[Cmdlet(VerbsCommon.Add, "Record")]
	[OutputType(typeof(Record))]
	public class AddRecord : AuthenticatedCmdlet
	{
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
		public long Id { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
		public string Template { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
		public string Name { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true)]
		public string Note { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true)]
		public string Password { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true)]
		public string PasswordRe { get; set; }
		
		[Parameter(ValueFromPipelineByPropertyName = true)]
		public Dictionary<string, string> Attributes { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true)]
		public SecureString AccessCode { get; set; }


		[Parameter(ValueFromPipeline = true)]
		public Record record { get; set; }


		override protected void BeginProcessing()
		{
			base.BeginProcessing();
		}

		override protected void ProcessRecord()
		{
            Record rec;
            string accessCode;
            try
            {
                // The access code is resolved first, before the record is built or any request is
                // made.
                accessCode = this.GetAccessCode(GetPassword(this.AccessCode));

                // use record from pipe
                rec = record ?? new Record();

                // overwrite record template from from command parameters  
                rec.Template = ParseTemplate(Template, rec.Template);
                // Each ?? keeps the piped value when the parameter was not given, so a parameter
                // can replace a field but never clear it to null. Attributes replaces the whole
                // dictionary rather than merging keys.
                rec.Name = Name ?? rec.Name;
                rec.Note = Note ?? rec.Note;
                rec.Password = Password ?? rec.Password;
                rec.PasswordRe = PasswordRe ?? rec.PasswordRe;
                rec.Attributes = Attributes ?? rec.Attributes;

                var req = this.AsyncRequest(() => this.GetState().Client.CreateRecordAsync(rec, this.Id, accessCode));

				// The Id from the response is copied onto the record, so the output can be piped
				// on to cmdlets that bind Id by property name.
				rec.Id = req.Id;
                WriteObject(rec);
            }
            catch (Exception exc)
            {
				this.Stop(exc);
            }
        }

		private Record RecordFromObj(PSObject recordObj)
        {
            if (recordObj == null)
                return null;

            return new Record
            {
                Description = recordObj.Properties["Description"].Value as string
            };
        }

		/// <summary>
		/// Enum.Parse matches RecordTemplate member names such as AccountSec, not wire values such
		/// as account-sec, and is case-sensitive. An unknown name throws ArgumentException, which
		/// ProcessRecord hands to Stop. A null or empty name keeps the piped template.
		/// </summary>
		private RecordTemplate? ParseTemplate(string template, RecordTemplate? defaultTemplate)
		{
			if (string.IsNullOrEmpty(template))
				return defaultTemplate;

			return (RecordTemplate)Enum.Parse(typeof(RecordTemplate), template);
		}
	}
}
