using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
		/// instances page; Stop and Start of the tray menu stop and start the server (bllSetState),
		/// whose ServerStop and ServerStart queries set the agent's state.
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
							Exception failure = null;
							EventHandler drive = null;
							drive = (sender, e) =>
							{
								Application.Idle -= drive;
								try
								{
									Drive(agent, server);
								}
								catch (Exception ex)
								{
									failure = ex;
								}
								Application.ExitThread();
							};
							Application.Idle += drive;
							Application.Run(agent);
							if (failure != null)
								System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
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
			}
			Click(agent, "mi_StopServer", () => !server.IsRunning && agent.State == TzServerState.Stoped);
			Click(agent, "mi_StartServer", () => server.IsRunning && agent.State == TzServerState.Running);
		}

		/// <summary>
		/// The tray's password item opens the system login page: a new password that its
		/// verification doesn't repeat is refused (a message box), then the right one is saved by
		/// the server and the agent keeps its new pass key.
		/// </summary>
		[Fact]
		public void SystemPasswordChangeRefusesAMismatch()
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
		/// The database page lists the instance's database; a database built from the schema script
		/// is added as an existing one (the page's register item) and passes the agent's check
		/// (CheckForDatabase), which the server's entry of it then tells.
		/// </summary>
		[Fact]
		public void DatabasePageListsChecksAndAddsAnExistingDatabase()
		{
			WithAgentWindow((agent, form, server, db) =>
			{
				var builder = new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = "master", UserID = db.Login, Password = db.Password, Pooling = false };
				using (var cn = new System.Data.SqlClient.SqlConnection(builder.ToString()))
				{
					cn.Open();
					new System.Data.SqlClient.SqlCommand("CREATE DATABASE Ledger", cn).ExecuteNonQuery();
					cn.ChangeDatabase("Ledger");
					StandInDatabase.CreateSchema(cn);
				}
				((TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0]).Select("obbenix_database");
				global::PelriDor.TzGrid grid = Find<global::PelriDor.TzGrid>(form, "gridDB");
				Assert.Equal(new object[] { db.Database }, grid.Rows.Select(r => r["database"].Value));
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
					string message = null;
					TzCommandError result = TzCommandError.Unknown;
					Assert.Empty(Answer(() => result = agent.CheckDB(form, new ObbenixDB(ledger, false, false), out message, true)).Where(t => result == TzCommandError.OK));
					Assert.True(result == TzCommandError.OK, result + ": " + message);
					Assert.False(TzServer.Settings.Current.DBSettings.GetDB(ledger.ID).IsCheckNeeded, message);
				}
				finally
				{
					TzServer.Settings.Current.DBSettings.RemoveDB(ledger);
				}
			});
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
				string[] files = { TzTypesSettings.ObbenixAgentSettingsXML, System.IO.Path.Combine(TzTypesSettings.GetAppDataDirectory(), "FenvaVikSettings.xml") };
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
				Application.ExitThread();
			};
			Application.Idle += idle;
			Application.Run(agent);
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return parent.Controls.Find(name, true).OfType<T>().Single();
		}

		/// <summary>
		/// Runs action, closing the message boxes it shows (returned: their texts) and handing its
		/// other dialogs to dialog.
		/// </summary>
		private static System.Collections.Generic.List<string> Answer(Action action, Action<Form> dialog = null)
		{
			var handled = new System.Collections.Generic.HashSet<Form>();
			var texts = new System.Collections.Generic.List<string>();
			using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					foreach (Form box in Application.OpenForms.OfType<Form>().Where(f => f.Modal && f.GetType().Name == "MessageBoxForm").ToList())
					{
						texts.Add(string.Join(" ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))));
						box.Close();
					}
					foreach (Form form in Application.OpenForms.OfType<Form>().Where(f => f.Modal && f.GetType().Name != "MessageBoxForm" && handled.Add(f)).ToList())
						dialog(form);
				};
				timer.Start();
				action();
			}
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
