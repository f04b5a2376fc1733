/*
 * Sets a record's password by sending the same value as both Password and PasswordRe in one body.
 * It then writes the new password out, as the original SecureString unless AsPlainText asks for
 * the plain string. On failure ClearAccessCode runs before Stop.
 */
using System.Management.Automation;
using SABClientNSwag;
using System;
using SecureAnyBox.PowerShell.Common;
using System.Security;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.Set, "Password")]
    [OutputType(typeof(string))]
    public class SetPassword : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, Position = 0)]
        public long Id { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SecureString AccessCode { get; set; }

        /// <summary>
        /// Position 1 and pipeline input let the new password be piped in as a SecureString.
        /// </summary>
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 1)]
        public SecureString Password { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter AsPlainText { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                var accessCode = GetAccessCode(GetPassword(AccessCode));
                string password = GetPassword(Password);
                Body body = new Body() { Password = password, PasswordRe = password };
                AsyncRequest(() => GetState().Client.SetPasswordAsync(accessCode, body, Id));
                // Output happens only after SetPasswordAsync has returned without throwing, so
                // nothing is written when the update fails.
                if (AsPlainText.IsPresent) // non encrypted
                {
                    WriteObject(password); 
                }
                else
                {
                    WriteObject(Password);
                }
            }
            catch (Exception e)
            {
                ClearAccessCode();
                Stop(e);
            }
        }
    }
}
