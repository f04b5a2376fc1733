/*
 * Tests the cmdlets that read or change secret data: record passwords, attached files, generated
 * passwords and station passwords, all against the server PsSession starts. Most tests call
 * WithRecord first, which logs in as admin, caches the access code, adds a SAFEBOX and adds one
 * record to it. The test then owns the returned session and must dispose it.
 */
using System.IO;
using System.Linq;
using System.Management.Automation;
using SABClientNSwag;
using Xunit;
using static Security.Tests.PsSession;
using Record = SABClientNSwag.Record;

namespace Security.Tests
{
    public class SecretTests
    {
        /// <summary>
        /// The caller receives the open session and must dispose it; the id is the one the server
        /// gave the added record.
        /// </summary>
        private static (PsSession, long?) WithRecord(string newRecord)
        {
            var ps = WithAccessCode();
            var box = ps.One<SafeBox>("Add-SafeBox -Name secrets -Type SAFEBOX");
            // The record built by the cmdlet in newRecord is piped into Add-Record, and the Id is
            // read from the Record that Add-Record returns.
            return (ps, ps.One<Record>($"{newRecord} | Add-Record -Id {box.Id}").Id);
        }

        [Fact]
        public void GetPasswordGivesTheCredentialAndSetPasswordChangesIt()
        {
            var (ps, id) = WithRecord("New-SecretAccount -Name s -LoginName joe -Password pw");
            // A deconstructed tuple cannot be declared with using, so the session is bound here to
            // be disposed when the test ends.
            using var _ = ps;
            var credential = ps.One<PSCredential>($"Get-Password -Id {id}");
            // The password is a SecureString in the credential, so GetNetworkCredential is used to
            // compare it as text.
            Assert.Equal(("joe", "pw"), (credential.UserName, credential.GetNetworkCredential().Password));
            ps.Run($"Set-Password -Id {id} -Password {Secure("new-pw")}");
            Assert.Equal("new-pw", ps.One<string>($"Get-Password -Id {id} -AsPlainText"));
        }

        [Fact]
        public void WrongAccessCodeDropsTheCachedOne()
        {
            var (ps, id) = WithRecord("New-Account -Name a -LoginName joe -Password pw");
            using var _ = ps;
            // An explicit wrong code fails, and afterwards a call with no -AccessCode fails too.
            // So the code cached by WithAccessCode must have been dropped.
            Assert.Contains("Wrong access code", ps.Error($"Get-Password -Id {id} -AccessCode {Secure("0000")}"));
            Assert.Contains("prompts the user", ps.Error($"Get-Password -Id {id}"));
        }

        [Fact]
        public void FileComesBackUnderItsOwnName()
        {
            var (ps, id) = WithRecord("New-File -Name f");
            using var _ = ps;
            var from = Directory.CreateTempSubdirectory().FullName;
            var to = Directory.CreateTempSubdirectory().FullName;
            // The name has accents and a space, and the bytes include 0 and 255, so both the name
            // and the binary content are checked in a round trip.
            File.WriteAllBytes(Path.Combine(from, "résumé ü.bin"), new byte[] { 0, 1, 254, 255 });
            ps.Run($"Set-Location '{from}'; Set-File -Id {id} -FilePath 'résumé ü.bin'");
            // The two Set-Location calls show that Set-File resolves the relative path against the
            // PowerShell location. They also show that Get-File writes into the current location
            // under the stored file name.
            var saved = ps.One<FileInfo>($"Set-Location '{to}'; Get-File -Id {id}");
            Assert.Equal(Path.Combine(to, "résumé ü.bin"), saved.FullName);
            Assert.Equal(new byte[] { 0, 1, 254, 255 }, File.ReadAllBytes(saved.FullName));
        }

        [Fact]
        public void GetFileOfARecordWithoutFileFails()
        {
            // The record is added but Set-File never runs, so it carries no file.
            var (ps, id) = WithRecord("New-File -Name nofile");
            using var _ = ps;
            Assert.Contains("has no file", ps.Error($"Get-File -Id {id}"));
        }

        [Fact]
        public void GeneratedPasswordsFollowTheirPolicy()
        {
            using var ps = Connected();
            Assert.Equal(16, ps.One<PasswordResponse>("New-LoginPassword").Password.Length);
            Assert.Matches("^[0-9]{6}$", ps.One<PasswordResponse>("New-AccessCode").Password);
            // The requirements object from New-PasswordRequirements is changed in the script:
            // length 30, at least 10 digits, no upper case, and none of a, b or c.
            var password = ps.One<PasswordResponse>("$r = New-PasswordRequirements; $r.MinLength = 30; $r.MinDigits = 10; $r.UseUpper = $false; $r.ExcludeChars = 'abc'; New-CustomPassword -Requirements $r").Password;
            Assert.Equal(30, password.Length);
            Assert.True(password.Count(char.IsDigit) >= 10);
            Assert.DoesNotContain(password, c => char.IsUpper(c) || "abc".Contains(c));
            // Without -Requirements the cmdlet fails instead of using a default policy.
            Assert.Contains("No password requirements", ps.Error("New-CustomPassword"));
        }

        [Fact]
        public void StationPasswordNeedsOnlyTheTicket()
        {
            using var ps = new PsSession();
            // -NoAuth connects without logging in, and the station password is still returned for
            // a known ticket.
            ps.Run($"Connect-SAB {Url} -NoAuth");
            var credential = ps.One<PSCredential>("Get-StationPassword -Ticket T-1001 -StationName ws01 -UserName Administrator -Platform WINDOWS");
            Assert.Equal(("Administrator", "St4tion,pw!"), (credential.UserName, credential.GetNetworkCredential().Password));
            Assert.Contains("Unknown ticket", ps.Error("Get-StationPassword -Ticket nope -StationName ws01 -UserName Administrator"));
        }
    }
}
