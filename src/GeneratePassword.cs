/*
 * Cmdlets that ask the server for generated passwords. They can request a login password, an
 * access code, or a password meeting a PasswordRequirements object. New-PasswordRequirements
 * builds such an object with defaults locally and needs no connection. Each generator writes the
 * server's reply unchanged.
 */
using SecureAnyBox.PowerShell.Common;
using System;
using System.Management.Automation;
using System.Collections.Generic;
using SABClientNSwag;


namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommon.New, "LoginPassword")]
    [OutputType(typeof(Record))]
    public class GenerateUserPassword : AuthenticatedCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Login-password and access-code generation use the same server call. They differ
                // only in the Type value passed, Login here and AccessCode in the next cmdlet.
                var response = AsyncRequest(() => GetState().Client.GenerateUserPasswordAsync(SABClientNSwag.Type.Login));
                WriteObject(response);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }

    [Cmdlet(VerbsCommon.New, "AccessCode")]
    [OutputType(typeof(Record))]
    public class GenerateAccessCode : AuthenticatedCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                var response = AsyncRequest(() => GetState().Client.GenerateUserPasswordAsync(SABClientNSwag.Type.AccessCode));
                WriteObject(response);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
    }

    /// <summary>
    /// https://www.rapidtables.com/math/symbols/Ascii_Table.html
    /// </summary>
    [Cmdlet(VerbsCommon.New, "CustomPassword")]
    [OutputType(typeof(Record))]
    public class GenerateCustomPassword : AuthenticatedCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public PasswordRequirements Requirements { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Requirements is forwarded exactly as bound, including when the parameter was
                // omitted.
                var response = AsyncRequest(() => GetState().Client.GenerateCustomPasswordAsync(Requirements));
                WriteObject(response);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }

        /// <summary>
        /// Builds requirements from a string-keyed dictionary by reading each key with Get, paired
        /// with a default value. The defaults match the ones New-PasswordRequirements writes, for
        /// example 50 for minEntropy and the fixed character list for excludeChars.
        /// </summary>
        private PasswordRequirements ParseRequirements(Dictionary<string, string> requirements)
        {
            return new PasswordRequirements()
            {
                MinLength = requirements.Get<int>("minLength", 0),
                MinDigits = requirements.Get<int>("minDigits", 0),
                MinLower = requirements.Get<int>("minLower", 0),
                MinUpper = requirements.Get<int>("minUpper", 0),
                MinSpecial = requirements.Get<int>("minSpecial", 0),
                MinEntropy = requirements.Get<int>("minEntropy", 50),
                UseDigits = requirements.Get<bool>("useDigits", true),
                UseLower = requirements.Get<bool>("useLower", true),
                UseUpper = requirements.Get<bool>("useUpper", true),
                UseSpecial = requirements.Get<bool>("useDigits", false),
                IncludeChars = requirements.Get<string>("includeChars", ""),
                ExcludeChars = requirements.Get<string>("excludeChars", "B8G6iI1l0oOQDS5Z2")
            };
        }
    }
    [Cmdlet(VerbsCommon.New, "PasswordRequirements")]
    [OutputType(typeof(Record))]
    public class CreatePasswordRequirements : Cmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true)]
        public PasswordRequirements Requirements { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            // Every call writes the same object. The four minimum counts and MinLength are zero
            // and MinEntropy is 50. Digits, lower case and upper case are enabled, while special
            // characters are disabled. IncludeChars is null, and ExcludeChars is set to the fixed
            // list.
            PasswordRequirements requirements = new PasswordRequirements()
            {
                MinLength = 0,
                MinDigits = 0,
                MinLower = 0,
                MinUpper = 0,
                MinSpecial = 0,
                MinEntropy = 50,
                UseDigits = true,
                UseLower = true,
                UseUpper = true,
                UseSpecial = false,
                IncludeChars = null,
                ExcludeChars = "B8G6iI1l0oOQDS5Z2"
            };
            WriteObject(requirements);
        }
    }
}
