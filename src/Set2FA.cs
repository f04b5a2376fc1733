/*
 * Sends a second-factor code to the server for the current session. Get2FACode receives the string
 * that GetPassword yields from the optional Code parameter. The server's answer is not written
 * out, and failures go to Stop.
 */
using System;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Management.Automation;
using SecureAnyBox.PowerShell.Common;
using SABClientNSwag;
using System.Security;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Set, "2FA")]
    [OutputType(typeof(Record))]
    public class Set2FA : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public SecureString Code { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public int Timeout { get; set; } = 30;
        
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                string secretCode = Get2FACode(GetPassword(Code));
                // AsyncRequest returns only after the server has answered, so the cmdlet ends
                // after authentication has either completed or thrown.
                AsyncRequest(() => GetState().Client.Authenticate2FAsync(secretCode));
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }
}
