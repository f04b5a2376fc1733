/*
 * Creates the shared server client for the session and, unless NoAuth is given, logs in. The
 * client is stored in the state returned by GetState, which is where AuthenticatedCmdlet checks
 * for it. For that reason it is set before login is attempted, and also when NoAuth is used. Login
 * credentials come from Credential, otherwise from Username and Password, otherwise from a host
 * prompt. The login status is then written out.
 */
using System;
using System.Net.Http;
using System.Security;
using SABClientNSwag;
using SecureAnyBox.PowerShell.Common;
using System.Management.Automation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace SecureAnyBox.PowerShell
{
    [Cmdlet(VerbsCommunications.Connect, "SAB")]
    [OutputType(typeof(LoginStatusResponse))]
    public class ConnectToSAB : ClientCmdlet
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipelineByPropertyName = true), Alias("url", "SAB", "urlBase")]
        public String BaseUrl { get; set; }

        [Parameter(Position = 1, ValueFromPipelineByPropertyName = true), Alias("user")]
        public String Username { get; set; }

        [Parameter(Position = 2, ValueFromPipelineByPropertyName = true), Alias("pass")]
        public SecureString Password { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public PSCredential Credential { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true)]
        public SwitchParameter NoAuth { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            // Sets a process-wide Newtonsoft.Json default so that enums serialize as camel-case
            // strings. It runs on every connect and replaces any earlier DefaultSettings.
            SerializeJsonEnumsAsStrings();
            HttpClient httpClient = new HttpClient();
            GetState().Client = new Client(BaseUrl, httpClient);
            // With NoAuth the client exists but no login is attempted. A status with Authenticated
            // set to false is written in place of a server reply.
            if (NoAuth.IsPresent)
            {
                WriteObject(new LoginStatusResponse() { Authenticated = false });
                return;
            }
            try
            {
                
                if (Credential == null)
                {
                    // The prompt appears only when no credential was given and either the username
                    // or the password is missing.
                    if (Username == null || Password == null)
                    {
                        Credential = Host.UI.PromptForCredential("SecureAnyBox authentication", "", "", "");
                    }
                }
                // A credential, whether given or prompted, overrides separate Username and
                // Password values.
                if (Credential != null)
                {
                    Username = Credential.UserName;
                    Password = Credential.Password;
                }
                if (Username != null && Password != null)
                {
                    var task = GetState().Client.LoginAsync(Username, GetPassword(Password));
                    // Result blocks until the login finishes. A failed login surfaces as an
                    // AggregateException and is handled by the catch below.
                    var loginStatus = task.Result;
                    WriteObject(loginStatus);
                }
                else
                {
                    // Reached when a username or password is still missing. A usage hint string is
                    // written in place of a login status.
                    WriteObject($"use Connect-SAB {BaseUrl} -Credential (Get-Credential)");
                }
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }
        private static void SerializeJsonEnumsAsStrings()
        {
            JsonConvert.DefaultSettings = () =>
            {
                var converter = new StringEnumConverter
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                };
                return new JsonSerializerSettings
                {
                    Converters = { converter }
                };
            };
        }
    }
}
