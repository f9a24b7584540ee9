// Stand-in for combit List & Label 21 (see ListLabel.cs): the printed pages, the preview file (.ll, here an
// XML file of the pages) and its conversion to CSV, XML, HTML or text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace combit.ListLabel21
{
	/// <summary>One printed page: the variables, then rows of one table.</summary>
	internal class ReportPage
	{
		public const int RowsPerPage = 40;

		public readonly List<KeyValuePair<string, string>> Variables = new List<KeyValuePair<string, string>>();
		public readonly List<string[]> Rows = new List<string[]>();
		public string Table;
		public string[] Columns;

		public void SetTable(DataTable table)
		{
			Table = table.TableName;
			Columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
		}

		public void AddRow(DataRow row)
		{
			Rows.Add(row.ItemArray.Select(Text).ToArray());
		}

		public static string Text(object value)
		{
			if (value is byte[])
				return "[" + ((byte[])value).Length + " bytes]";
			return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		public static void Save(List<ReportPage> pages, string path)
		{
			new XDocument(new XElement("Report", pages.Select(p => new XElement("Page",
				p.Variables.Select(v => new XElement("Variable", new XAttribute("name", v.Key), v.Value)),
				p.Columns == null ? null : new XElement("Table", new XAttribute("name", p.Table),
					new XElement("Columns", p.Columns.Select(c => new XElement("Cell", c))),
					p.Rows.Select(r => new XElement("Row", r.Select(c => new XElement("Cell", c))))))))).Save(path);
		}

		public static List<ReportPage> Load(string path)
		{
			List<ReportPage> pages = new List<ReportPage>();
			foreach (XElement element in XDocument.Load(path).Root.Elements("Page"))
			{
				ReportPage page = new ReportPage();
				page.Variables.AddRange(element.Elements("Variable").Select(v => new KeyValuePair<string, string>((string)v.Attribute("name"), v.Value)));
				XElement table = element.Element("Table");
				if (table != null)
				{
					page.Table = (string)table.Attribute("name");
					page.Columns = table.Element("Columns").Elements("Cell").Select(c => c.Value).ToArray();
					page.Rows.AddRange(table.Elements("Row").Select(r => r.Elements("Cell").Select(c => c.Value).ToArray()));
				}
				pages.Add(page);
			}
			return pages;
		}

		/// <summary>Writes the pages as csv (the rows, a heading line at each new table), xml, html/xhtml or txt.</summary>
		public static void Write(List<ReportPage> pages, string path, string format)
		{
			StringBuilder text = new StringBuilder();
			switch (format.ToLowerInvariant())
			{
				case "xml":
					Save(pages, path);
					return;
				case "csv":
					string table = null;
					foreach (ReportPage page in pages.Where(p => p.Columns != null))
					{
						if (page.Table != table)
							text.AppendLine(string.Join(";", page.Columns.Select(Csv)));
						table = page.Table;
						foreach (string[] row in page.Rows)
							text.AppendLine(string.Join(";", row.Select(Csv)));
					}
					break;
				case "html":
				case "htm":
				case "xhtml":
					text.AppendLine("<html><body>");
					foreach (ReportPage page in pages)
					{
						text.AppendLine("<div class=\"page\"><dl>");
						foreach (KeyValuePair<string, string> v in page.Variables)
							text.AppendLine("<dt>" + WebUtility.HtmlEncode(v.Key) + "</dt><dd>" + WebUtility.HtmlEncode(v.Value) + "</dd>");
						text.AppendLine("</dl>");
						if (page.Columns != null)
						{
							text.AppendLine("<table><tr>" + string.Concat(page.Columns.Select(c => "<th>" + WebUtility.HtmlEncode(c) + "</th>")) + "</tr>");
							foreach (string[] row in page.Rows)
								text.AppendLine("<tr>" + string.Concat(row.Select(c => "<td>" + WebUtility.HtmlEncode(c) + "</td>")) + "</tr>");
							text.AppendLine("</table>");
						}
						text.AppendLine("</div>");
					}
					text.AppendLine("</body></html>");
					break;
				case "txt":
					foreach (ReportPage page in pages)
						text.Append(page.ToString()).Append('\f');
					break;
				default:
					throw new ListLabelException("Export format '" + format + "' is not part of this stand-in.");
			}
			File.WriteAllText(path, text.ToString(), Encoding.UTF8);
		}

		private static string Csv(string value)
		{
			return value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>The page as text lines: "name: value" for the variables, then the table tab-separated.</summary>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> v in Variables)
				text.AppendLine(v.Key + ": " + v.Value);
			if (Columns != null)
			{
				text.AppendLine().AppendLine(string.Join("\t", Columns));
				foreach (string[] row in Rows)
					text.AppendLine(string.Join("\t", row));
			}
			return text.ToString();
		}
	}

	/// <summary>A preview file (.ll): the pages of a print; appending adds another file's pages.</summary>
	public class PreviewFile : IDisposable
	{
		private readonly string path;
		private readonly bool readOnly;
		private List<ReportPage> pages;

		public PreviewFile(string path) : this(path, true)
		{
		}

		public PreviewFile(string path, bool readOnly)
		{
			this.path = path;
			this.readOnly = readOnly;
			pages = ReportPage.Load(path);
		}

		public void Append(string otherPath)
		{
			if (readOnly)
				throw new ListLabelException("The preview file is open read-only.");
			pages.AddRange(ReportPage.Load(otherPath));
		}

		/// <summary>Converts the pages to a file; format: csv, xml, html, xhtml or txt.</summary>
		public void ConvertTo(string fileName, string format)
		{
			ReportPage.Write(pages, fileName, format);
		}

		public void Close()
		{
			if (pages != null && !readOnly)
				ReportPage.Save(pages, path);
			pages = null;
		}

		public void Dispose()
		{
			Close();
		}

		internal static string FormatOf(LlExportTarget target)
		{
			switch (target)
			{
				case LlExportTarget.Csv:
					return "csv";
				case LlExportTarget.Xml:
					return "xml";
				case LlExportTarget.Html:
					return "html";
				case LlExportTarget.Xhtml:
					return "xhtml";
				default:
					throw new ListLabelException("Export target " + target + " is not part of this stand-in.");
			}
		}
	}
}
