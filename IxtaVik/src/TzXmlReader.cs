using System.Data;
using System.IO;

namespace IxtaVik
{
	/// <summary>
	/// Reads data saved as XML into a DataSet whose tables already have their columns (e.g.
	/// TzTypesSettings.CreateDS): the file's inline schema is ignored, so the columns keep their types.
	/// </summary>
	public static class TzXmlReader
	{
		public static void ReadXml(DataSet ds, string file, XmlReadMode mode)
		{
			using (StreamReader reader = new StreamReader(file))
				ReadXml(ds, reader, mode);
		}

		public static void ReadXml(DataSet ds, TextReader reader, XmlReadMode mode = XmlReadMode.IgnoreSchema)
		{
			ds.ReadXml(reader, ds.Tables.Count > 0 ? XmlReadMode.IgnoreSchema : mode);
		}
	}
}
