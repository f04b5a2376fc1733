/*
 * Drives the box and record cmdlets end to end through the PsSession helpers, which come in
 * through the using static directive. Each test opens its own session in a using declaration and
 * disposes it at the end of the test. The tests check that boxes nest and that removed items are
 * gone. They also check that a record's password and "sec-" attributes appear only with a matching
 * access code, and that Set-Record merges changes without dropping secrets. Several rely on seeded
 * data, such as box 1 and the access code "1234".
 */
using System.Linq;
using SABClientNSwag;
using Xunit;
using static Security.Tests.PsSession;
using Record = SABClientNSwag.Record;

namespace Security.Tests
{
    public class BoxAndRecordTests
    {
        [Fact]
        public void BoxesFormATree()
        {
            // top is made at the root, so a plain Get-SafeBoxes lists it, while child shows up
            // only among top's children.
            using var ps = WithAccessCode();
            var top = ps.One<SafeBox>("Add-SafeBox -Name top -Type SAFEBOX_GROUP");
            var child = ps.One<SafeBox>($"Add-SafeBox -Id {top.Id} -Name child -Type WHITEBOX");
            // Run returns wrapped objects, so BaseObject is unwrapped to reach the SafeBox.
            Assert.Contains(top.Id, ps.Run("Get-SafeBoxes").Select(b => ((SafeBox)b.BaseObject).Id));
            Assert.DoesNotContain(child.Id, ps.Run("Get-SafeBoxes").Select(b => ((SafeBox)b.BaseObject).Id));
            Assert.Equal(child.Id, ps.One<SafeBox>($"Get-SafeBoxes -Id {top.Id}").Id);
            var got = ps.One<SafeBox>($"Get-SafeBox -Id {child.Id}");
            Assert.Equal((top.Id, SafeBoxType.WHITEBOX), (got.ParentId, got.Type));
        }

        [Fact]
        public void PermissionsComeFromTheBox()
        {
            using var ps = Connected();
            var permissions = ps.One<SafeBoxPermissions>("Get-SafeBoxPermissions -Id 1").Permissions;
            // This depends on the seed: box 1's creator is "admin", with full rights listed first,
            // then a single grant of read to "carol".
            Assert.Equal(new[] { "admin: read,write,manage", "carol: read" }, permissions.Select(p => p.ToString()));
        }

        [Fact]
        public void RemovedBoxIsGone()
        {
            using var ps = WithAccessCode();
            var box = ps.One<SafeBox>("Add-SafeBox -Name gone -Type SAFEBOX");
            ps.Run($"Remove-SafeBox -Id {box.Id}");
            // Error gives the message text, whose server part precedes " (HTTP 404)".
            Assert.Contains($"No safe box {box.Id}", ps.Error($"Get-SafeBox -Id {box.Id}"));
        }

        [Fact]
        public void UnknownBoxTypeCreatesNothing()
        {
            using var ps = WithAccessCode();
            // The test checks only that nothing named "badtype" exists afterwards, not where
            // LOCKER was refused.
            ps.Error("Add-SafeBox -Name badtype -Type LOCKER");
            Assert.DoesNotContain("badtype", ps.Run("Get-SafeBoxes").Select(b => ((SafeBox)b.BaseObject).Name));
        }

        [Fact]
        public void SecretDataNeedsTheAccessCode()
        {
            using var ps = Connected();
            var box = ps.One<SafeBox>($"Add-SafeBox -Name secrets -Type SAFEBOX -AccessCode {Secure("1234")}");
            var added = ps.One<Record>($"New-SecretAccount -Name s -LoginName joe -Password pw | Add-Record -Id {box.Id} -AccessCode {Secure("1234")}");
            var listed = ps.One<Record>($"Get-Records -Id {box.Id}");
            // A listed record comes back without its password even though it was added with the
            // access code.
            Assert.Equal((added.Id, null), (listed.Id, listed.Password));
            Assert.False(ps.One<Record>($"Get-Record -Id {added.Id}").Attributes.ContainsKey("sec-loginName"));
            var secure = ps.One<Record>($"Get-Record -Id {added.Id} -IncludeSecure -AccessCode {Secure("1234")}");
            Assert.Equal(("pw", "joe"), (secure.Password, secure.Attributes["sec-loginName"]));
            // "0000" does not match the code, so the request fails instead of returning a record
            // without its secrets.
            Assert.Contains("Wrong access code", ps.Error($"Get-Record -Id {added.Id} -IncludeSecure -AccessCode {Secure("0000")}"));
            var site = ps.One<Record>($"$a = [Collections.Generic.Dictionary[string,string]]::new(); $a['site'] = 'web'; Add-Record -Id {box.Id} -Template Account -Name a -Attributes $a -AccessCode {Secure("1234")}");
            // "site" has no "sec-" prefix, so it is visible without the access code.
            Assert.Equal("web", ps.One<Record>($"Get-Record -Id {site.Id}").Attributes["site"]);
        }

        [Fact]
        public void AddRecordWithoutAccessCodeSendsNothing()
        {
            using var ps = WithAccessCode();
            var box = ps.One<SafeBox>("Add-SafeBox -Name empty -Type SAFEBOX");
            // The test expects that, after a timeout of 0, Add-Record without -AccessCode fails
            // and the box stays empty.
            ps.Run("Set-AccessCode -Timeout 0");
            ps.Error($"Add-Record -Id {box.Id} -Template Account -Name n");
            Assert.Empty(ps.Run($"Get-Records -Id {box.Id}"));
        }

        [Fact]
        public void SetRecordMergesAndKeepsSecrets()
        {
            using var ps = WithAccessCode();
            var box = ps.One<SafeBox>("Add-SafeBox -Name edit -Type SAFEBOX");
            var id = ps.One<Record>($"Add-Record -Id {box.Id} -Template Account -Name old -Password pw").Id;
            // The piped record goes back while the code is still cached, so the new Note is saved
            // together with its secret data.
            ps.Run($"Get-Record -Id {id} | ForEach-Object {{ $_.Note = 'piped'; $_ }} | Set-Record");
            ps.Run("Set-AccessCode -Timeout 0");
            Assert.Equal("new", ps.One<Record>($"Set-Record -Id {id} -Name new").Name);
            var record = ps.One<Record>($"Get-Record -Id {id} -IncludeSecure -AccessCode {Secure("1234")}");
            Assert.Equal(("new", "piped", "pw"), (record.Name, record.Note, record.Password));
        }

        [Fact]
        public void SetRecordRefusesAPipedRecordOfAnotherId()
        {
            using var ps = WithAccessCode();
            var box = ps.One<SafeBox>("Add-SafeBox -Name ids -Type SAFEBOX");
            var first = ps.One<Record>($"Add-Record -Id {box.Id} -Template Account -Name first").Id;
            var second = ps.One<Record>($"Add-Record -Id {box.Id} -Template Account -Name second").Id;
            // The piped record's Id (first) differs from -Id (second), which must give an error
            // containing "must match".
            Assert.Contains("must match", ps.Error($"Get-Record -Id {first} | ForEach-Object {{ $_.Name = 'changed'; $_ }} | Set-Record -Id {second}"));
            // Neither record is renamed, so the refusal came before any update.
            Assert.Equal(("first", "second"), (ps.One<Record>($"Get-Record -Id {first}").Name, ps.One<Record>($"Get-Record -Id {second}").Name));
        }

        [Fact]
        public void RemovedRecordIsGone()
        {
            using var ps = WithAccessCode();
            var box = ps.One<SafeBox>("Add-SafeBox -Name bin -Type SAFEBOX");
            var id = ps.One<Record>($"Add-Record -Id {box.Id} -Template Account -Name bin").Id;
            ps.Run($"Remove-Record -Id {id}");
            // The server's "No record {id}" message shows that the removed record no longer
            // resolves.
            Assert.Contains($"No record {id}", ps.Error($"Get-Record -Id {id}"));
        }
    }
}
