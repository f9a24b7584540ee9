using System;
using System.Collections.Generic;

namespace IxtaVik.Encryption
{
	/// <summary>A table whose columns the client stores encrypted with its machine key, and its client column.</summary>
	public class EncryptionTable
	{
		public TzTable Table { get; set; }
		public Enum ClientFID { get; set; }
		public List<Enum> Fields { get; } = new List<Enum>();
	}

	public static class EncryptionHelper
	{
		/// <summary>
		/// The tables with encrypted columns: the client's stored settings (their values hold the
		/// logins of the document stores and bank connections).
		/// </summary>
		public static IList<EncryptionTable> GetEncryptedTables()
		{
			EncryptionTable templateSettings = new EncryptionTable { Table = TzTable.TemplateSettings, ClientFID = TzTemplateSettingsFilter.ClientFID };
			templateSettings.Fields.Add(TzTemplateSettingsFilter.SettingsValue);
			return new List<EncryptionTable> { templateSettings };
		}
	}
}
