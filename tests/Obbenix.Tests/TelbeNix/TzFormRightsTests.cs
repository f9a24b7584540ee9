using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxtaVik;
using PelriDor;
using Xunit;

namespace Obbenix.Tests.TelbeNix
{
	/// <summary>Answers every query with OK and keeps the commands and tables it was sent.</summary>
	internal class RecordingQueryManager : IQueryManager
	{
		public readonly List<Tuple<TzCommand, DataSet>> Sent = new List<Tuple<TzCommand, DataSet>>();
		public Func<TzQuery, TzQuery> Answer = q => new TzQuery { Result = TzCommandError.OK };
		public string BackupPath { get; set; }
		public string LoginName { get { return "test"; } }
		public string ServerAddress { get { return "127.0.0.1"; } }
		public string ServerInstance { get { return ""; } }
		public string ClientName { get { return ""; } }
		public event QueryEventHandler SystemQueryProcessed { add { } remove { } }

		public TzQuery ProcessQuery(TzQuery readQuery)
		{
			Sent.Add(Tuple.Create(readQuery.Cmd, readQuery.DS.Copy()));
			return Answer(readQuery);
		}

		public TzQuery ProcessQuery(TzQuery readQuery, bool withEvents, NullEventHandler handler) { return ProcessQuery(readQuery); }
		public TzCommandError Query(TzQuery sendQuery) { return ProcessQuery(sendQuery).Result; }
		public void SendQueryAsync(ISynchronizeInvoke context, TzQuery readQuery, Action<TzQuery> callback, bool unregister, bool withDelay, bool withInvoke) { callback(ProcessQuery(readQuery)); }
	}

	public class TzFormRightsTests
	{
		private static TreeNode Find(TreeNodeCollection nodes, Func<TreeNode, bool> match)
		{
			foreach (TreeNode node in nodes)
			{
				TreeNode found = match(node) ? node : Find(node.Nodes, match);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The dialog shows the group's right on an area; taking Select away and finishing sends the
		/// group's rights with that area at none and the others as they were.
		/// </summary>
		[Fact]
		public void RightsDialogShowsAndSavesTheGroupsRights()
		{
			TzDataRow group = new TzDataRow(TzTable.UserGroup);
			group[TzUserGroupFilter.Name].Value = "Accountants";
			group[TzUserGroupFilter.Sar].Value = "A:aaAutomation=511;A:Accounts=1;";
			DataSet ds = new DataSet();
			ds.Tables.Add(group.ExportToDataTable());
			RecordingQueryManager manager = new RecordingQueryManager();
			using (TzFormRights form = new TzFormRights(manager))
			{
				form.FillData(ds);
				form.Show();
				TreeView tree = (TreeView)form.Controls.Find("tv_Rights", true)[0];
				tree.SelectedNode = Find(tree.Nodes, n => n.Tag is TzSarInfo && ((TzSarInfo)n.Tag).area == TzAccessArea.aaAutomation);
				TzCheckBox select = (TzCheckBox)form.Controls.Find("chb_Select", true)[0];
				TzCheckBox delete = (TzCheckBox)form.Controls.Find("chb_Delete", true)[0];
				Assert.True(select.Checked && delete.Checked);
				select.Checked = false;
				Assert.False(delete.Checked);
				((TzButton)form.Controls.Find("btn_Finish", true)[0]).PerformClick();
			}
			Assert.Equal(TzCommand.Rights, manager.Sent.Single().Item1);
			SaR sent = new SaR(new TzDataTable(TzTable.UserGroup, manager.Sent[0].Item2).Rows[0][TzUserGroupFilter.Sar].StringValue);
			Assert.Equal((TzAccessMethod.None, TzAccessMethod.Select), (sent[TzAccessArea.aaAutomation].access, sent[TzAccessArea.Accounts].access));
		}
	}
}
