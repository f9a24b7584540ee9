using System;
using System.Diagnostics;
using System.IO;
using JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.SeldaRio
{
	/// <summary>
	/// The add-in's example program (Excel's part) against the running application server (TzServer
	/// with its master database on the SQL Server stand-in).
	/// </summary>
	public class ServerTests
	{
		static string RunExample(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "SeldaRioExample.exe " + arguments)
			{
				WorkingDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SeldaRio/Example/bin/Debug")),
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Path.GetTempPath(), "seldario-test-" + Guid.NewGuid().ToString("N"));
			using (Process process = Process.Start(info))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				if (!process.WaitForExit(60000))
					process.Kill();
				return output.Result;
			}
		}

		/// <summary>
		/// A wrong password is refused by the server's login; the add-in logs in as an API user (its
		/// login passes the server's password, user type and licence steps). Selecting the client of
		/// the server's database stops at the server's licence check of custom clients (no licence:
		/// the licence stand-in refuses). The refused selection leaves the client database unlocked
		/// (its work is rolled back) and the user without that client as the current one, so the
		/// next login works and its selection stops at the same check.
		/// </summary>
		[Fact]
		public void AddInLogsInAndSelectingAClientStopsAtTheLicenceCheck()
		{
			StandInDatabase.WithClientServer("xl", "pw", true, "Demo", (server, clientDB) =>
			{
				string address = "127.0.0.1:" + TzServer.Settings.Current.ServerPort;
				Assert.Equal("login failed: ERR LOGIN INCORRECTLOGIN\n", RunExample(address + " xl wrong Demo 2026 1000"));
				string output = RunExample(address + " xl pw Demo 2026 1000");
				Assert.Contains("=TopalSetGlobalClient(Demo) -> LICENSE NO LICENSE", output);
				Assert.Contains("=TopalSetGlobalClient(Demo) -> LICENSE NO LICENSE", RunExample(address + " xl pw Demo 2026 1000"));
			});
		}
	}
}
