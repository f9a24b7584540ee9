using System.Data;
using System.Windows.Forms;

using FenvaVikAPI;
using IxtaVik;
using PelriDor;

namespace TelbeNix.UserManagement
{
	/// <summary>
	/// A read-only grid of one table of a server query's answer, refreshed by RefreshData.
	/// </summary>
	public abstract class TzQueryListControl : UserControl
	{
		protected readonly TzGrid grid = new TzGrid();
		protected TzBaseClientManager manager;

		protected TzQueryListControl()
		{
			grid.Dock = DockStyle.Fill;
			grid.ReadOnly = true;
			Controls.Add(grid);
		}

		protected abstract TzCommand Command { get; }

		protected abstract string TableName { get; }

		public void RefreshData(TzBaseClientManager manager)
		{
			this.manager = manager;
			using (TzQuery cmd = new TzQuery(this, Command))
			using (TzQuery qry = manager.ProcessQuery(cmd))
			{
				if (qry.Result != TzCommandError.None)
				{
					qry.ShowMessage(this);
					return;
				}
				Fill(grid, qry.DS.Tables[TableName], Include);
			}
		}

		/// <summary>Shows the rows of the table (those include accepts) in the grid, a column per table column.</summary>
		public static void Fill(TzGrid grid, DataTable table, System.Func<DataRow, bool> include = null)
		{
			grid.BeginUpdate();
			grid.ClearRows();
			if (table != null)
			{
				foreach (DataColumn column in table.Columns)
				{
					if (grid.Columns[column.ColumnName] != null) continue;
					TzColumn c = new TzColumn(column.ColumnName, column.ColumnName);
					c.AllowEdit = false;
					grid.Columns.Add(c);
				}
				foreach (DataRow dataRow in table.Rows)
				{
					if (include != null && !include(dataRow)) continue;
					TzRow row = grid.NewRow();
					row.Tag = dataRow;
					foreach (DataColumn column in table.Columns)
						row[column.ColumnName].Value = dataRow.IsNull(column) ? null : dataRow[column];
					grid.Rows.Add(row);
				}
			}
			grid.EndUpdate();
		}

		protected virtual bool Include(DataRow row)
		{
			return true;
		}
	}

	/// <summary>
	/// The user accounts of the server; a double-click opens the users dialog (TzFormUsers) on the
	/// user, as the licence list opens a licence's dialog, and the list is read again after it.
	/// </summary>
	public class UserListControl : TzQueryListControl
	{
		public UserListControl()
		{
			grid.MouseDoubleClicked += (sender, e) => ShowUsers();
		}

		/// <summary>The tab the users dialog opens on (0 users, 1 groups).</summary>
		protected virtual int Tab { get { return 0; } }

		protected override TzCommand Command { get { return TzCommand.CreateDialogUsersData; } }
		protected override string TableName { get { return "UserAccount"; } }

		/// <summary>Shows the users dialog on its tab, on the selected user.</summary>
		private void ShowUsers()
		{
			UserAccount user = null;
			if (Tab == 0 && grid.SelectedRow != null)
			{
				user = new UserAccount();
				user.Import((DataRow)grid.SelectedRow.Tag);
			}
			using (TzFormUsers form = new TzFormUsers())
			{
				form.FillData(manager, user);
				((TabControl)form.Controls.Find("tabs_Control", true)[0]).SelectedIndex = Tab;
				form.ShowDialog(FindForm());
			}
			RefreshData(manager);
		}
	}

	/// <summary>The user groups of the server; a double-click opens the users dialog on its groups.</summary>
	public class UserGroupsListControl : UserListControl
	{
		protected override int Tab { get { return 1; } }
		protected override string TableName { get { return "UserGroup"; } }
	}

	/// <summary>The clients (companies) the login may see.</summary>
	public class ClientListControl : TzQueryListControl
	{
		protected override TzCommand Command { get { return TzCommand.GetClientList; } }
		protected override string TableName { get { return "Client"; } }
	}

	/// <summary>The sessions logged in to the server.</summary>
	public class ActiveConnectionsControl : TzQueryListControl
	{
		protected override TzCommand Command { get { return TzCommand.GetObbenixUsers; } }
		protected override string TableName { get { return "UserAccount"; } }

		protected override bool Include(DataRow row)
		{
			return row.Table.Columns.Contains("IsLogined") && !row.IsNull("IsLogined") && System.Convert.ToBoolean(row["IsLogined"]);
		}
	}
}
