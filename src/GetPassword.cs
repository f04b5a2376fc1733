/*
 * Fetches a record's password, along with the record itself to pick a login name. The result is
 * written as a PSCredential or, with AsPlainText, as a plain string. Both requests use the same
 * access code. On any failure ClearAccessCode runs before Stop.
 */
using System;
using System.Management.Automation;
using SABClientNSwag;
using System.Security;
using System.Threading.Tasks;
using Box = SABClientNSwag.SafeBox;
using SecureAnyBox.PowerShell.Common;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Get, "Password")]
    [OutputType(typeof(string))]
    public class GetPassword : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public long Id { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public SecureString AccessCode { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter AsPlainText { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true), Alias("user")]
        public string Username { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                string accessCode = GetAccessCode(GetPassword(AccessCode));
                // Both server calls run one after another inside a single task. Result blocks
                // until both have finished.
                PSCredential credential = Task.Run(async () =>
                {
                    var recordResponse = await GetState().Client.GetRecordAsync(Id, accessCode);
                    var response = await GetState().Client.GetPasswordAsync(accessCode, Id);

                    // The login name is chosen in this order: the Username parameter, then the
                    // record's "sec-loginName" attribute or its LoginName, then "user" when that
                    // gives null or empty. For example, a record with neither attribute nor
                    // LoginName yields "user".
                    string loginName = GetUserName(recordResponse.Record);
                    loginName = loginName ?? "user";
                    if (loginName.Length == 0)
                    {
                        loginName = "user";
                    }
                    if (Username != null)
                    {
                        loginName = Username;
                    }

                    return new PSCredential(loginName, ToSecureString(response.Password));
                }).Result;

                if (AsPlainText.IsPresent)
                {
                    WriteObject(GetPassword(credential.Password));
                }
                else
                {
                    WriteObject(credential);
                }
            }
            catch (Exception e)
            {
                ClearAccessCode();
                Stop(e);
            }
        }

        /// <summary>
        /// Prefers the "sec-loginName" attribute over LoginName and maps null to an empty string.
        /// An attribute that is present but empty is kept and is not replaced by LoginName.
        /// </summary>
        private string GetUserName(Record record) {
            string loginName;
            if (!record.Attributes.TryGetValue("sec-loginName", out loginName))
            {
                loginName = record.LoginName;
            }
            loginName = loginName ?? "";
            return loginName;
        }
    }
}
