namespace IxtaVik
{
	/// <summary>
	/// Row of the RepLanguage table (a report language: repLanguageID, code, name); a pick list
	/// shows its name.
	/// </summary>
	[TzTableName(TzTable.RepLanguage)]
	public class TzRepLanguageDataRow : TzDataRow
	{
		public override string ToString()
		{
			return this["name"].StringTrimValue;
		}
	}
}
