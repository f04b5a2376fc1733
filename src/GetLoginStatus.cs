/*
 * Queries the server for the current session's login status and writes the reply. It derives from
 * ClientCmdlet rather than AuthenticatedCmdlet, so no connected-client check runs at startup.
 */
using System;
using System.Management.Automation;
using SecureAnyBox.PowerShell.Common;
using SABClientNSwag;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Get, "LoginStatus")]
    [OutputType(typeof(Record))]
    public class GetLoginStatus : ClientCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                var loginStatus = AsyncRequest(() => GetState().Client.GetLoginStatusAsync());

                WriteObject(loginStatus);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }
}
