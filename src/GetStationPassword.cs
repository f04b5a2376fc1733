/*
 * Requests a station's login credentials using a ticket, a station name, an optional platform and
 * a user name. The server's comma-separated text reply is parsed into a PSCredential. It is
 * written as the credential or, with AsPlainText, as the plain password. It derives from
 * ClientCmdlet only, so there is no connection check at startup.
 */
using System;
using System.Management.Automation;
using SABClientNSwag;
using SecureAnyBox.PowerShell.Common;
using System.IO;

namespace SecureAnyBox.PowerShell
{
    /// <summary>
    /// Retrieves the password for a station.
    /// 
    /// The password is sent to a client that requested to login on the given station. 
    /// Stations are access protected by tickets, username and platform. 
    /// Tickets are generated on server side on behalf of a box or guestlist.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "StationPassword")]
    [OutputType(typeof(string))]
    public class GetStationPassword : ClientCmdlet
    {
        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 0)]
        public string Ticket { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true, Position = 1)]
        public string StationName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, Position = 2), Alias("user")]
        public string UserName { get; set; }

        [Parameter(ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        public string Platform { get; set; }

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
                // A null Platform stays null and the request is sent without one. Any other text
                // must name a Platform enum member, or Enum.Parse throws.
                Platform? platform = ParseOptionalPlatform(Platform);

                string response = AsyncRequest(() => GetState().Client.GetStationPasswordAsync(Ticket, StationName, platform, UserName));

                PSCredential credential = ParseStationPassword(response);
                if (AsPlainText.IsPresent)
                {
                    WriteObject(GetPassword(credential.Password));
                }
                else
                {
                    WriteObject(credential);
                }
            }
            catch (Exception e)
            {
                ClearAccessCode();
                Stop(e);
            }
        }

        /// <summary>
        /// Parses a reply of the form status,field,field, and percent-decodes each field with
        /// Uri.UnescapeDataString. For example, "OK,admin,p%2Cw" gives user "admin" with password
        /// "p,w". A reply such as "ERR,denied" throws with the status and message. Any fields
        /// beyond those read are ignored.
        /// </summary>
        private PSCredential ParseStationPassword(string response)
        {
            // The reply is split on every comma, so a comma inside a value must arrive encoded, as
            // %2C.
            string[] items = response.Split(',');
            // An "OK" reply needs three fields (status, user, password), any other status two
            // (status, error text).
            if (items.Length < ("OK".Equals(items[0]) ? 3 : 2))
            {
                throw new InvalidDataException("Invalid station password response received!");
            }
            string status = items[0];
            if ("OK".Equals(status))
            {
                string username = Uri.UnescapeDataString(items[1]);
                string password = Uri.UnescapeDataString(items[2]);
                return new PSCredential(username, ToSecureString(password));
            }
            else
            {
                string errormsg = Uri.UnescapeDataString(items[1]);
                // A status other than OK becomes a general Exception, which the catch in
                // ProcessRecord passes to Stop.
                throw new Exception("Failed to get station password: error code = " + status + " msg = " + errormsg);
            }
        }

        /// <summary>
        /// Returns null when the text is null. Otherwise the text is parsed case-sensitively into
        /// the Platform enum.
        /// </summary>
        private Platform? ParseOptionalPlatform(string platform)
        {
            if (platform == null)
            {
                return null;
            }
            return (Platform)Enum.Parse(typeof(Platform), Platform);
        }
    }
}
