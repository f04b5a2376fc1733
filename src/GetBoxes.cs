/*
 * Three read-only cmdlets over safe boxes. They list top-level or child boxes, fetch one box, or
 * fetch a box's permissions. Each blocks on a single request through AsyncRequest and writes the
 * result. The list cmdlet unrolls its result so that each box becomes its own pipeline object.
 */
using SABClientNSwag;
using System.Management.Automation;
using System;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Get, "SafeBoxes")]
    [OutputType(typeof(SafeBox))]
    public class GetBoxes : AuthenticatedCmdlet
    {
        /// <summary>
        /// Nullable so that the two listings can be told apart. Null selects the top-level list,
        /// and any value lists the children of that box.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public Int64? Id { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                
                SafeBoxes safeBoxes;

                if (Id == null)
                {
                    safeBoxes = AsyncRequest(() => GetState().Client.GetSafeBoxesAsync());
                }
                else
                {
                    safeBoxes = AsyncRequest(() => GetState().Client.GetChildSafeBoxesAsync((long)Id));
                }

                // One WriteObject call is made per box, so an empty list writes nothing.
                foreach (SafeBox box in safeBoxes.Safeboxes)
                {
                    WriteObject(box);
                }


            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SafeBox")]
    [OutputType(typeof(SafeBox))]
    public class GetBox : AuthenticatedCmdlet
    {
        /// <summary>
        /// Not nullable and not mandatory, so an omitted Id is sent as the long default 0.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public Int64 Id { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                var safeBoxResponse = AsyncRequest(() => GetState().Client.GetSafeBoxAsync(Id));
                // Only the inner Safebox is written, not the response wrapper around it.
                WriteObject(safeBoxResponse.Safebox);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "SafeBoxPermissions")]
    [OutputType(typeof(SafeBox))]
    public class GetBoxPermissions : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public Int64 Id { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                var safeboxPermissionsResponse = AsyncRequest(() => GetState().Client.GetSafeBoxPermissionsAsync(Id));
                // Unlike Get-SafeBox, this writes the whole response object without unpacking it.
                WriteObject(safeboxPermissionsResponse);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }
}
