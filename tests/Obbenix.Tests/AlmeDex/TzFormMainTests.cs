using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using AlmeDex;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using Obbenix.Tests.SqlServerStandIn;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.AlmeDex
{
	public class TzFormMainTests
	{
		/// <summary>
		/// The agent's main window opens without a server: its tree holds the administration and the
		/// instances page only (the pages of an instance come with the instances the server lists).
		/// </summary>
		[Fact]
		public void MainWindowOpensOnItsPages()
		{
			using (TzServerAgent agent = new TzServerAgent())
			using (TzFormMain form = new TzFormMain(agent))
			{
				form.Show();
				Application.DoEvents();
				TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
				Assert.Equal(new[] { "fenvavik_administration", "instances_management" }, System.Linq.Enumerable.Select(panel.FindNodes(""), n => n.Name));
				Assert.True(form.Visible);
			}
		}

		/// <summary>
		/// The database backup page lists the SQL Servers of the settings and the databases of the
		/// checked ones only.
		/// </summary>
		[Fact]
		public void BackupPageListsTheDatabasesOfTheCheckedServers()
		{
			global::IxtaVik.TzDBSettings settings = new global::IxtaVik.TzDBSettings();
			settings.AddDB(new global::IxtaVik.ObbenixDB { Instance = "SQL1", Database = "A" }, false);
			settings.AddDB(new global::IxtaVik.ObbenixDB { Instance = "SQL2", Database = "B" }, false);
			settings.GetServer("SQL1").Checked = true;
			using (TzBackupDBControl control = new TzBackupDBControl())
			{
				control.FillData(null, settings);
				control.FillServers();
				global::PelriDor.TzGrid[] grids = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<global::PelriDor.TzGrid>(
					System.Linq.Enumerable.SelectMany(System.Linq.Enumerable.OfType<SplitContainer>(control.Controls), s => new Control[] { s.Panel1.Controls[0], s.Panel2.Controls[0] })));
				Assert.Equal(2, grids[0].Rows.Count);
				Assert.Equal(new object[] { settings["SQL1/A"].ID }, System.Linq.Enumerable.Select(grids[1].Rows, r => r["database"].Value));
			}
		}

		/// <summary>
		/// The agent starts and logs in to the running server as its system user; its window (tray
		/// menu) shows the server's instances, the default and the named one, in the tree and on the
		/// instances page, and the users dialog from its empty users page; Stop and Start of the tray
		/// menu stop and start the server (bllSetState), whose ServerStop and ServerStart queries set
		/// the agent's state.
		/// </summary>
		[Theory]
		[InlineData("")]
		[InlineData("BOOKS")]
		public void AgentLogsInListsTheInstancesAndStopsAndStartsTheServer(string served)
		{
			// The server serves its default instance (FenvaVik -server) or BOOKS (FenvaVik -instance=BOOKS).
			string serverInstance = TzTypesSettings.ServerInstance;
			ObbenixInstance books = new ObbenixInstance("BOOKS", true) { AliasName = "Books" };
			TzServer.Settings.Instances.Add(books);
			TzTypesSettings.ServerInstance = served;
			ObbenixInstance instance = TzServer.Settings.Current;
			string serverIP = instance.ServerIP;
			ushort serverPort = instance.ServerPort;
			instance.ServerIP = "127.0.0.1";
			instance.ServerPort = FreePort();
			try
			{
				StandInDatabase.WithMasterServer(() =>
				{
					MasterDBContextFactory.CreateDatabase();
					using (TzServer server = new TzServer(true))
					{
						server.Start();
						using (TzServerAgent agent = new TzServerAgent())
						{
							// As the program does: the agent's message loop runs while it logs in and its window asks the server.
							agent.ServerAddress = "127.0.0.1:" + instance.ServerPort;
							RunLoop(agent, () => Drive(agent, server));
						}
					}
				});
			}
			finally
			{
				TzServer.Settings.Instances.Remove(books);
				TzTypesSettings.ServerInstance = serverInstance;
				instance.ServerIP = serverIP;
				instance.ServerPort = serverPort;
			}
		}

		/// <summary>
		/// The agent logged in to a server of another version asks whether to update; on OK its
		/// update window asks the server for the setup of that version. Without one the window says
		/// so and the login is refused; with one it downloads the setup into this computer's setup
		/// folder and starts it silently (its signer trusted here), and the agent ends.
		/// </summary>
		[Fact]
		public void AgentUpdatesFromAServerOfAnotherVersion()
		{
			string setup = TzTypesSettings.GetSetupPath(Environment.Is64BitProcess), started = Path.Combine(Path.GetDirectoryName(setup), "setup.ran");
			File.Delete(setup);
			File.Delete(started);
			using (var server = new global::Obbenix.Tests.FenvaVik.TzServerTests.NewerServer(false))
			using (var vendor = new X509Certificate2(server.Certificate))
			using (var trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
			using (TzServerAgent agent = new TzServerAgent())
			{
				trusted.Open(OpenFlags.ReadWrite);
				trusted.Add(vendor);
				agent.ServerAddress = "127.0.0.1:" + server.Port;
				try
				{
					RunLoop(agent, () =>
					{
						string question = "The server's version 0.0.1.0 is not this program's version 0.0.0.0. Do you wont to update now?";
						Assert.Equal(new[] { question, "e Setup Not Found" }, Answer(() => agent.Start(false), window => { }, "OK").Select(t => t.Replace("Obbenix Update", "").Trim()));
						Assert.False(agent.IsLogined);
						server.AddSetup();
						MethodInfo login = typeof(TzServerAgent).GetMethod("LoginServer", BindingFlags.Instance | BindingFlags.NonPublic);
						Assert.Equal(new[] { question }, Answer(() => login.Invoke(agent, new object[] { true, null }), window => { }, "OK").Select(t => t.Replace("Obbenix Update", "").Trim()));
						Assert.True(SpinWait.SpinUntil(() => File.Exists(started) && File.ReadAllText(started).Length > 0, TimeSpan.FromSeconds(20)));
						Assert.Equal("/S", File.ReadAllText(started));
						Assert.Equal(File.ReadAllBytes(server.Setup), File.ReadAllBytes(setup));
						// The same setup with one letter of its DOS stub changed after signing is not started.
						byte[] changed = File.ReadAllBytes(setup);
						changed[0x50] ^= 0x20;
						File.WriteAllBytes(setup, changed);
						File.Delete(started);
						Assert.StartsWith("Invalid setup file", Assert.ThrowsAny<Exception>(() => UpdateWindow.StartSetup(Environment.Is64BitProcess, false)).Message);
						Assert.False(File.Exists(started));
					});
				}
				finally
				{
					trusted.Remove(vendor);
					File.Delete(setup);
					File.Delete(started);
				}
			}
		}

		private static void Drive(TzServerAgent agent, TzServer server)
		{
			agent.Start(false);
			Assert.True(agent.IsLogined, agent.LoginMsg);
			Assert.Equal(TzServerState.Running, agent.State);
			Assert.Equal(new Version(TzUtils.GetFileVersion()), agent.ServerVersion);
			Click(agent, "mi_ShowWindow", () => Application.OpenForms.OfType<TzFormMain>().Any());
			using (TzFormMain form = Application.OpenForms.OfType<TzFormMain>().Single())
			{
				TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
				Assert.Equal(new[] { "instance_", "instance_BOOKS" }, panel.FindNodes("instance_").Select(n => n.Name));
				Assert.Equal("instances_management", panel.SelectedName);
				global::PelriDor.TzGrid grid = (global::PelriDor.TzGrid)form.Controls.Find("gridInstances", true)[0];
				Assert.Equal(new object[] { "", "Books" }, grid.Rows.Select(r => r["aliasName"].Value));
				// The users page of the new instance is empty; a double-click on it opens the users dialog.
				Assert.Empty(Answer(() => panel.Select("users")));
				Control users = Find<Control>(form, "users");
				Assert.Empty(Find<global::PelriDor.TzGrid>(users, "").Rows);
				Form opened = null;
				Assert.Empty(Answer(() => DoubleClick(Find<DataGridView>(users, "")), dialog => { opened = dialog; dialog.Close(); }));
				Assert.IsType<TzFormUsers>(opened);
			}
			Click(agent, "mi_StopServer", () => !server.IsRunning && agent.State == TzServerState.Stoped);
			Click(agent, "mi_StartServer", () => server.IsRunning && agent.State == TzServerState.Running);
		}

		/// <summary>
		/// The tray's password item opens the system login page: a new password that its
		/// verification doesn't repeat is refused (a message box), then the right one is saved by
		/// the server and the agent keeps its new pass key, with which it logs in again (the tray's
		/// logout and login, the login dialog taking the new password).
		/// </summary>
		[Fact]
		public void SystemPasswordChangeRefusesAMismatchAndLogsInWithTheNewOne()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				Click(agent, "mi_SetSysTopUserPassword", () => Find<Panel>(form, "panelSysPassword").Visible);
				Find<TextBox>(form, "tb_NewSysPassword").Text = "new";
				Find<TextBox>(form, "tb_VerifyNewSysPassword").Text = "other";
				Assert.Single(Answer(() => Find<Button>(form, "btn_SysOK").PerformClick()));
				Assert.True(Find<Panel>(form, "panelSysPassword").Visible);
				Find<TextBox>(form, "tb_VerifyNewSysPassword").Text = "new";
				string passKey = agent.PassKey;
				Assert.Empty(Answer(() => Find<Button>(form, "btn_SysOK").PerformClick()));
				Assert.False(Find<Panel>(form, "panelSysPassword").Visible);
				Assert.Equal("new", TzServer.Settings.Current.SysPassword);
				Assert.NotEqual(passKey, agent.PassKey);
				Click(agent, "mi_Logout", () => !agent.IsLogined);
				Assert.Empty(Answer(() => Click(agent, "mi_Login", () => agent.IsLogined), dialog =>
				{
					Descendants(dialog).OfType<TextBox>().Single(t => t.UseSystemPasswordChar).Text = "new";
					dialog.AcceptButton.PerformClick();
				}));
			});
		}

		/// <summary>
		/// The commands monitor lists the commands of the users' sessions, as the server reports
		/// them to its agents (GetTopServerCmds).
		/// </summary>
		[Fact]
		public void CommandsMonitorListsTheUsersCommands()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				((TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0]).Select("commands");
				global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager.Address = agent.ServerAddress;
				using (var user = new global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager { LoginName = "admin" })
				{
					user.Settings.Password = "pass";
					Assert.True(user.Login(null, true), user.LoginMsg);
					user.ProcessQuery(new TzQuery(TzCommand.GetClientList) { Empty = true }, false).Dispose();
				}
				global::PelriDor.TzGrid grid = Find<global::PelriDor.TzGrid>(form, "gridCommands");
				Assert.True(SpinWait.SpinUntil(() =>
				{
					Application.DoEvents();
					return grid.Rows.Any(r => Equals(r["cmd"].Value, TzCommand.GetClientList) && Equals(r["client"].Value, "admin") && Equals(r["res"].Value, TzCommandError.OK.ToString()));
				}, TimeSpan.FromSeconds(20)), string.Join("; ", grid.Rows.Select(r => r["cmd"].Value + " " + r["client"].Value + " " + r["res"].Value)));
			});
		}

		/// <summary>
		/// The database page lists the instance's database (its state, its client and user, as the
		/// server's settings tell them; its count cells list them); a database built from the schema script
		/// by hand (its version 0.0.0.0, older than the scripts) is added as an existing one (the page's
		/// register item) and the agent's check (CheckForDatabase) backs it up and brings it up to the
		/// scripts' version, which it stores and the server's entry of it tells; the next check
		/// neither backs it up nor updates it.
		/// </summary>
		[Fact]
		public void DatabasePageListsChecksAndAddsAnExistingDatabase()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				var builder = new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = "master", UserID = db.Login, Password = db.Password, Pooling = false };
				string backupFolder;
				using (var cn = new System.Data.SqlClient.SqlConnection(builder.ToString()))
				{
					cn.Open();
					new System.Data.SqlClient.SqlCommand("CREATE DATABASE Ledger", cn).ExecuteNonQuery();
					cn.ChangeDatabase("Ledger");
					StandInDatabase.CreateSchema(cn);
					new System.Data.SqlClient.SqlCommand("UPDATE DBInfo SET dbVersion = '0.0.0.0'", cn).ExecuteNonQuery();
					backupFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName((string)new System.Data.SqlClient.SqlCommand("SELECT physical_name FROM sys.master_files WHERE name = 'Ledger'", cn).ExecuteScalar()), "backup");
				}
				((TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0]).Select("obbenix_database");
				global::PelriDor.TzGrid grid = Find<global::PelriDor.TzGrid>(form, "gridDB");
				Assert.Equal(new object[] { db.Database }, grid.Rows.Select(r => r["database"].Value));
				Assert.Equal(new object[] { "OK", 1, 1 }, new[] { grid.Rows[0]["state"].Value, grid.Rows[0]["countClients"].Value, grid.Rows[0]["countUsers"].Value });
				grid.SelectedRow = grid.Rows[0];
				// The count cells' buttons list the database's clients and users, in a dialog on the window's thread.
				var listed = new System.Collections.Generic.List<object>();
				foreach (string button in new[] { "gbtnClients_Click", "gbtnUsers_Click" })
					Answer(() =>
					{
						int count = listed.Count;
						form.GetType().GetMethod(button, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
						Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return listed.Count > count; }, TimeSpan.FromSeconds(20)));
					}, dialog =>
					{
						Assert.False(form.InvokeRequired);
						global::PelriDor.TzGrid list = Find<global::PelriDor.TzGrid>(dialog, "");
						listed.AddRange(list.Rows.Select(r => r[list.Columns["Login"] != null ? "Login" : "Name"].Value));
						dialog.Close();
					});
				Assert.Equal(new object[] { "Demo", "admin" }, listed);
				// The server page shows the instance's address and REST address; the registration (an Apply) keeps them, and serving goes on.
				ObbenixInstance current = TzServer.Settings.Current;
				string[] addresses = { current.ServerIP, current.RestAddress };
				Assert.Equal(addresses, new[] { Field<ComboBox>(form, "cb_IP").Text, Field<ComboBox>(form, "cb_RestAddress").Text });
				object listener = Field<object>(server, "listener");
				Answer(() => Field<ToolStripItem>(form, "mi_RegisterNewDatabase").PerformClick(), dialog =>
				{
					Field<ComboBox>(dialog, "cb_Instance").Text = db.Instance;
					Field<ComboBox>(dialog, "cb_Database").Text = "Ledger";
					Field<TextBox>(dialog, "tb_Login").Text = db.Login;
					Field<TextBox>(dialog, "tb_Password").Text = db.Password;
					Field<CheckBox>(dialog, "chb_Existing").Checked = true;
					dialog.AcceptButton.PerformClick();
				});
				ObbenixDB ledger = TzServer.Settings.Current.DBSettings.Databases.Single(d => d.Database == "Ledger");
				try
				{
					Assert.Equal(new object[] { db.Database, "Ledger" }, grid.Rows.Select(r => r["database"].Value));
					// The check backs it up and stores the scripts' version; the next one (as at the server's next start) neither backs it up nor updates it.
					Func<string[]> backups = () => !System.IO.Directory.Exists(backupFolder) ? new string[0] : System.IO.Directory.GetFiles(backupFolder, "Ledger_*.bak").Select(f => f + System.IO.File.GetLastWriteTimeUtc(f).Ticks).ToArray();
					Action check = () =>
					{
						string message = null;
						TzCommandError result = TzCommandError.Unknown;
						Assert.Empty(Answer(() => result = agent.CheckDB(form, new ObbenixDB(ledger, false, false), out message, true)).Where(t => result == TzCommandError.OK));
						Assert.True(result == TzCommandError.OK, result + ": " + message);
						Assert.False(TzServer.Settings.Current.DBSettings.GetDB(ledger.ID).IsCheckNeeded, message);
						Assert.Equal(TzServer.GetScriptFiles(null).Last().Version, TzServer.Settings.Current.DBSettings.GetDB(ledger.ID).dbVersion);
						Assert.Equal(TzServer.GetScriptFiles(null).Last().Version.ToString(), global::Obbenix.Tests.Receivables.Books.Scalar(ledger, "SELECT dbVersion FROM DBInfo"));
					};
					string[] before = backups();
					check();
					Assert.Equal(before.Length + 1, backups().Length);
					before = backups();
					check();
					Assert.Equal(before, backups());
					Assert.Equal(addresses, new[] { current.ServerIP, current.RestAddress });
					Assert.Same(listener, Field<object>(server, "listener"));
					// An address chosen on the page is saved.
					ComboBox restAddress = Field<ComboBox>(form, "cb_RestAddress");
					restAddress.SelectedIndex = restAddress.Items.Count - 1;
					Assert.Empty(Answer(() => Field<Button>(form, "btn_Apply").PerformClick()));
					Assert.Equal(restAddress.Items[restAddress.Items.Count - 1], current.RestAddress);
					Assert.NotEqual(addresses[1], current.RestAddress);
				}
				finally
				{
					TzServer.Settings.Current.DBSettings.RemoveDB(ledger);
					current.RestAddress = addresses[1];
				}
			});
		}

		/// <summary>
		/// The database page's register item makes a new database (CreateDataBase, the server's
		/// default path): SMO creates it on the SQL Server with the schema scripts at their
		/// version (holding the common reports, their language and report collection), the server
		/// registers it and the page lists it.
		/// </summary>
		[Fact]
		public void DatabasePageCreatesANewDatabase()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				((TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0]).Select("obbenix_database");
				global::PelriDor.TzGrid grid = Find<global::PelriDor.TzGrid>(form, "gridDB");
				var texts = Answer(() => Field<ToolStripItem>(form, "mi_RegisterNewDatabase").PerformClick(), dialog =>
				{
					Field<ComboBox>(dialog, "cb_Instance").Text = db.Instance;
					Field<ComboBox>(dialog, "cb_Database").Text = "Annual";
					Field<TextBox>(dialog, "tb_Login").Text = db.Login;
					Field<TextBox>(dialog, "tb_Password").Text = db.Password;
					dialog.AcceptButton.PerformClick();
				});
				ObbenixDB annual = TzServer.Settings.Current.DBSettings.Databases.SingleOrDefault(d => d.Database == "Annual");
				try
				{
					Assert.True(annual != null, string.Join("; ", texts));
					Assert.Equal(new object[] { db.Database, "Annual" }, grid.Rows.Select(r => r["database"].Value));
					// Both databases are in use.
					Assert.All(new[] { annual, TzServer.Settings.Current.DBSettings.GetDB(db.ID) }, d => Assert.False(d.IsCheckNeeded || d.IsInactive, d.ID));
					var builder = new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = "Annual", UserID = db.Login, Password = db.Password, Pooling = false };
					using (var cn = new System.Data.SqlClient.SqlConnection(builder.ToString()))
					{
						cn.Open();
						Assert.Equal(TzServer.GetScriptFiles(null).Last().Version.ToString(), new System.Data.SqlClient.SqlCommand("SELECT dbVersion FROM DBInfo", cn).ExecuteScalar());
						// Its common reports (one of each type a report class makes), report language and report collection.
						Func<string, string> rows = sql => { var t = new System.Data.DataTable(); new System.Data.SqlClient.SqlDataAdapter(sql, cn).Fill(t); return string.Join(",", t.Rows.Cast<System.Data.DataRow>().Select(r => r[0])); };
						Assert.Equal("72", rows("SELECT COUNT(*) FROM Report WHERE ClientFID = -1"));
						Assert.Equal("English", rows("SELECT name FROM RepLanguage"));
						Assert.Equal("LiquidityPlaning,RptFinanceCOABSType", rows("SELECT r.ReportName FROM ReportCollection c JOIN ReportCollectionItem i ON i.reportCollectionFID = c.ReportCollectionID JOIN Report r ON r.ReportID = i.reportFID WHERE c.name = 'Month end' ORDER BY r.ReportName"));
					}
				}
				finally
				{
					if (annual != null)
						TzServer.Settings.Current.DBSettings.RemoveDB(annual);
				}
			});
		}

		/// <summary>
		/// The database page shows the database's size (its check at the server's start); its
		/// Reindex/Shrink button (DBShrink) reindexes and shrinks the database; its row then shows the
		/// state the server answers (OK, its client and user, its size now) and the agent stays
		/// logged in.
		/// </summary>
		[Fact]
		public void DatabasePageReindexesAndShrinksADatabase()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				((TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0]).Select("obbenix_database");
				global::PelriDor.TzGrid grid = Find<global::PelriDor.TzGrid>(form, "gridDB");
				grid.SelectedRow = grid.Rows[0];
				// The database's size in KB: its file's pages of 8 KB, as the SQL Server (the stand-in) counts them.
				string file = (string)global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT physical_name FROM sys.master_files WHERE name = '" + db.Database + "'");
				Assert.InRange(Convert.ToInt64(grid.Rows[0]["dbSize"].Value), 8, long.MaxValue);
				Assert.Empty(Answer(() => form.GetType().GetMethod("gbtnShrinkDB_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty })));
				Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return grid.Rows[0]["state"].Value != null; }, TimeSpan.FromSeconds(20)));
				Assert.Equal(new object[] { "OK", 1, 1 }, new[] { grid.Rows[0]["state"].Value, grid.Rows[0]["countClients"].Value, grid.Rows[0]["countUsers"].Value });
				Assert.Equal((new System.IO.FileInfo(file).Length + 8191) / 8192 * 8, Convert.ToInt64(grid.Rows[0]["dbSize"].Value));
				Assert.True(agent.IsLogined);
			});
		}

		/// <summary>
		/// The licence pages show the unlicensed state (the licence stand-in refuses every licence):
		/// the server licence page its installation code, the company licences page no licence and
		/// no licence key; a new company licence is refused by the licence service (a message box)
		/// and none is listed.
		/// </summary>
		[Fact]
		public void LicencePagesShowTheUnlicensedState()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
				Assert.Empty(Answer(() => panel.Select("license")));
				Assert.Contains(TzLicenseServer.LicenseInstance.InstallCode, Find<Control>(form, "licenseControl").Controls.OfType<TextBox>().Single().Text);
				Assert.Empty(Answer(() => panel.Select("licenses")));
				global::PelriDor.TzGrid grid = Find<global::PelriDor.TzGrid>(form, "grid_CompanyLicense");
				Assert.Empty(grid.Rows);
				Assert.Equal("", Find<TextBox>(form, "tb_licenseKey").Text);
				var texts = Answer(() => Find<Button>(form, "btn_NewCompanyLicense").PerformClick(), dialog =>
				{
					dialog.Controls.OfType<TextBox>().Single().Text = "Acme";
					dialog.AcceptButton.PerformClick();
				});
				Assert.Contains(global::ObbenixLicenseLib.LicenseService.RefusedMessage, Assert.Single(texts));
				Assert.Empty(grid.Rows);
			});
		}

		/// <summary>
		/// The users page opens TelbeNix's users dialog (TzFormUsers) on a double-click: a new group takes
		/// the administrators' rights less the administration's (TzFormRights), a new user of it
		/// logs in with those rights (the administrators' reset of a password refused); then the user
		/// and the group are deleted there.
		/// </summary>
		[Fact]
		public void UsersPageCreatesAGroupWithRightsAndAUserThatLogsInThenDeletesThem()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
				Assert.Empty(Answer(() => panel.Select("users")));
				DataGridView users = Find<DataGridView>(Find<Control>(form, "users"), "");
				Assert.Empty(Answer(() => DoubleClick(users), NewGroupAndUser));
				Assert.Contains("clerk", Find<global::PelriDor.TzGrid>(Find<Control>(form, "users"), "").Rows.Select(r => r["Login"].Value));
				global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager.Address = agent.ServerAddress;
				using (var clerk = new global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager { LoginName = "clerk" })
				{
					clerk.Settings.Password = "pw";
					Assert.True(clerk.Login(null, true), clerk.LoginMsg);
					var reset = new TzQuery(TzCommand.ChangeUserAccountPassword);
					reset.DS.Tables.Add("UserAccount").Columns.AddRange(new[] { new System.Data.DataColumn("login"), new System.Data.DataColumn("newPassword"), new System.Data.DataColumn("verifyPassword") });
					reset.DS.Tables[0].Rows.Add("admin", "x", "x");
					using (TzQuery answer = clerk.ProcessQuery(reset, false))
						Assert.Equal(TzCommandError.tzNoAccessToClient, answer.Result);
				}
				Assert.Empty(Answer(() => DoubleClick(users), dialog =>
				{
					ComboBox list = Find<ComboBox>(dialog, "cb_Users");
					list.SelectedIndex = list.FindStringExact("clerk");
					Find<Button>(dialog, "btn_DeleteUser").PerformClick();
					Find<TabControl>(dialog, "tabs_Control").SelectedIndex = 1;
					list = Find<ComboBox>(dialog, "cb_Groups");
					list.SelectedIndex = list.FindStringExact("Clerks");
					Find<Button>(dialog, "btn_DeleteGroup").PerformClick();
					dialog.Close();
				}));
				var master = new TzSQLHelper(null);
				Assert.DoesNotContain(master.UserAccounts, u => u.login == "clerk");
				Assert.DoesNotContain(master.UserGroups, g => g.name == "Clerks");
			});
		}

		/// <summary>
		/// An existing group and user changed on the users page, in a dialog opened again: the
		/// rights of Clerks (the administration's given back) and the group applied, then its user
		/// clerk (who has the client) moved to the administrators and admin, of the server's start,
		/// to Power User (a group the client database lacks), each applied; the master database
		/// keeps them. A user changed by a login too; the check of the client database
		/// (CheckForDatabase) syncs them into it, which stays in use: clerk lists the client.
		/// </summary>
		[Fact]
		public void AChangedGroupIsSyncedIntoTheClientDatabase()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				Assert.Empty(Answer(() => ((TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0]).Select("users")));
				DataGridView users = Find<DataGridView>(Find<Control>(form, "users"), "");
				Assert.Empty(Answer(() => DoubleClick(users), NewGroupAndUser));
				Assert.Empty(Answer(() => DoubleClick(users), dialog =>
				{
					if (dialog is TzFormUsers)
					{
						Find<TabControl>(dialog, "tabs_Control").SelectedIndex = 1;
						ComboBox groups = Find<ComboBox>(dialog, "cb_Groups");
						groups.SelectedIndex = groups.FindStringExact("Clerks");
						Find<Button>(dialog, "btn_GroupRights").PerformClick();
						Find<Button>(dialog, "btn_Apply").PerformClick();
						Find<TabControl>(dialog, "tabs_Control").SelectedIndex = 0;
						ComboBox list = Find<ComboBox>(dialog, "cb_Users");
						groups = Find<ComboBox>(dialog, "cb_UserGroups");
						foreach (var move in new[] { new[] { "clerk", "Administrator" }, new[] { "admin", "Power User" } })
						{
							list.SelectedIndex = list.FindStringExact(move[0]);
							groups.SelectedIndex = groups.FindStringExact(move[1]);
							Find<Button>(dialog, "btn_Apply").PerformClick();
						}
					}
					else if (dialog is TzFormRights)
					{
						TreeView rights = Find<TreeView>(dialog, "tv_Rights");
						rights.SelectedNode = Nodes(rights.Nodes[0].Nodes).First(n => n.Tag is TzSarInfo && ((TzSarInfo)n.Tag).area == TzAccessArea.Admin);
						Find<CheckBox>(dialog, "chb_Select").Checked = true;
						Find<Button>(dialog, "btn_Finish").PerformClick();
					}
					dialog.Close();
				}));
				string sar;
				using (var master = MasterDBContext.Create())
				{
					UserGroup clerks = master.UserGroup.Find("Clerks");
					Assert.True(new SaR(clerks.sar).Access(TzAccessArea.Admin, TzAccessMethod.Read), clerks.sar);
					sar = clerks.sar;
					Assert.Equal(new[] { "Power User", "Administrator" }, new[] { master.UserAccount.Find("admin").userGroupName, master.UserAccount.Find("clerk").userGroupName });
				}
				// A login changes the user in the master database too.
				global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager.Address = agent.ServerAddress;
				using (var admin = new global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager { LoginName = "admin" })
				{
					admin.Settings.Password = "pass";
					Assert.True(admin.Login(null, true), admin.LoginMsg);
				}
				string message = null;
				TzCommandError result = TzCommandError.Unknown;
				Answer(() => result = agent.CheckDB(form, new ObbenixDB(db, false, false), out message, true));
				Assert.True(result == TzCommandError.OK, result + ": " + message);
				using (var clerk = new global::Obbenix.Tests.JalraRex.TzServerSessionTests.Manager { LoginName = "clerk" })
				{
					clerk.Settings.Password = "pw";
					Assert.True(clerk.Login(null, true), clerk.LoginMsg);
					using (TzQuery answer = clerk.ProcessQuery(new TzQuery(TzCommand.GetClientList) { Empty = true }, false))
						Assert.Equal(new object[] { "Demo" }, answer.DS.Tables["Client"].Rows.Cast<System.Data.DataRow>().Select(r => r["Name"]));
				}
				Assert.Equal(sar, global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT Sar FROM UserGroup WHERE Name = 'Clerks'"));
				foreach (var moved in new[] { new[] { "admin", "Power User" }, new[] { "clerk", "Administrator" } })
					Assert.Equal(moved[1], global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT g.Name FROM UserAccount u JOIN UserGroup g ON g.UserGroupID = u.UserGroupFID WHERE u.Login = '" + moved[0] + "'"));
			});
		}

		/// <summary>
		/// The XML backup page backs the client up into a file of its backup folder (XMLBackup: the
		/// file the server writes and sends; by default the folder Backup of the data folder, in a
		/// dated folder); the restore page lists that file and restores the client from it
		/// (XMLRestore) with its fiscal year (and its user's row of it), VAT period and defaults, its
		/// chart and its party's contact person, its invoices open and paid, its payments, payment order,
		/// bank account and postings (Books.Ledger, Books.AssertLedger). The database holds a second client with its own chart (NewClient); the
		/// restore leaves no rows of the old client (each table holds as many rows as before).
		/// </summary>
		[Fact]
		public void XmlBackupOfAClientToAFileAndItsRestore()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				string folder = System.IO.Path.Combine(TzTypesSettings.GetAppDataDirectory(), "Backup");
				try
				{
					using (var manager = StandInDatabase.LogInWithChosenClient<StandInDatabase.RestClient>(server, "admin", "pass"))
					{
						global::Obbenix.Tests.Receivables.Books.Seed(manager, db);
						global::Obbenix.Tests.Receivables.Books.NewClient(server, manager, db);
						var party = new FenvaVikAPI.Party { Name = "Beispiel GmbH" };
						party.Person.LastName = "Muster";
						Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
						global::Obbenix.Tests.Receivables.Books.Ledger(manager, db, 2027);
					}
					var tables = new System.Data.DataTable();
					new System.Data.SqlClient.SqlDataAdapter("SELECT name FROM sys.tables", new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, UserID = db.Login, Password = db.Password, Pooling = false }.ToString()).Fill(tables);
					Func<string[]> counts = () => tables.Rows.Cast<System.Data.DataRow>().Select(t => t[0] + " " + global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT COUNT(*) FROM [" + t[0] + "]")).ToArray();
					string[] before = counts();
					TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
					Assert.Empty(Answer(() => panel.Select("xml_Backup")));
					TzXMLWizardControl backup = Find<TzXMLWizardControl>(form, "xml_Backup");
					CheckedListBox clients = Find<CheckedListBox>(backup, "");
					clients.SetItemChecked(clients.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Neu AG"), true);
					Assert.Empty(Answer(() => Find<Button>(backup, "").PerformClick()));
					string file = Assert.Single(System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories));
					Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(file)));
					Assert.Contains("<Client", System.IO.File.ReadAllText(file));
					Assert.Empty(Answer(() => panel.Select("xml_Restore")));
					TzXMLWizardControl restore = Find<TzXMLWizardControl>(form, "xml_Restore");
					CheckedListBox files = Find<CheckedListBox>(restore, "");
					Assert.Equal(new[] { file }, files.Items.Cast<object>().Select(i => i.ToString()));
					files.SetItemChecked(0, true);
					Assert.Empty(Answer(() => Find<Button>(restore, "").PerformClick()));
					Assert.Equal(TzXMLWizardAction.Process.GetEnumText() + " 1", Find<Label>(restore, "").Text);
					Assert.Equal("2027", global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT f.Name FROM Client c JOIN FiscalYear f ON f.ClientFID = c.ClientID WHERE c.Name = 'Neu AG'"));
					Assert.Equal(2, Convert.ToInt32(global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT COUNT(*) FROM Client c JOIN VATPeriod v ON v.ClientFID = c.ClientID JOIN IsDefault d ON d.ClientFID = c.ClientID")));
					Assert.Equal(7, Convert.ToInt32(global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT COUNT(*) FROM Account a JOIN COATreeView t ON t.COATreeViewID = a.COATreeViewFID JOIN COA k ON k.COAID = t.CoaFID JOIN Client c ON c.ClientID = k.ClientFID WHERE c.Name = 'Neu AG'")));
					Assert.Equal("Muster", global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT p.lastName FROM Person p JOIN Party y ON y.PartyID = p.PartyFID JOIN Client c ON c.ClientID = y.ClientFID WHERE c.Name = 'Neu AG' AND y.Name = 'Beispiel GmbH'"));
					Assert.Equal("admin", global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT a.Login FROM UserFiscalYear u JOIN UserAccount a ON a.UserID = u.UserFID JOIN FiscalYear f ON f.FiscalYearID = u.FiscalYearID JOIN Client c ON c.ClientID = f.ClientFID WHERE c.Name = 'Neu AG'"));
					Assert.Empty(counts().Except(before));
					using (var manager = StandInDatabase.LogInWithChosenClient<StandInDatabase.RestClient>(server, "admin", "pass"))
						global::Obbenix.Tests.Receivables.Books.AssertLedger(server, manager, db, "Neu AG");
				}
				finally
				{
					if (System.IO.Directory.Exists(folder))
						System.IO.Directory.Delete(folder, true);
				}
			});
		}

		/// <summary>
		/// The database backup page backs the client database up through SMO into a file of the SQL
		/// Server's backup folder (DBBackupBatch) and shows it; the restore page restores the
		/// database from that file (DBRestore, the file chosen in its dialog): a change made since is gone.
		/// </summary>
		[Fact]
		public void DatabaseBackupIntoAFileAndItsRestore()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
				Assert.Empty(Answer(() => panel.Select("db_Backup")));
				TzBackupDBControl backup = Find<TzBackupDBControl>(form, "db_Backup");
				// The server's and the database's check boxes, as the grids take them.
				Field<global::PelriDor.TzGrid>(backup, "gridServers").Rows.Single(r => Equals(r["server"].Value, db.Instance))["check"].Value = true;
				typeof(TzSqlServerDBControl).GetMethod("FillDatabases", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(backup, new object[] { true });
				global::PelriDor.TzGrid databases = Field<global::PelriDor.TzGrid>(backup, "gridDatabases");
				databases.Rows.Single()["check"].Value = true;
				Assert.Empty(Answer(() => backup.btn_Backup.PerformClick()));
				Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return backup.btn_Backup.Enabled; }, TimeSpan.FromSeconds(30)));
				Assert.Equal("OK", databases.Rows.Single()["state"].Value);
				string file = (string)databases.Rows.Single()["backup"].Value;
				Assert.True(System.IO.File.Exists(file), file);
				global::Obbenix.Tests.Receivables.Books.Run(db, "UPDATE Client SET Name = 'Changed'");
				Assert.Empty(Answer(() => panel.Select("db_Restore")));
				TzRestoreDBControl restore = Find<TzRestoreDBControl>(form, "db_Restore");
				global::PelriDor.TzGrid restoreDatabases = Field<global::PelriDor.TzGrid>(restore, "gridDatabases");
				restoreDatabases.SelectedRow = restoreDatabases.Rows.Single();
				Assert.Empty(Answer(() => Field<Button>(restore, "btn_Restore").PerformClick(), dialog =>
				{
					// The file's folder first, as Mono's dialog starts in the folder it last showed, which may be gone.
					ComboBox name = Descendants(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
					name.Text = System.IO.Path.GetDirectoryName(file);
					dialog.AcceptButton.PerformClick();
					name.Text = file;
					dialog.AcceptButton.PerformClick();
				}));
				Assert.Equal("Demo", global::Obbenix.Tests.Receivables.Books.Scalar(db, "SELECT Name FROM Client"));
			});
		}

		/// <summary>
		/// The automation page creates a task (its add menu's backup of the database settings, the
		/// task dialog: the backup file), lists it and runs it (the task's run button): the server's
		/// automation manager executes it, writes the file and sends the tasks back with the result;
		/// the page's log lists the run. Then a report task of client Demo (add menu's Report): the task
		/// dialog lists the report languages of the database and the report collections of the client
		/// chosen in it (the common one and Demo's own); the task made with the common collection and
		/// the client's local archive as storage runs from the page and stores the reports' CSV there.
		/// </summary>
		[Fact]
		public void AutomationPageCreatesATaskAndRunsIt()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dbsettings-" + Guid.NewGuid().ToString("N") + ".xml");
				string archive = TzServer.Settings.Current.ArchivePath;
				TzServer.Settings.Current.ArchivePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));
				try
				{
					TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
					Assert.Empty(Answer(() => panel.Select("automation")));
					Control page = Find<Control>(form, "AutomationControl");
					Assert.Empty(Answer(() => Field<ToolStripItem>(page, "backupDBSettingsToolStripMenuItem").PerformClick(), dialog =>
					{
						Find<TextBox>(dialog, "tb_Path").Text = file;
						Accept(dialog, Find<Button>(dialog, "btn_OK"));
					}));
					global::PelriDor.TzGrid grid = Field<global::PelriDor.TzGrid>(page, "tasksGrid");
					Func<string, global::RenvaVex.AutomationTask> task = name => grid.Rows.Select(r => r.Tag as global::RenvaVex.AutomationTask).SingleOrDefault(t => t != null && t.Name == name);
					Func<string, bool> run = name =>
					{
						Assert.Equal(DateTime.MinValue, task(name).LastExecution);
						Assert.Empty(Answer(() => typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find<DataGridView>(grid, ""),
							new object[] { new DataGridViewCellEventArgs(0, grid.Rows.Select(r => r.Tag).ToList().IndexOf(task(name))) })));
						Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return task(name).LastExecution != DateTime.MinValue && !task(name).IsExecuting; }, TimeSpan.FromSeconds(30)));
						return task(name).IsLastSuccessfull;
					};
					Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return grid.Rows.Count == 1; }, TimeSpan.FromSeconds(20)));
					string backup = ((global::RenvaVex.AutomationTask)grid.Rows.Single().Tag).Name;
					Assert.True(run(backup), task(backup).LastError);
					Assert.Contains(db.Database, System.IO.File.ReadAllText(file));
					// The Log tab lists the task's run (GetLog: the runs of the tasks the session sees).
					Field<TabControl>(page, "tabControl").SelectedTab = Field<TabPage>(page, "pageLog");
					global::PelriDor.TzGrid log = Find<global::PelriDor.TzGrid>(Field<TabPage>(page, "pageLog"), "");
					Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return log.Rows.Any(r => Equals(r["name"].Value, backup)); }, TimeSpan.FromSeconds(20)));

					global::Obbenix.Tests.JalraRex.ReportTests.SeedLedgerAndReport(db);
					ArchiveStorage(db);
					global::Obbenix.Tests.JalraRex.ReportTests.Exec(db, "INSERT INTO ReportCollection (ClientFID, name, generalCaption, repLanguageFID) VALUES (1, 'Year end', 'Demo''s year end', -1)");
					string[] languages = null, jobs = null;
					Assert.Empty(Answer(() => Field<ToolStripItem>(page, "reportToolStripMenuItem").PerformClick(), dialog =>
					{
						ToolStripComboBox clients = Field<ToolStripComboBox>(dialog, "cmb_Clients");
						clients.SelectedItem = clients.Items.Cast<FenvaVikAPI.Client>().Single(c => c.Name == "Demo");
						global::RenvaVex.PrintReportSetup setup = Find<global::RenvaVex.PrintReportSetup>(dialog, "");
						languages = Field<ToolStripComboBox>(setup, "cmb_repLang").Items.Cast<object>().Select(l => l.ToString()).ToArray();
						global::PelriDor.TzButtonFixedEdit job = Field<global::PelriDor.TzButtonFixedEdit>(setup, "be_ReporJob");
						jobs = job.Items.Select(r => (string)r["name"].Value).ToArray();
						job.SelectedItem = job.Items.Single(r => Equals(r["name"].Value, "Month end"));
						Find<ComboBox>(setup, "cmb_Storage").SelectedIndex = 0;
						ComboBox export = Field<ComboBox>(setup, "cmb_ExportTo");
						export.SelectedItem = export.Items.Cast<TzFormReportExport.LLExportExtItem>().Single(i => i.target == combit.ListLabel21.LlExportTarget.Csv);
						Field<TextBox>(setup, "tb_ReportName").Text = "Month end";
						Find<TextBox>(dialog, "tb_Name").Text = "Month end";
						Accept(dialog, Find<Button>(dialog, "btn_OK"));
					}));
					Assert.Equal(new[] { "None", "English" }, languages);
					Assert.Equal(new[] { "Month end", "Year end" }, jobs);
					Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return task("Month end") != null; }, TimeSpan.FromSeconds(20)));
					Assert.True(run("Month end"), task("Month end").LastError);
					string stored = Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(TzServer.Settings.Current.ArchivePath, "Demo", "Reports"), "Month end.zip", System.IO.SearchOption.AllDirectories));
					string csv = TzUtils.UnZipFile(stored, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(stored), "unzipped"), false);
					Assert.Contains(System.IO.File.ReadAllLines(csv), line => line.Contains("Bank") && line.Contains("1234"));
				}
				finally
				{
					System.IO.File.Delete(file);
					if (System.IO.Directory.Exists(TzServer.Settings.Current.ArchivePath))
						System.IO.Directory.Delete(TzServer.Settings.Current.ArchivePath, true);
					TzServer.Settings.Current.ArchivePath = archive;
				}
			});
		}

		/// <summary>
		/// The client's DMS profile (its config, as the profile wizard saves it) with a report storage
		/// in the local document archive, which it gives.
		/// </summary>
		private static IDMSReportFileSettings ArchiveStorage(ObbenixDB clientDB)
		{
			var profile = new ObbenixDMSSettings();
			IDMSReportFileSettings storage = profile.CreateReportSettings();
			profile.ReportSettings.Add(storage);
			var dms = new DMSManager(null);
			dms.Activate(DMSType.Obbenix, profile);
			string config = "<ObbenixConfig><PelvaTor.TzClientConfig><DMSManagerSettings value=\"" + System.Security.SecurityElement.Escape(dms.GetDMSManagerSettings()) + "\" /></PelvaTor.TzClientConfig></ObbenixConfig>";
			byte[] blob = TzUtils.ZipWithNames((int)TzTypesSettings.CompressionLevel, new System.Collections.Generic.Dictionary<string, byte[]> { { "DATA", System.Text.Encoding.UTF8.GetBytes(config) } });
			global::Obbenix.Tests.JalraRex.ReportTests.Exec(clientDB, "UPDATE Client SET Config = @p0, ClientConfig = @p1; UPDATE UserClient SET PermBookFI = 1", blob, (int)DMSType.Obbenix);
			return storage;
		}

		/// <summary>
		/// The users dialog's part of the users page tests: a new group Clerks with the
		/// administrators' rights less the administration's, a user clerk (password pw) of it with
		/// every client.
		/// </summary>
		private static void NewGroupAndUser(Form dialog)
		{
			if (dialog is TzFormUsers)
			{
				Find<TabControl>(dialog, "tabs_Control").SelectedIndex = 1;
				Find<Button>(dialog, "btn_NewGroup").PerformClick();
				Assert.Equal("Clerks", Find<ComboBox>(dialog, "cb_Groups").Text);
				Find<Button>(dialog, "btn_GroupRights").PerformClick();
				Find<TabControl>(dialog, "tabs_Control").SelectedIndex = 0;
				Find<Button>(dialog, "btn_NewUser").PerformClick();
				Assert.Equal("clerk", Find<ComboBox>(dialog, "cb_Users").Text);
				Find<CheckBox>(dialog, "chb_ClientsAll").Checked = true;
				dialog.Close();
			}
			else if (dialog is TzUserGroupForm)
			{
				Find<TextBox>(dialog, "tb_Name").Text = "Clerks";
				Accept(dialog, dialog.AcceptButton);
			}
			else if (dialog is TzFormRights)
			{
				TreeView rights = Find<TreeView>(dialog, "tv_Rights");
				rights.SelectedNode = Nodes(rights.Nodes[0].Nodes).First(n => n.Tag is TzSarInfo && ((TzSarInfo)n.Tag).area == TzAccessArea.Admin);
				Find<CheckBox>(dialog, "chb_Select").Checked = false;
				Find<Button>(dialog, "btn_Finish").PerformClick();
			}
			else if (dialog is TzUserAccountForm)
			{
				Find<TextBox>(dialog, "tb_Login").Text = "clerk";
				Find<TextBox>(dialog, "tb_Name").Text = "Clerk";
				Find<TextBox>(dialog, "tb_Password").Text = "pw";
				Find<TextBox>(dialog, "tb_Verify").Text = "pw";
				Find<ComboBox>(dialog, "cb_Groups").SelectedIndex = Find<ComboBox>(dialog, "cb_Groups").FindStringExact("Clerks");
				Find<ComboBox>(dialog, "cb_Languages").SelectedIndex = 0;
				Accept(dialog, Find<Button>(dialog, "btn_OK"));
			}
			else
				dialog.Close();
		}

		private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));
		}

		/// <summary>Clicks the dialog's button, which closes it.</summary>
		private static void Accept(Form dialog, IButtonControl button)
		{
			Assert.True(((Control)button).Enabled, dialog.Text);
			button.PerformClick();
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
		}

		private static void DoubleClick(DataGridView view)
		{
			typeof(DataGridView).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { EventArgs.Empty });
		}

		private static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		/// <summary>
		/// The agent, logged in to the running server with a client database
		/// (StandInDatabase.WithClientServer), its window opened from the tray menu, driven in the
		/// agent's message loop as the program runs it. The system password is put back after.
		/// </summary>
		private static void WithAgentWindow(Action<TzServerAgent, TzFormMain, TzServer, ObbenixDB> drive)
		{
			ObbenixInstance instance = TzServer.Settings.Current;
			string sysPassword = instance.SysPassword, sysPassHash = instance.SysPassHash;
			byte[] salt = instance.Salt;
			StandInDatabase.WithClientServer("admin", "pass", false, "Demo", (server, db) =>
			{
				// The settings files the agent and the server save (the pass key, the system password) are put back.
				string[] files = { TzTypesSettings.ObbenixAgentSettingsXML, System.IO.Path.Combine(TzTypesSettings.GetAppDataDirectory(), "FenvaVikSettings.xml"), TzTypesSettings.ObbenixXMLWizardSettingsXML, TzTypesSettings.TasksPath };
				string[] saved = files.Select(f => System.IO.File.Exists(f) ? System.IO.File.ReadAllText(f) : null).ToArray();
				try
				{
					using (TzServerAgent agent = new TzServerAgent())
					{
						agent.ServerAddress = "127.0.0.1:" + instance.ServerPort;
						RunLoop(agent, () =>
						{
							agent.Start(false);
							Assert.True(agent.IsLogined, agent.LoginMsg);
							Click(agent, "mi_ShowWindow", () => Application.OpenForms.OfType<TzFormMain>().Any());
							using (TzFormMain form = Application.OpenForms.OfType<TzFormMain>().Single())
								drive(agent, form, server, db);
						});
					}
				}
				finally
				{
					instance.SysPassword = sysPassword;
					instance.SysPassHash = sysPassHash;
					instance.Salt = salt;
					for (int i = 0; i < files.Length; i++)
						if (saved[i] == null)
							System.IO.File.Delete(files[i]);
						else
							System.IO.File.WriteAllText(files[i], saved[i]);
				}
			});
		}

		/// <summary>Runs the agent's message loop (Application.Run, as the program) while drive runs in it.</summary>
		private static void RunLoop(ApplicationContext agent, Action drive)
		{
			Exception failure = null;
			EventHandler idle = null;
			idle = (sender, e) =>
			{
				Application.Idle -= idle;
				try
				{
					drive();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
				// Mono posts the loop's end to its context's main form, else to the thread that first
				// had windows, which may be another test's (the add-in's manager thread): a main form
				// of this thread ends this loop.
				Form end = new Form();
				end.Handle.ToString();
				agent.MainForm = end;
				Application.ExitThread();
			};
			Application.Idle += idle;
			Application.Run(agent);
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (name == "" ? Descendants(parent) : parent.Controls.Find(name, true)).OfType<T>().Single();
		}

		private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
		}

		/// <summary>
		/// Runs action, closing the message boxes it shows (returned: their texts; with press, by
		/// that button where a box has it) and handing its other dialogs to dialog.
		/// </summary>
		internal static System.Collections.Generic.List<string> Answer(Action action, Action<Form> dialog = null, string press = null)
		{
			var handled = new System.Collections.Generic.Dictionary<Form, DateTime>();
			var texts = new System.Collections.Generic.List<string>();
			Exception failure = null;
			using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					foreach (Form box in Application.OpenForms.OfType<Form>().Where(f => f.Modal && f.GetType().Name == "MessageBoxForm").ToList())
					{
						texts.Add(string.Join(" ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))));
						Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text == press);
						if (button != null)
							button.PerformClick();
						else
							box.Close();
					}
					// A dialog its handling left open fails the test (closed, so that the test ends).
					foreach (Form form in handled.Where(h => h.Value < DateTime.Now.AddMinutes(-2) && h.Key.Visible).Select(h => h.Key).ToList())
					{
						failure = failure ?? new TimeoutException(form.Text + " is still open; messages: " + string.Join("; ", texts));
						handled[form] = DateTime.MaxValue;
						form.Close();
					}
					// Posted, so that the dialogs the handling opens are handled in their own loops.
					foreach (Form form in Application.OpenForms.OfType<Form>().Where(f => f.Modal && f.GetType().Name != "MessageBoxForm" && !handled.ContainsKey(f)).ToList())
					{
						handled[form] = DateTime.Now;
						form.BeginInvoke((Action)(() =>
						{
							try
							{
								dialog(form);
							}
							catch (Exception ex)
							{
								failure = failure ?? ex;
								form.Close();
							}
						}));
					}
				};
				timer.Start();
				action();
			}
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
			return texts;
		}

		private static ushort FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return (ushort)port;
		}

		/// <summary>Clicks the tray menu item and pumps messages until done holds.</summary>
		private static void Click(TzServerAgent agent, string item, Func<bool> done)
		{
			((ToolStripItem)typeof(TzServerAgent).GetField(item, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(agent)).PerformClick();
			Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return done(); }, TimeSpan.FromSeconds(20)), item);
		}
	}
}
