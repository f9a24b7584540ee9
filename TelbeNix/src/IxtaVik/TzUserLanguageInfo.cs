using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// A language of the user interface (table LocLanguage) as a pick list item: shows its name.
	/// </summary>
	[TzTableName(TzTable.LocLanguage)]
	public class TzUserLanguageInfo : TzDataRow
	{
		public void Import(DataTable table, DataRow row)
		{
			Import(row);
		}

		public new TzDataCell ID
		{
			get { return this[TzLocLanguageFilter.ID]; }
		}

		public override string ToString()
		{
			return this[TzLocLanguageFilter.Name].StringTrimValue;
		}
	}
}
