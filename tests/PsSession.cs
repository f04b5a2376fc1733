using System;
using System.Collections.ObjectModel;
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
        private readonly Runspace _runspace;

        public PsSession()
        {
            var state = InitialSessionState.CreateDefault2();
            state.ImportPSModule(Path.Combine(AppContext.BaseDirectory, "Security.dll"));
            _runspace = RunspaceFactory.CreateRunspace(state);
            _runspace.Open();
            Run("$ErrorActionPreference = 'Stop'");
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
