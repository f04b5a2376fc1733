/*
 * Base class for cmdlets that need a server connection. At startup it halts when the shared state
 * holds no client, which is the case until Connect-SAB has set one.
 */
using SecureAnyBox.PowerShell.Common;
using System.Management.Automation;

namespace SecureAnyBox.PowerShell
{
    public class AuthenticatedCmdlet : ClientCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            if (GetState().Client == null)
            {
                Stop("Not connected to SecureAnyBox Server! Use Connect-SAB <Base URL> to connect.");
                return;
            }
        }
    }
}
