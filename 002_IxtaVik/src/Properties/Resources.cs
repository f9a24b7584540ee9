using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxtaVik;

namespace ZenveRa.Properties
{
	/// <summary>
	/// The scripts TzSQLManager runs. The schema script is made from the data model: one table per
	/// table filter enum, its columns from the fields (the first one the key).
	/// </summary>
	internal static class Resources
	{
		/// <summary>The T-SQL that creates the tables of an empty database.</summary>
		internal static string Obbenix
		{
			get
			{
				StringBuilder sql = new StringBuilder();
				foreach (TzTableInfo table in TzTableProvider.Instance.dictTablesByEnum.Values.Where(t => t.FilterType != null).GroupBy(t => t.TableName).Select(g => g.First()))
				{
					List<string> columns = new List<string>();
					foreach (Enum value in table.FilterPrimary)
					{
						TzField column = (TzField)value;
						string definition = string.Format("[{0}] {1}", column.Name, SqlType(column));
						if (value.Equals(table.PKey))
							definition += column.Type == typeof(int) ? " IDENTITY(1,1) NOT NULL PRIMARY KEY" : " NOT NULL PRIMARY KEY";
						else
							definition += " NULL";
						if (!columns.Any(c => c.StartsWith("[" + column.Name + "]", StringComparison.OrdinalIgnoreCase)))
							columns.Add(definition);
					}
					sql.AppendLine(string.Format("CREATE TABLE [dbo].[{0}] ({1})", table.TableName, string.Join(", ", columns)));
					sql.AppendLine("GO");
				}
				return sql.ToString();
			}
		}

		private static string SqlType(TzField field)
		{
			if (field.Type == typeof(int))
				return "int";
			if (field.Type == typeof(decimal))
				return "decimal(19, 6)";
			if (field.Type == typeof(bool))
				return "bit";
			if (field.Type == typeof(Guid))
				return "uniqueidentifier";
			if (field.Type == typeof(DateTime))
				return "datetime";
			if (field.Type == typeof(byte[]))
				return "varbinary(max)";
			return field.maxSymbols > 0 ? string.Format("nvarchar({0})", field.maxSymbols) : "nvarchar(max)";
		}
	}
}
