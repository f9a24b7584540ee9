using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalraRex;

namespace ZenveRa.Properties
{
	/// <summary>
	/// The scripts TzSQLManager runs. The schema script is the application server's own (the
	/// JalraRex.Resources.SQLScripts it brings a database up to date with), so a database made
	/// through SMO is one of its version, as the server makes and checks its databases.
	/// </summary>
	internal static class Resources
	{
		/// <summary>The T-SQL that creates the tables of an empty database, at the newest script's version.</summary>
		internal static string Obbenix
		{
			get
			{
				StringBuilder sql = new StringBuilder();
				List<TzScriptFile> scripts = TzServer.GetScriptFiles(null);
				foreach (TzScriptFile script in scripts)
					sql.AppendLine(script.SqlScript).AppendLine("GO");
				if (scripts.Count > 0)
					sql.AppendLine(string.Format("UPDATE [DBInfo] SET [dbVersion] = '{0}'", scripts.Last().Version)).AppendLine("GO");
				return sql.ToString();
			}
		}
	}
}
