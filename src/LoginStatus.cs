/*
 * A plain holder that pairs an authentication flag with a message, both set by the constructor.
 */
using System;

namespace SecureAnyBox.PowerShell
{
    public class LoginStatus
    {
        public Boolean Authenticated { get; set; }
        public String Message { get; set; }

        public LoginStatus(bool auth, string msg)
        {
            Authenticated = auth;
            Message = msg;
        }
    }
}
