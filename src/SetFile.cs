/*
 * Uploads a local file's content to the record given by Id and outputs the full path of the file
 * that was sent. On any exception, ClearAccessCode runs before Stop.
 */
using System;
using System.IO;
using System.Management.Automation;

using SABClientNSwag;
using System.Security;

namespace SecureAnyBox.PowerShell
{
	[Cmdlet(VerbsCommon.Set, "File")]
    [OutputType(typeof(byte[]))]
	public class SetFile : AuthenticatedCmdlet
	{
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public long Id { get; set; }

        [Parameter(Position = 1, ValueFromPipelineByPropertyName = true)]
        [Alias(new string[] {"path", "file", "fileName"})]
        public string FilePath { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public SecureString AccessCode { get; set; }


        override protected void BeginProcessing()
		{
			base.BeginProcessing();
		}

		override protected void ProcessRecord ()
        {
            try
            {
                string accessCode = this.GetAccessCode(GetPassword(this.AccessCode));

                // A relative path is resolved against the current PowerShell location, not the
                // process working directory. FilePath is replaced, so the output is always the
                // full path.
                if(!Path.IsPathRooted(FilePath))
                    FilePath = Path.Combine(this.SessionState.Path.CurrentFileSystemLocation.Path, FilePath);
                // The stream is opened read-only and stays open until AsyncRequest returns, since
                // the upload reads from it. Only the file name part of the path is passed as the
                // upload's name.
                using (var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                { 
                    FileParameter file = new FileParameter(fileStream, Path.GetFileName(FilePath), "binary/octet-stream");

                    this.AsyncRequest(() => this.GetState().Client.UploadAsync(accessCode, this.Id, "file", file));
                }

                // return file path
                WriteObject(FilePath);
            }
            catch (Exception exc)
            {
                ClearAccessCode();
                this.Stop(exc);
            }
        }
	}
}
