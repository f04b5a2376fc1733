/*
 * Downloads the file content stored on a record and saves it in the current PowerShell file system
 * location, under a name taken from the response's Content-Disposition header. ProcessRecord
 * resolves the access code, calls DownloadAsync, asks GetFilePath for the target path, copies the
 * response stream into it and outputs a FileInfo for the written file. On any exception,
 * ClearAccessCode is called before Stop.
 */
using System;
using System.Web;
using System.Linq;
using System.Text;
using System.Net.Http.Headers;
using System.IO;
using System.Collections.Generic;
using System.Management.Automation;

using SABClientNSwag;
using System.Security;

namespace SecureAnyBox.PowerShell
{
	[Cmdlet(VerbsCommon.Get, "File")]
	[OutputType(typeof(byte[]))]
    public class GetFile : AuthenticatedCmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public long Id { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public SecureString AccessCode { get; set; }


        override protected void BeginProcessing()
        {
            base.BeginProcessing();
        }

        override protected void ProcessRecord()
        {
            try
            {
                string accessCode = this.GetAccessCode(GetPassword(this.AccessCode));

                FileResponse response = this.AsyncRequest(() => this.GetState().Client.DownloadAsync(accessCode, this.Id, "file"));

                string filePath = GetFilePath(response);

                // FileMode.Create overwrites any existing file of the same name in the current
                // location.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                    response.Stream.CopyTo(fileStream);
                WriteObject(new FileInfo(filePath));
            }
            catch (Exception exc)
            {
                ClearAccessCode();
                this.Stop(exc);
            }
        }

        /// <summary>
        /// The name is the parsed filename* if present, else the plain filename, else
        /// file.&lt;Id&gt;.bin, e.g. file.7.bin for Id 7. A non-blank raw filename* parameter then
        /// overrides all of these.
        /// </summary>
        private string GetFilePath(FileResponse response)
        {
            string contentDisposition = response.Headers["Content-Disposition"].First();
            WriteDebug("Content-Disposition: " + contentDisposition);

            ContentDispositionHeaderValue cdh = ContentDispositionHeaderValue.Parse(contentDisposition);
            WriteDebug("filename*: " + cdh.FileNameStar);

            string fileNameStar = cdh.Parameters.FirstOrDefault(v => v.Name == "filename*")?.Value;
            WriteDebug("filename*: " + fileNameStar);

            string fileName = string.IsNullOrEmpty(cdh.FileNameStar) ? cdh.FileName : cdh.FileNameStar;
            if (fileName == null)
                fileName = "file." + this.Id + ".bin";

            // A raw filename* parameter takes priority; the charset and language prefix before its
            // last quote is dropped and the rest URL-decoded as UTF-8; e.g.
            // "UTF-8''r%C3%A9sum%C3%A9.pdf" becomes "résumé.pdf".
            if (!string.IsNullOrWhiteSpace(fileNameStar))
                fileName = HttpUtility.UrlDecode(fileNameStar.Substring(fileNameStar.LastIndexOf('\'') + 1), Encoding.UTF8);

            WriteDebug("decoded: " + fileName);

            // Path.GetFileName drops any directory part, so a header name like ../x.txt is written
            // as x.txt in the current location. A blank name, "." or ".." falls back to the
            // generated name.
            fileName = Path.GetFileName(fileName);
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
                fileName = "file." + this.Id + ".bin";

            return Path.Combine(this.SessionState.Path.CurrentFileSystemLocation.Path, fileName);
        }
    }
}
