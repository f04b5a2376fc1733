/*
 * Two cmdlets delete server items by id: Remove-Record deletes a record, and Remove-SafeBox
 * deletes a safe box through the child-box delete call. Both block until the request finishes.
 * Neither writes anything to the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Security;
using System.Threading.Tasks;
using SABClientNSwag;
using SecureAnyBox.PowerShell.Common;
using Box = SABClientNSwag.SafeBox;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Remove, "Record")]
    [OutputType(typeof(Record))]
    public class DeleteRecord : AuthenticatedCmdlet
    {

        /// <summary>
        /// Mandatory, so each pipeline item must supply an id, either directly or through an Id
        /// property.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Mandatory = true)]
        public long Id { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // The request runs on a thread-pool task and Wait blocks until it ends. A server
                // error arrives as an AggregateException and is passed to Stop.
                var response = Task.Run(() =>
                {
                    return GetState().Client.DeleteRecordAsync(Id);
                });
                response.Wait();
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }

    [Cmdlet(VerbsCommon.Remove, "SafeBox")]
    [OutputType(typeof(Record))]
    public class DeleteSafeBox : AuthenticatedCmdlet
    {

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Mandatory = true)]
        public long Id { get; set; }
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Same blocking pattern as Remove-Record. The failure path is the same, but the
                // child-box delete endpoint is called.
                var response = Task.Run(() =>
                {
                    return GetState().Client.DeleteChildSafeBoxAsync(Id);
                });
                response.Wait();
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }
}
