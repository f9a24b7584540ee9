using System;
using System.Data;

namespace IxtaVik
{
	/// <summary>The languages of the localizations shipped with the program.</summary>
	public static class TzLocLanguageUtils
	{
		/// <summary>The name of the language with the id, as its localization file's LocLanguage row gives it (null: none).</summary>
		public static string GetLanguageByID(int id)
		{
			string idColumn = TzField.Get(TzLocLanguageFilter.ID).Name;
			string nameColumn = TzField.Get(TzLocLanguageFilter.Name).Name;
			foreach (TzXMLFile file in new TzLocalizationFiles().Files)
			{
				using (DataSet ds = new DataSet())
				{
					ds.ReadXml(file.FilePath, XmlReadMode.Auto);
					DataTable table = ds.Tables["LocLanguage"];
					if (table == null || !table.Columns.Contains(idColumn))
						continue;
					foreach (DataRow row in table.Rows)
						if (!row.IsNull(idColumn) && Convert.ToInt32(row[idColumn]) == id)
							return table.Columns.Contains(nameColumn) ? Convert.ToString(row[nameColumn]).Trim() : file.Name;
				}
			}
			return null;
		}
	}
}
