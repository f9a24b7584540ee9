using System.Windows.Forms;
using AlmeDex;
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
	}
}
