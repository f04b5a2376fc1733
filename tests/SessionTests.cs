/*
 * Tests the login lifecycle: Connect-SAB with a password or a PSCredential, or with -NoAuth, then
 * two-factor with Set-2FA, caching with Set-AccessCode, and logout with Disconnect-SAB. Each test
 * checks either LoginStatusResponse.Authenticated or the text of the error the cmdlet throws.
 */
using SABClientNSwag;
using Xunit;
using static Security.Tests.PsSession;

namespace Security.Tests
{
    public class SessionTests
    {
        [Fact]
        public void ConnectLogsInWithPasswordOrCredential()
        {
            using var ps = new PsSession();
            Assert.True(ps.One<LoginStatusResponse>($"Connect-SAB {Url} -Username admin -Password {Secure("admin-pw")}").Authenticated);
            // A second Connect-SAB in the same session succeeds, this time with a PSCredential
            // built in the script.
            Assert.True(ps.One<LoginStatusResponse>($"Connect-SAB {Url} -Credential ([pscredential]::new('admin', {Secure("admin-pw")}))").Authenticated);
            Assert.True(ps.One<LoginStatusResponse>("Get-LoginStatus").Authenticated);
        }

        [Fact]
        public void NoAuthLeavesTheSessionUnauthenticated()
        {
            using var ps = new PsSession();
            ps.Run($"Connect-SAB {Url} -NoAuth");
            Assert.False(ps.One<LoginStatusResponse>("Get-LoginStatus").Authenticated);
        }

        [Fact]
        public void WrongPasswordFails()
        {
            using var ps = new PsSession();
            Assert.Contains("Wrong user name or password", ps.Error($"Connect-SAB {Url} -Username admin -Password {Secure("nope")}"));
        }

        [Fact]
        public void TwoFactorUserIsAuthenticatedOnlyWithTheRightCode()
        {
            using var ps = new PsSession();
            // For carol the right password alone leaves the session unauthenticated until a
            // two-factor code is accepted.
            Assert.False(ps.One<LoginStatusResponse>($"Connect-SAB {Url} -Username carol -Password {Secure("carol-pw")}").Authenticated);
            // A wrong code throws but keeps the pending login, so the right code can still be sent
            // in the same session.
            Assert.Contains("Wrong two-factor code", ps.Error($"Set-2FA -Code {Secure("000000")}"));
            ps.Run($"Set-2FA -Code {Secure("424242")}");
            Assert.True(ps.One<LoginStatusResponse>("Get-LoginStatus").Authenticated);
        }

        [Fact]
        public void AccessCodeIsCachedUntilTimeoutZero()
        {
            using var ps = Connected();
            ps.Run($"Set-AccessCode -AccessCode {Secure("1234")} -Timeout 30");
            Assert.NotNull(ps.One<SafeBox>("Add-SafeBox -Name cached -Type SAFEBOX").Id);
            // Timeout 0 with no -AccessCode clears the cached code.
            ps.Run("Set-AccessCode -Timeout 0");
            Assert.Contains("prompts the user", ps.Error("Add-SafeBox -Name uncached -Type SAFEBOX"));
        }

        [Fact]
        public void DisconnectLogsOutAndForgetsTheClient()
        {
            using var ps = Connected();
            // Disconnect-SAB returns a status with Authenticated false, and afterwards the session
            // acts as if Connect-SAB never ran.
            Assert.False(ps.One<LoginStatusResponse>("Disconnect-SAB").Authenticated);
            Assert.Contains("Not connected", ps.Error("Get-SafeBoxes"));
        }
    }
}
