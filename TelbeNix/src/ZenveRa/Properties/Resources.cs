using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxtaVik;

namespace ZenveRa.Properties
{
	/// <summary>
	/// The scripts TzSQLManager runs. The schema script is the server's schema scripts
	/// (JalraRex.Resources.SQLScripts.VERSION.sql), as its database check runs them.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The T-SQL that creates the tables of an empty database: the schema scripts, oldest first,
		/// the database then at the newest one's version (its check finds it up to date).
		/// </summary>
		internal static string Obbenix
		{
			get
			{
				List<JalraRex.TzScriptFile> scripts = JalraRex.TzServer.GetScriptFiles(null);
				StringBuilder sql = new StringBuilder();
				foreach (JalraRex.TzScriptFile script in scripts)
					sql.AppendLine(script.SqlScript).AppendLine("GO");
				sql.AppendLine(string.Format("UPDATE [DBInfo] SET [dbVersion] = '{0}'", scripts.Last().Version));
				return sql.ToString();
			}
		}
	}
}
