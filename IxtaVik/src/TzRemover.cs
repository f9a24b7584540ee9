using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace IxtaVik
{
	/// <summary>
	/// Deletes rows (by their key) from the database together with what depends on them. A
	/// dependent is a column of another table joined to the key ([TzJoin]); its constraint says
	/// what happens: Auto deletes the dependent rows too, Resolve sets the column back to its
	/// default, Abort stops the removal with DataDependencies (the blocking tables are listed in
	/// the table "Dependencies" of the output). Dependents in the tables given as skipped are left
	/// to the caller.
	/// </summary>
	public class TzRemover
	{
		private readonly DataTable table;
		private readonly List<Enum> skipped;

		/// <summary>Put the removed row's key into the dependency list (default true).</summary>
		public bool ShowTopItem { get; set; }

		public TzRemover(DataTable table, List<Enum> skipped = null)
		{
			this.table = table;
			this.skipped = skipped ?? new List<Enum>();
			ShowTopItem = true;
		}

		public TzRemover(TzDataTable table, List<Enum> skipped = null) : this(table.Export(), skipped)
		{
		}

		/// <summary>
		/// Removes the rows in the session's transaction; checkDependencies false deletes the rows
		/// alone.
		/// </summary>
		public TzCommandError Remove(INetClient client, DataSet output, bool checkDependencies = true)
		{
			TzTableInfo info = table == null ? null : TzTableProvider.Instance.Find(table.TableName);
			SqlTransaction transaction = client.SQLTransaction;
			if (info == null || info.PKey == null || transaction == null)
				return TzCommandError.SQLError;
			string key = TzField.Get(info.PKey).Name;
			if (!table.Columns.Contains(key))
				return TzCommandError.SQLError;
			foreach (DataRow row in table.Rows)
			{
				if (row.RowState == DataRowState.Deleted || row.IsNull(key))
					continue;
				TzCommandError error = RemoveRow(transaction, info, row[key], checkDependencies, output);
				if (error != TzCommandError.OK)
					return error;
			}
			return TzCommandError.OK;
		}

		private TzCommandError RemoveRow(SqlTransaction transaction, TzTableInfo info, object keyValue, bool checkDependencies, DataSet output)
		{
			if (checkDependencies)
			{
				foreach (TzTableInfo other in TzTableProvider.Instance.dictTablesByEnum.Values.Where(t => t.FilterType != null).Distinct())
				{
					if (skipped.Any(s => s.Equals(other.Table)))
						continue;
					foreach (Enum value in other.FilterPrimary)
					{
						TzJoinAttribute join = TzAttributProvider.GetAttribute<TzJoinAttribute>(value);
						if (join == null || !info.PKey.Equals(join.Field))
							continue;
						TzField column = TzField.Get(value);
						string where = string.Format(" FROM [{0}] WHERE [{1}] = @key", other.TableName, column.Name);
						int count = Convert.ToInt32(Execute(transaction, "SELECT COUNT(*)" + where, keyValue, null, true));
						if (count == 0)
							continue;
						switch (join.Constraint)
						{
							case TzRemoveConstraint.Auto:
								DataTable dependents = new DataTable(other.TableName);
								string otherKey = TzField.Get(other.PKey).Name;
								using (SqlCommand cmd = Command(transaction, string.Format("SELECT [{0}]", otherKey) + where, keyValue, null))
								using (SqlDataReader reader = cmd.ExecuteReader())
									dependents.Load(reader);
								foreach (DataRow dependent in dependents.Rows)
								{
									TzCommandError error = RemoveRow(transaction, other, dependent[0], true, output);
									if (error != TzCommandError.OK)
										return error;
								}
								break;
							case TzRemoveConstraint.Resolve:
								Execute(transaction, string.Format("UPDATE [{0}] SET [{1}] = @value WHERE [{1}] = @key", other.TableName, column.Name), keyValue, column.DefaultValue, false);
								break;
							default:
								AddDependency(output, info, keyValue, other, count);
								return TzCommandError.DataDependencies;
						}
					}
				}
			}
			Execute(transaction, string.Format("DELETE FROM [{0}] WHERE [{1}] = @key", info.TableName, TzField.Get(info.PKey).Name), keyValue, null, false);
			return TzCommandError.OK;
		}

		private static SqlCommand Command(SqlTransaction transaction, string sql, object keyValue, object value)
		{
			SqlCommand cmd = new SqlCommand(sql, transaction.Connection, transaction);
			cmd.Parameters.AddWithValue("@key", keyValue);
			if (value != null)
				cmd.Parameters.AddWithValue("@value", value);
			return cmd;
		}

		private static object Execute(SqlTransaction transaction, string sql, object keyValue, object value, bool scalar)
		{
			using (SqlCommand cmd = Command(transaction, sql, keyValue, value))
				return scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
		}

		private void AddDependency(DataSet output, TzTableInfo info, object keyValue, TzTableInfo dependent, int count)
		{
			if (output == null)
				return;
			DataTable list = output.Tables["Dependencies"];
			if (list == null)
			{
				list = output.Tables.Add("Dependencies");
				list.Columns.Add("table", typeof(string));
				list.Columns.Add("key", typeof(string));
				list.Columns.Add("dependentTable", typeof(string));
				list.Columns.Add("count", typeof(int));
			}
			list.Rows.Add(info.TableName, ShowTopItem ? Convert.ToString(keyValue) : null, dependent.TableName, count);
		}
	}
}
