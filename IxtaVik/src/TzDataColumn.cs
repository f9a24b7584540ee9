using System;
using System.Data.SqlTypes;

namespace IxtaVik
{
	/// <summary>
	/// A field as the column of its table (what TzTableInfo's indexers give), and the limits of the
	/// column values the database stores.
	/// </summary>
	public class TzDataColumn : TzField
	{
		/// <summary>The earliest date SQL Server's datetime holds.</summary>
		public static readonly DateTime SqlMinDateTime = SqlDateTime.MinValue.Value;

		internal TzDataColumn(Enum field) : base(field)
		{
		}

		/// <summary>The filter member of the column.</summary>
		public Enum Enum { get { return Field; } }
	}
}
