/*
 * Updates an existing record by reading its current state from the server, laying a piped Record
 * and then the command parameters over it, and sending the merged record back with
 * UpdateRecordAsync. The merged record, not a server reply, is what gets written out. Parameters
 * are applied last, so they win over piped values, which in turn win over stored ones.
 */
using System;
using System.Security;
using System.Management.Automation;
using System.Collections.Generic;

using SABClientNSwag;

namespace SecureAnyBox.PowerShell
{
	[Cmdlet(VerbsCommon.Set, "Record")]
	[OutputType(typeof(Record))]
	public class SetRecord : AuthenticatedCmdlet
	{
		[Parameter(ValueFromPipelineByPropertyName = true, Mandatory = true)]
		public long Id { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true)]
		public string Name { get; set; }
		[Parameter(ValueFromPipelineByPropertyName = true)]
		public string Note { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true)]
		public Dictionary<string, string> Attributes { get; set; }

		[Parameter(ValueFromPipelineByPropertyName = true)]
		public SecureString AccessCode { get; set; }


		[Parameter(ValueFromPipeline = true)]
		public Record record { get; set; }

        [Parameter]
        public SwitchParameter IncludeSecure { get; set; }


        override protected void BeginProcessing()
		{
			base.BeginProcessing();
		}

		override protected void ProcessRecord()
		{
            try
            {
                string accessCode = null;

                // Attributes
                if(record != null && record.Attributes != null || Attributes != null || IncludeSecure.IsPresent)
                    accessCode = this.GetAccessCode(GetPassword(this.AccessCode));
                else
                    accessCode = this.GetOptionalAccessCode(GetPassword(this.AccessCode));

                // Load existing values
                var rec = this.AsyncRequest(() => this.GetState().Client.GetRecordAsync(Id, accessCode)).Record;

                // 1) merge pipeline - overwrite existing with input
                if (record != null)
                {
                    WriteCommandDetail("using record from pipeline");

                    // Only non-null piped fields replace stored ones. A piped Attributes or Tags
                    // value replaces the whole collection.
                    rec.Description = record.Description ?? rec.Description;
                    rec.FileName = record.FileName ?? rec.FileName;
                    rec.Launcher = record.Launcher ?? rec.Launcher;
                    rec.LoginName = record.LoginName ?? rec.LoginName;
                    rec.Name = record.Name ?? rec.Name;
                    rec.Note = record.Note ?? rec.Note;
                    rec.Password = record.Password ?? rec.Password;
                    rec.PasswordRe = record.PasswordRe ?? rec.PasswordRe;
                    rec.ServerAddress = record.ServerAddress ?? rec.ServerAddress;
                    rec.Site = record.Site ?? rec.Site;
                    rec.Tags = record.Tags ?? rec.Tags;
                    rec.Template = record.Template??rec.Template;
                    rec.Attributes = record.Attributes??rec.Attributes;

                    // The Id check runs after the merge and compares the piped record's Id with
                    // the Id parameter that the update is sent to.
                    if (record.Id != this.Id)
                        this.Stop($"Record Id from pipeline ({record.Id}) must match -Id parameter value ({Id})!");
                }

                // 2) merge parameters - overwrite existing with input
                if (!string.IsNullOrEmpty(Name))
                    rec.Name = this.Name;
                if (!string.IsNullOrEmpty(Note))
                    rec.Note = this.Note;
                // Attributes given as a parameter replace the whole dictionary, including any that
                // came from the pipe. An empty string for Name or Note above leaves that field
                // unchanged, just like a missing one.
                if (Attributes != null)
                    rec.Attributes = this.Attributes;

                // finally, update
                this.AsyncRequest(() => this.GetState().Client.UpdateRecordAsync(rec,Id, accessCode));

                WriteObject(rec);
            }
            catch (Exception exc)
            {
                this.Stop(exc);
            }
        }
	}
}
