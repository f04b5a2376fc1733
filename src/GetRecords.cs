/*
 * Lists the records for the given Id and writes each one separately to the pipeline.
 */
using System;
using System.Management.Automation;
using SABClientNSwag;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Get, "Records")]
    [OutputType(typeof(Record))]
    public class GetRecords : AuthenticatedCmdlet
    {
        /// <summary>
        /// Not mandatory, so when it is omitted the long default 0 is sent as the id.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public long Id { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                var response = AsyncRequest(() => GetState().Client.GetRecordsAsync(Id));
                // Records1 holds the returned list, so an empty list writes nothing.
                foreach(Record r in response.Records1)
                {       
                    WriteObject(r);
                }
            }
            catch (Exception e)
            {
                Stop(e);
            } 
        }
    }
}
