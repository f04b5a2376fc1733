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
    [Cmdlet(VerbsCommon.Set, "AccessCode")]
    [OutputType(typeof(Record))]
    public class SetAccessCode : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public SecureString AccessCode { get; set; }

        /// <summary>
        /// A timeout of 0 disables caching: the code is cleared and no new one is asked for.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public int Timeout { get; set; } = 30; // Timeout in seconds. It will be reset if AccessCode is used
        
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // reset, otherwise code will be considered as 'used'
                // hence the timeout will be restarted
                GetState().AccessCodeTimeout = 0;
                // The first assignment expires any held code through TimeoutAccessCode, so the new
                // timeout applies to a fresh code.
                GetState().AccessCodeTimeout = Timeout;

                if (Timeout != 0)
                {
                    // Asks for or stores the code now so later cmdlets within the timeout need not
                    // prompt.
                    GetAccessCode(GetPassword(AccessCode));
                }

            }
            catch (Exception e)
            {
               Stop(e);
            }
        }
    }
}
