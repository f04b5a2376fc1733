using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;

namespace SecureAnyBox.PowerShell.Common
{
    /// <summary>
    /// Base of the cmdlets that use the client: the per-session state, requests run off the
    /// pipeline thread, terminating errors and the access code.
    /// </summary>
    public class ClientCmdlet : PSCmdlet
    {
        private static readonly ConditionalWeakTable<Runspace, ClientStateInfo> States = new ConditionalWeakTable<Runspace, ClientStateInfo>();

        private ClientStateInfo _state;

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            // Resolved here, on the pipeline thread, where the runspace is known; the Task.Run
            // bodies of the cmdlets then get the same object.
            GetState();
        }

        /// <summary>
        /// The state of this runspace, made on first use.
        /// </summary>
        protected ClientStateInfo GetState()
        {
            return _state ?? (_state = States.GetValue(Runspace.DefaultRunspace, r => new ClientStateInfo()));
        }

        /// <summary>
        /// Runs the request on a thread-pool thread and waits for its result.
        /// </summary>
        protected T AsyncRequest<T>(Func<Task<T>> request)
        {
            return Task.Run(request).Result;
        }

        protected void AsyncRequest(Func<Task> request)
        {
            Task.Run(request).Wait();
        }

        protected void Stop(string message)
        {
            ThrowTerminatingError(new ErrorRecord(new Exception(message), "SABError", ErrorCategory.NotSpecified, null));
        }

        /// <summary>
        /// An error that Stop already raised passes through; others end the cmdlet with their own
        /// message.
        /// </summary>
        protected void Stop(Exception e)
        {
            if (e is PipelineStoppedException)
                throw e;
            if (e is AggregateException)
                e = e.GetBaseException();
            ThrowTerminatingError(new ErrorRecord(e, "SABError", ErrorCategory.NotSpecified, null));
        }

        protected string GetPassword(SecureString password)
        {
            return password == null ? null : new NetworkCredential("", password).Password;
        }

        protected SecureString ToSecureString(string password)
        {
            return new NetworkCredential("", password).SecurePassword;
        }

        /// <summary>
        /// The given code, else the cached one, else the one the user types; it is stored, so a
        /// timeout set by Set-AccessCode keeps it.
        /// </summary>
        protected string GetAccessCode(string accessCode)
        {
            accessCode = accessCode ?? GetState().AccessCode ?? ReadSecret("Access code");
            if (string.IsNullOrEmpty(accessCode))
                Stop("An access code is required: use -AccessCode or Set-AccessCode.");
            GetState().AccessCode = accessCode;
            return accessCode;
        }

        protected string GetOptionalAccessCode(string accessCode)
        {
            return accessCode ?? GetState().AccessCode;
        }

        protected void ClearAccessCode()
        {
            GetState().AccessCode = null;
        }

        protected string Get2FACode(string code)
        {
            return code ?? ReadSecret("2FA code");
        }

        private string ReadSecret(string caption)
        {
            Host.UI.Write(caption + ": ");
            return GetPassword(Host.UI.ReadLineAsSecureString());
        }
    }
}
