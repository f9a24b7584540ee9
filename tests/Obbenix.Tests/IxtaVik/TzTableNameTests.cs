using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzTableNameTests
	{
		/// <summary>
		/// Every spelling of a table gives its table's name, by ToString (the DataSet tables of JalraRex)
		/// and by the data layer (SQL) alike: the last spelling of its value, declared in value order.
		/// </summary>
		[Fact]
		public void EveryTableMemberGivesItsTablesName()
		{
			FieldInfo[] fields = typeof(TzTable).GetFields(BindingFlags.Public | BindingFlags.Static);
			long[] values = fields.Select(f => Convert.ToInt64(f.GetRawConstantValue())).ToArray();
			for (int i = 0; i < fields.Length; i++)
			{
				TzTable table = (TzTable)fields[i].GetValue(null);
				string name = fields[Array.LastIndexOf(values, values[i])].Name;
				Assert.True(i == 0 || values[i] >= values[i - 1], fields[i].Name + " out of value order");
				Assert.Equal(name, table.ToString());
				Assert.Equal(name, TzTableProvider.Instance.GetTableName(table));
			}
			Assert.Equal(1, values.Count(v => v == 0));
			Assert.Equal("Party", TzTable.Party.ToString());
			Assert.Equal("Debtor", TzTable.tz_Debtor.ToString());
		}

		/// <summary>
		/// A table's older name reaches the schema's table (its filter and SQL name).
		/// </summary>
		[Fact]
		public void AnAliasReachesItsTable()
		{
			TzTableInfo info = TzTableProvider.Instance[TzTable.NumberRange];
			Assert.Equal("NumRange", info.TableName);
			Assert.Equal(typeof(TzNumRangeFilter), info.FilterType);
			Assert.Equal("IsDefault", TzTableProvider.Instance[TzTable.IsDefaultAcc].TableName);
			Assert.Equal("[COATreeView].[COATreeViewID]", TzAttributProvider.GetFullName(TzCOATreeViewFilter.ID));
		}

		/// <summary>
		/// A filter member's alias reads and writes its member's column, both ways; in every filter enum a
		/// member after an alias has a value of its own (declared after an alias elsewhere, it took another column's).
		/// </summary>
		[Fact]
		public void AFilterAliasReachesItsColumn()
		{
			Assert.Equal("FiscalYearID", TzField.Get(TzFiscalYearFilter.PkID).Name);
			Assert.Equal("DateFrom", TzField.Get(TzFiscalYearFilter.StartDate).Name);
			Assert.Equal(TzFiscalYearFilter.PKey, TzTableProvider.Instance[TzTable.FiscalYear].PKey);
			TzDataRow row = new TzDataTable(TzTable.Client).NewRow();
			Guid guid = Guid.NewGuid();
			row[TzClientFilter.ID_ClientGUID].Value = guid;
			row[TzClientFilter.PKey].Value = 7;
			Assert.Equal(guid, row["Guid"].GuidValue);
			Assert.Equal(7, row[TzClientFilter.ClientID].IntValue);
			foreach (Type filter in typeof(TzFilter).Assembly.GetTypes().Where(t => t.IsEnum && TzAttributProvider.GetSetupTable(t) != null))
			{
				FieldInfo[] fields = filter.GetFields(BindingFlags.Public | BindingFlags.Static);
				long[] values = fields.Select(f => Convert.ToInt64(f.GetRawConstantValue())).ToArray();
				for (int i = 1; i < fields.Length; i++)
					Assert.False(Array.IndexOf(values, values[i - 1]) < i - 1 && values[i] == values[i - 1] + 1 && Array.IndexOf(values, values[i]) < i
						&& !string.Equals(fields[Array.IndexOf(values, values[i])].Name, fields[i].Name, StringComparison.OrdinalIgnoreCase),
						filter.Name + "." + fields[i].Name + " counts on from the alias " + fields[i - 1].Name);
			}
		}

		/// <summary>
		/// A table's key (TzTableInfo.PKey, by which rows are updated and new rows get their number) is
		/// the primary key of its table in the schema script; a filter's PKey is that key.
		/// </summary>
		[Fact]
		public void ATablesKeyIsTheSchemasPrimaryKey()
		{
			string script = TzServer.GetScriptFiles(null).First().SqlScript;
			MatchCollection keys = Regex.Matches(script, @"CREATE TABLE \[(\w+)\] \(\s*\[(\w+)\] [^\n]*PRIMARY KEY");
			Assert.True(keys.Count > 90);
			foreach (Match key in keys)
				Assert.Equal(key.Groups[1].Value + "." + key.Groups[2].Value, key.Groups[1].Value + "." + TzTableProvider.Instance[key.Groups[1].Value].IDColumnName);
			Assert.Equal(TzVATRateFilter.ID, TzTableProvider.Instance[TzTable.VATRate].PKey);
			Assert.Equal("COATreeViewID", TzField.Get(TzCOATreeViewFilter.PKey).Name);
		}
	}
}
