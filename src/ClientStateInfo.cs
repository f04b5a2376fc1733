using System;
using SABClientNSwag;
using System.Security;
using System.Security.Cryptography;
using SecureAnyBox.PowerShell.Common;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using System.Management.Automation;
using System.Web;

namespace SecureAnyBox.PowerShell
{
    /// <summary>
    /// Holds the per-session client and the cached access code with its idle timeout.
    /// </summary>
    public class ClientStateInfo
    {
        private string _accessCode;

        private DateTime _accessCodeUsed;

        /// <summary>
        /// Time (in seconds) since the ACCESS_CODE was last used till it is reset to null if it is not used.
        /// </summary>
        private long _accessCodeTimeout;

        /// <summary>
        /// Setting the timeout first checks expiry against the old value, so a code already past
        /// the old limit is dropped before the new one applies.
        /// </summary>
        public long AccessCodeTimeout
        {
            get { return _accessCodeTimeout; }
            set
            {
                TimeoutAccessCode();
                _accessCodeTimeout = value;
            }
        }

        /// <summary>
        /// The SAB client to access the server.
        /// </summary>
        public Client Client { get; set; }

        /// <summary>
        /// Every read counts as a use and restarts the idle timer, so a code that keeps being read
        /// never expires.
        /// </summary>
        public string AccessCode {
            get
            {
                TimeoutAccessCode();
                _accessCodeUsed = DateTime.Now;
                return _accessCode;
            }
            set {
                _accessCode = value;
                _accessCodeUsed = DateTime.Now;
            }
        }

        private void TimeoutAccessCode()
        {
            if (_accessCode != null)
            {
                // With a timeout of 0, any read after the first tick clears the code; negative
                // values clear it on every check.
                if ((DateTime.Now - _accessCodeUsed).TotalSeconds > AccessCodeTimeout)
                {
                    _accessCode = null;
                }
            }
        }
    }
}
