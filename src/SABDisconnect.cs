/*
 * Logs the session out on the server and clears the stored access code and its timeout. It then
 * outputs the login status fetched afterwards, before dropping the client from the state.
 */
using System.Management.Automation;

using SABClientNSwag;
using System.Threading.Tasks;
using System;

namespace SecureAnyBox.PowerShell
{
	[Cmdlet(VerbsCommunications.Disconnect, "SAB")]
	[OutputType(typeof(Record))]
	public class SABDisconnect : AuthenticatedCmdlet
	{
		override protected void BeginProcessing()
		{
			base.BeginProcessing();
		}

		async Task<LoginStatusResponse> Logout() // must use a helper wrapper, as per https://stackoverflow.com/questions/19001355/synchronously-wait-for-task-in-net-4-5-to-complete
		{
			await this.GetState().Client.LogoutAsync();
			this.GetState().AccessCode = null;
			this.GetState().AccessCodeTimeout = 0;
			var ret = await this.GetState().Client.GetLoginStatusAsync();
			// Client is nulled only after GetLoginStatusAsync, because that call still uses it.
			this.GetState().Client = null;
			return ret;
		}

		override protected void ProcessRecord()
		{
			try {
				WriteObject(Task.Run(Logout).Result);
			}
			catch(Exception exc) {
				this.Stop(exc);
			}
		}
	}
}
