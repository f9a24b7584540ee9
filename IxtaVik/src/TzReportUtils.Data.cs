using System.Data;
using System.IO;

namespace IxtaVik
{
	public static partial class TzReportUtils
	{
		/// <summary>A data set as text (XML with its schema), as a report keeps it in a filter column.</summary>
		public static string DSToString(DataSet ds)
		{
			using (StringWriter writer = new StringWriter())
			{
				ds.WriteXml(writer, XmlWriteMode.WriteSchema);
				return writer.ToString();
			}
		}

		/// <summary>The data set of DSToString's text; an empty text gives an empty data set.</summary>
		public static DataSet StringToDS(string text)
		{
			DataSet ds = new DataSet();
			if (!string.IsNullOrEmpty(text))
				using (StringReader reader = new StringReader(text))
					ds.ReadXml(reader, XmlReadMode.ReadSchema);
			return ds;
		}

		/// <summary>The placeholder builder of a report's texts (its data set is set by the caller).</summary>
		public static TzDSStringBuilder GetReportStringBuilder(TzReportType type)
		{
			return new TzReportDSStringBuilder();
		}
	}
}
