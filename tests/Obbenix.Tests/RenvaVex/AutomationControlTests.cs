using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using IxtaVik;
using Manager = Obbenix.Tests.IxtaVik.TzBaseClientManagerTests.Manager;
using RenvaVex;
using Xunit;

namespace Obbenix.Tests.RenvaVex
{
	/// <summary>
	/// The scheduler screen against a server on 127.0.0.1 that answers its queries: a backup task is
	/// created from the add menu, set up in the task dialog and saved; the task XML the server gets
	/// reads back with those settings.
	/// </summary>
	public class AutomationControlTests
	{
		[Fact]
		public void BackupTaskFromTheMenuIsSavedAsSettingsXml()
		{
			string savedTask = null;
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Thread server = new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					TzQuery read = new TzQuery();
					while (read.Read(stream))
					{
						TzQuery answer = (TzQuery)read.Clone();
						answer.Result = TzCommandError.None;
						if (read.Cmd == TzCommand.AutomationGetRelatedClients)
						{
							answer.DS.Tables.Add("Client");
							answer.DS.Tables.Add("FiscalYear");
							answer.DS.Tables.Add("DataBase").Columns.Add("name");
							answer.DS.Tables["DataBase"].Rows.Add("Obbenix1");
							answer.DS.Tables["DataBase"].Rows.Add("Obbenix2");
						}
						else if (read.Cmd == TzCommand.AutomationGetTasks)
						{
							answer.DS.Tables.Add("Tasks").Columns.Add("tasks");
							answer.DS.Tables["Tasks"].Rows.Add(AutomationHelper.SaveTasks(new System.Collections.Generic.List<AutomationTask>()));
						}
						else if (read.Cmd == TzCommand.AutomationAddTask)
							savedTask = read.DS.Tables["Tasks"].Rows[0]["task"].ToString();
						answer.Send(stream);
						read = new TzQuery();
					}
				}
			}) { IsBackground = true };
			server.Start();
			Manager.Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

			using (Manager manager = new Manager())
			using (Form host = new Form())
			using (AutomationControl control = new AutomationControl(manager, "tester", false))
			{
				Assert.True(manager.Connect());
				host.Controls.Add(control);
				host.Show();
				control.GetData();

				int step = 0;
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
				timer.Tick += (s, e) =>
				{
					FormTask form = Application.OpenForms.OfType<FormTask>().FirstOrDefault();
					if (form == null)
						return;
					if (step++ == 0)
					{
						((CheckBox)form.Controls.Find("cb_AllDatabases", true)[0]).Checked = false;
						((CheckedListBox)form.Controls.Find("lb_DataBases", true)[0]).SetItemChecked(1, true);
					}
					else
					{
						timer.Stop();
						((Button)form.Controls.Find("btn_OK", true)[0]).PerformClick();
					}
				};
				timer.Start();
				var menu = typeof(AutomationControl).GetField("backupDBToolStripMenuItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				((ToolStripItem)menu.GetValue(control)).PerformClick();

				for (int i = 0; i < 100 && savedTask == null; i++)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
			}
			listener.Stop();

			AutomationTask task = AutomationTask.Deserialize(savedTask);
			DBBackupSettings settings = Assert.IsType<DBBackupSettings>(task.Settings);
			Assert.Equal(("tester", false), (task.UserName, settings.AllDatabases));
			Assert.Equal(new[] { "Obbenix2" }, settings.DataBases);
		}
	}
}
