using System;
using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// How a command is processed: its access right and whether it needs or changes the database.
	/// TzAttributProvider.GetCommandAttribute gives it for a command (Cmd is then set).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzCommandAttribute : Attribute
	{
		public TzCommand Cmd { get; set; }
		/// <summary>The access area checked for the command; -1 for none.</summary>
		public TzAccessArea AccessArea { get; set; }
		public TzAccessMethod AccessMethod { get; set; }
		/// <summary>The command works on the SQL connection of the session.</summary>
		public bool IsSqlConnection { get; set; }
		/// <summary>The command changes data (it locks the database).</summary>
		public bool IsModify { get; set; }
		/// <summary>The right of the command's access area (null when it has none).</summary>
		public TzSarInfo SarInfo
		{
			get { return (int)AccessArea == -1 ? null : SaR.CreateInfo(AccessArea); }
		}

		public TzCommandAttribute()
		{
			AccessArea = (TzAccessArea)(-1);
		}

		public TzCommandAttribute(TzAccessArea accessArea, TzAccessMethod accessMethod, bool isSqlConnection = true, bool isModify = false)
		{
			AccessArea = accessArea;
			AccessMethod = accessMethod;
			IsSqlConnection = isSqlConnection;
			IsModify = isModify;
		}
	}

	/// <summary>
	/// The access check made for the current command.
	/// </summary>
	public class CmdAccessInfo
	{
		public TzGroupAccessArea groupArea;
		public TzSarKind sarKind;
		public TzAccessArea area;
		public TzAccessMethod method;
	}

	/// <summary>
	/// A command a session processes (or processed): what, for whom, when and with which result.
	/// The server sends these to the AlmeDex agent as a table (FromDataTable reads its first row).
	/// </summary>
	/// <summary>The state of a command the server reports.</summary>
	public enum CmdState
	{
		Processing
	}

	public class CmdInfo
	{
		public CmdState state;
		public TzCommand cmd;
		public Guid cmdID;
		public TzCommandError cmdResult;
		public string login;
		public DateTime startTime;
		public DateTime endTime;
		public CmdAccessInfo accessInfo = new CmdAccessInfo();
		public bool accessed;

		public string CommandText
		{
			get { return cmd.GetEnumText(); }
		}

		public void FromDataTable(DataTable table)
		{
			if (table == null || table.Rows.Count == 0)
				return;
			DataRow row = table.Rows[0];
			state = (CmdState)Convert.ToInt32(Field(row, "state", CmdState.Processing));
			cmd = (TzCommand)Convert.ToInt32(Field(row, "cmd", 0));
			object id = Field(row, "cmdID", Guid.Empty);
			cmdID = id is Guid ? (Guid)id : new Guid(id.ToString());
			cmdResult = (TzCommandError)Convert.ToInt32(Field(row, "cmdResult", 0));
			login = Convert.ToString(Field(row, "login", string.Empty));
			startTime = Convert.ToDateTime(Field(row, "startTime", DateTime.MinValue));
			endTime = Convert.ToDateTime(Field(row, "endTime", DateTime.MinValue));
		}

		/// <summary>The command as a table of one row, as FromDataTable reads it.</summary>
		public DataTable ToDataTable()
		{
			DataTable table = new DataTable("CmdInfo");
			table.Columns.Add("state", typeof(int));
			table.Columns.Add("cmd", typeof(int));
			table.Columns.Add("cmdID", typeof(Guid));
			table.Columns.Add("cmdResult", typeof(int));
			table.Columns.Add("login", typeof(string));
			table.Columns.Add("startTime", typeof(DateTime));
			table.Columns.Add("endTime", typeof(DateTime));
			table.Rows.Add((int)state, (int)cmd, cmdID, (int)cmdResult, login, startTime, endTime);
			return table;
		}

		private static object Field(DataRow row, string column, object defaultValue)
		{
			return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column] : defaultValue;
		}
	}
}
