/*
 * Fetches one record by id and writes it. IncludeSecure decides which helper supplies the access
 * code.
 */
using System;
using System.Management.Automation;
using SABClientNSwag;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Get, "Record")]
    [OutputType(typeof(Record))]
    public class GetRecord : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Mandatory = true)]
        public long Id { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public System.Security.SecureString AccessCode { get; set; }

        [Parameter]
        public SwitchParameter IncludeSecure { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                string accessCode = null;
                // With IncludeSecure the code comes from GetAccessCode, otherwise from
                // GetOptionalAccessCode. In both cases the result is passed as the access code to
                // GetRecordAsync.
                if (IncludeSecure.IsPresent)
                {
                    accessCode = GetAccessCode(GetPassword(AccessCode));
                } else
                {
                    accessCode = GetOptionalAccessCode(GetPassword(AccessCode));
                }

                var records = AsyncRequest(() => GetState().Client.GetRecordAsync(Id, accessCode));
                // The response wrapper is unpacked so that only the Record is written.
                WriteObject(records.Record);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }
}
