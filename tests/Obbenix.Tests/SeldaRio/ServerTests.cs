using System;
using System.Data.SqlClient;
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

		/// <summary>
		/// A running server on a free port with the user "xl" (password "pw", an API user of the
		/// administrators) and a client database (built from the schema script, as SMO's DBCreate does
		/// not run under Mono) with the client "Demo", its fiscal year 2026 and the user's row for it.
		/// </summary>
		static void WithServer(Action<string> test)
		{
			ObbenixInstance instance = TzServer.Settings.Current;
			string serverIP = instance.ServerIP;
			ushort serverPort = instance.ServerPort;
			StandInDatabase.WithMasterServer(() => StandInDatabase.With(cs =>
			{
				DateTime syncTime = new DateTime(2026, 1, 1);
				MasterDBContextFactory.CreateDatabase();
				using (var db = MasterDBContext.Create())
				{
					byte[] salt = { 1, 2, 3, 4 };
					db.UserGroup.Add(new UserGroup { name = "Administrator", sar = new SaR().SetAdminRights().SarToString(), isSystem = true, syncTime = syncTime });
					db.UserAccount.Add(new UserAccount { login = "xl", name = "Excel", userGroupName = "Administrator", isAPIUser = true, salt = salt, passHash = TzUtils.getHashSHA256("xl" + "pw", salt), syncTime = syncTime, currLocLanguageFID = 1 });
					db.SaveChanges();
				}
				using (var cn = new SqlConnection(cs))
				{
					cn.Open();
					StandInDatabase.CreateSchema(cn);
					new SqlCommand("INSERT INTO UserGroup (Name, isSystem, syncTime) VALUES ('Administrator', 1, @t); INSERT INTO UserAccount (UserID, Login, userGroupName, SyncTime) VALUES (1, 'xl', 'Administrator', @t);"
						+ " INSERT INTO Client (Guid, Name, FN_Name) VALUES (@guid, 'Demo', 'Demo'); INSERT INTO FiscalYear (ClientFID, Name, StartDate, EndDate) VALUES (1, '2026', '2026-01-01', '2026-12-31');"
						+ " INSERT INTO VATPeriod (ClientFID) VALUES (1); INSERT INTO UserClient (ClientID, ClientFID, UserID, UserFID) VALUES (1, 1, 1, 1)", cn)
					{ Parameters = { new SqlParameter("@t", syncTime), new SqlParameter("@guid", Guid.NewGuid()) } }.ExecuteNonQuery();
				}
				var builder = new SqlConnectionStringBuilder(cs);
				var clientDB = new ObbenixDB { Instance = builder.DataSource, Database = builder.InitialCatalog, Login = builder.UserID, Password = builder.Password };
				instance.DBSettings.AddDB(clientDB, false);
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
						Assert.False(instance.DBSettings.GetDB(clientDB.ID).IsCheckNeeded, instance.DBSettings.GetDB(clientDB.ID).Message);
						test("127.0.0.1:" + instance.ServerPort);
					}
				}
				finally
				{
					instance.DBSettings.RemoveDB(instance.DBSettings.GetDB(clientDB.ID));
					SqlConnection.ClearAllPools();
					instance.ServerIP = serverIP;
					instance.ServerPort = serverPort;
				}
			}));
		}

		/// <summary>
		/// A wrong password is refused by the server's login; the add-in logs in as an API user (its
		/// login passes the server's password, user type and licence steps). Selecting the client of
		/// the server's database stops at the server's licence check of custom clients (no licence:
		/// the licence stand-in refuses). The refused selection leaves the client database unlocked
		/// (its work is ended), and the next login, which takes that client as the user's current
		/// one, is refused by the same check.
		/// </summary>
		[Fact]
		public void AddInLogsInAndSelectingAClientStopsAtTheLicenceCheck()
		{
			WithServer(address =>
			{
				Assert.Equal("login failed: ERR LOGIN INCORRECTLOGIN\n", RunExample(address + " xl wrong Demo 2026 1000"));
				string output = RunExample(address + " xl pw Demo 2026 1000");
				Assert.Contains("=TopalSetGlobalClient(Demo) -> LICENSE NO LICENSE", output);
				Assert.Equal("login failed: LICENSE NO LICENSE\n", RunExample(address + " xl pw Demo 2026 1000"));
			});
		}
	}
}
