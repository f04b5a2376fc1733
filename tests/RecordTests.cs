/*
 * Checks that the New-* record cmdlets build Record objects with the expected template and fields,
 * and that cmdlet errors reach the test as exceptions through PsSession.Error. Only plain sessions
 * are used here, with no Connect-SAB call.
 */
using SABClientNSwag;
using Xunit;
using Record = SABClientNSwag.Record;

namespace Security.Tests
{
    public class RecordTests
    {
        [Fact]
        public void NewCmdletsBuildRecordsLocally()
        {
            // No Connect-SAB runs first, so each of these cmdlets must build its record without a
            // server.
            using var ps = new PsSession();
            var account = ps.One<Record>("New-Account -Name web -LoginName joe -Password pw");
            // Only -Password is passed, yet PasswordRe is expected to hold the same "pw".
            Assert.Equal((RecordTemplate.Account, "joe", "pw", "pw"), (account.Template, account.LoginName, account.Password, account.PasswordRe));
            Assert.Equal(RecordTemplate.Account, ps.One<Record>("New-Record -Name x").Template);
            var secret = ps.One<Record>("New-SecretAccount -Name s -LoginName joe -Password pw");
            // For the secret template, the login name is read from Attributes under
            // "sec-loginName", not from LoginName.
            Assert.Equal((RecordTemplate.AccountSec, "joe"), (secret.Template, secret.Attributes["sec-loginName"]));
            Assert.Equal(RecordTemplate.File, ps.One<Record>("New-File -Name f").Template);
            Assert.Contains("filePassword", ps.One<Record>("New-Certificate -Name c").Attributes.Keys);
            Assert.Contains("cvv", ps.One<Record>("New-CreditCard -Name cc").Attributes.Keys);
        }

        [Fact]
        public void NewAccountWithDifferentPasswordsFails()
        {
            using var ps = new PsSession();
            Assert.Contains("Password must match PasswordRe", ps.Error("New-Account -Name web -Password a -PasswordRe b"));
        }

        [Fact]
        public void CmdletThatNeedsLoginFailsBeforeConnect()
        {
            using var ps = new PsSession();
            // Get-SafeBoxes needs a client, and none exists before Connect-SAB.
            Assert.Contains("Not connected", ps.Error("Get-SafeBoxes"));
        }
    }
}
