using System;
using System.Data.SqlTypes;

namespace IxtaVik
{
	/// <summary>Limits of the column values the database stores.</summary>
	public static class TzDataColumn
	{
		/// <summary>The earliest date SQL Server's datetime holds.</summary>
		public static readonly DateTime SqlMinDateTime = SqlDateTime.MinValue.Value;
	}
}
