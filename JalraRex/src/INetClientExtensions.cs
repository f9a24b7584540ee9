using System;
using IxtaVik;

namespace JalraRex
{
	public static class INetClientExtensions
	{
		/// <summary>The session's input table has rowsCount rows (any count: 0 or less) and the columns, none empty.</summary>
		public static TzCommandError CheckInputValues(this INetClient TZ_CI, string tableName, int rowsCount, params string[] columns)
		{
			return TzDataManager.CheckInputValues(TZ_CI, tableName, rowsCount, columns);
		}

		/// <summary>The session's input table of the table has rowsCount rows with the fields of the filter, their values valid.</summary>
		public static TzCommandError CheckInputValues(this INetClient TZ_CI, Enum table, int rowsCount, TzFilter fieldFilter)
		{
			return TzDataManager.CheckInputValues(TZ_CI, table, rowsCount, fieldFilter);
		}
	}
}
