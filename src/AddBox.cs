/*
 * Creates a safe box on the server and writes it, with the id the server assigned, to the
 * pipeline. When Id is absent the box is created at top level. When Id is given, the box becomes a
 * child of that box.
 */
using System;
using System.Management.Automation;
using SABClientNSwag;
using SecureAnyBox.PowerShell.Common;
using System.Security;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Add, "SafeBox")]
    [OutputType(typeof(SafeBox))]
    public class AddBox : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public Int64? Id { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string Type { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public string Name { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public SecureString AccessCode { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // The access code is resolved before any request is sent. GetAccessCode receives
                // the string that GetPassword yields from the optional AccessCode parameter.
                string accessCode = GetAccessCode(GetPassword(AccessCode));
                // Enum.Parse throws on a null or unknown Type, and the catch below handles it.
                // ParentId falls back to 0 when no Id is given.
                SafeBox safeBox = new SafeBox() { Name = Name, ParentId = Id ?? 0, Type = (SafeBoxType)Enum.Parse(typeof(SafeBoxType), Type) };
                NewRecordId newId;
                if (Id == null) {

                    newId = AsyncRequest(() => GetState().Client.CreateSafeBoxAsync(accessCode, safeBox));
                }
                else {
                    newId = AsyncRequest(() => GetState().Client.CreateChildSafeBoxAsync(accessCode, safeBox, (long)Id));
                }
                // The local object was sent without an id, so the id returned by the server is
                // copied into it before output.
                safeBox.Id = newId.Id;
                WriteObject(safeBox);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }
}
