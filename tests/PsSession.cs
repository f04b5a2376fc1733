using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A runspace that imports the built module, as a user's pwsh session does. Errors stop the
    /// script, so a cmdlet's error reaches the test as an exception.
    /// </summary>
    public sealed class PsSession : IDisposable
    {
        private static readonly Lazy<string> StandIn = new Lazy<string>(() =>
        {
            var app = VaultServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        });

        /// <summary>The stand-in vault server, started in this process on a free loopback port.</summary>
        public static string Url => StandIn.Value;

        private readonly Runspace _runspace;

        public PsSession()
        {
            var state = InitialSessionState.CreateDefault2();
            state.ImportPSModule(Path.Combine(AppContext.BaseDirectory, "Security.dll"));
            _runspace = RunspaceFactory.CreateRunspace(state);
            _runspace.Open();
            Run("$ErrorActionPreference = 'Stop'");
        }

        /// <summary>A session logged in as the seed's admin.</summary>
        public static PsSession Connected()
        {
            var ps = new PsSession();
            ps.Run($"Connect-SAB {Url} -Username admin -Password {Secure("admin-pw")}");
            return ps;
        }

        /// <summary>A session logged in as admin, with the access code cached by Set-AccessCode.</summary>
        public static PsSession WithAccessCode()
        {
            var ps = Connected();
            ps.Run($"Set-AccessCode -AccessCode {Secure("1234")} -Timeout 300");
            return ps;
        }

        public static string Secure(string text)
        {
            return $"(ConvertTo-SecureString '{text}' -AsPlainText -Force)";
        }

        public Collection<PSObject> Run(string script)
        {
            using var ps = PowerShell.Create();
            ps.Runspace = _runspace;
            return ps.AddScript(script).Invoke();
        }

        public T One<T>(string script)
        {
            return (T)Run(script)[0].BaseObject;
        }

        public string Error(string script)
        {
            return Assert.ThrowsAny<RuntimeException>(() => Run(script)).Message;
        }

        public void Dispose()
        {
            _runspace.Dispose();
        }
    }
}
