using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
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
				WorkingDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../007_SeldaRio/Example/bin/Debug")),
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

		/// <summary>A running server on a free port with the user "xl" (password "pw", an API user of the administrators).</summary>
		static void WithServer(Action<string> test)
		{
			ObbenixInstance instance = TzServer.Settings.Current;
			string serverIP = instance.ServerIP;
			ushort serverPort = instance.ServerPort;
			StandInDatabase.WithMasterServer(() =>
			{
				MasterDBContextFactory.CreateDatabase();
				using (var db = MasterDBContext.Create())
				{
					byte[] salt = { 1, 2, 3, 4 };
					db.UserGroup.Add(new UserGroup { name = "Administrator", sar = new SaR().SetAdminRights().SarToString(), isSystem = true, syncTime = DateTime.Now });
					db.UserAccount.Add(new UserAccount { login = "xl", name = "Excel", userGroupName = "Administrator", isAPIUser = true, salt = salt, passHash = TzUtils.getHashSHA256("xl" + "pw", salt), syncTime = DateTime.Now, currLocLanguageFID = 1 });
					db.SaveChanges();
				}
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				instance.ServerIP = "127.0.0.1";
				instance.ServerPort = (ushort)((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
				try
				{
					using (var server = new TzServer(true))
					{
						server.Start();
						test("127.0.0.1:" + instance.ServerPort);
					}
				}
				finally
				{
					instance.ServerIP = serverIP;
					instance.ServerPort = serverPort;
				}
			});
		}

		/// <summary>
		/// A wrong password is refused by the server's login; the add-in logs in as an API user (its
		/// login passes the server's password, user type and licence steps), and a client the user
		/// has no access to is not found (the server has no client database: creating one takes SMO,
		/// which does not run under Mono).
		/// </summary>
		[Fact]
		public void AddInLogsInAndAnUnknownClientIsNotFound()
		{
			WithServer(address =>
			{
				Assert.Equal("login failed: ERR LOGIN INCORRECTLOGIN\n", RunExample(address + " xl wrong Demo 2026 1000"));
				string output = RunExample(address + " xl pw Demo 2026 1000");
				Assert.Contains("=TopalSetGlobalClient(Demo) -> #error: Please enter valid Client", output);
			});
		}
	}
}
