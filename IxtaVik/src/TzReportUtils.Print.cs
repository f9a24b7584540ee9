using System.Data;
using System.Text.RegularExpressions;

namespace IxtaVik
{
	/// <summary>What the printing of a report type needs to know.</summary>
	public class TzReportDefinition
	{
		public TzReportDefinition(TzReportType type)
		{
			Type = type;
		}

		public TzReportType Type { get; private set; }

		/// <summary>
		/// The report prints the rows of its data member table; the document reports print their
		/// document (ReportFilter) and variables only.
		/// </summary>
		public bool HasDataMember
		{
			get
			{
				return Type != TzReportType.Document && Type != TzReportType.DocumentTemplate
					&& Type != TzReportType.DocumentFilter && Type != TzReportType.EmailFilter;
			}
		}
	}

	public static partial class TzReportUtils
	{
		private const string ReportTablePrefix = "_Report_";
		private const string FilterTablePrefix = "_Filter_";

		public static TzReportDefinition GetReport(TzReportType type)
		{
			return new TzReportDefinition(type);
		}

		/// <summary>
		/// The data a report prints, from a ReportCreate answer: its tables without the filter
		/// tables ("_Filter_"), the report tables under their own names ("_Report_" dropped).
		/// info: the report's own row (table Report).
		/// </summary>
		public static DataSet GetReportDataSet(DataSet ds, ref DataTable info)
		{
			DataSet result = ds.Copy();
			for (int i = result.Tables.Count - 1; i >= 0; i--)
			{
				DataTable table = result.Tables[i];
				if (table.TableName.StartsWith(FilterTablePrefix))
				{
					table.ChildRelations.Clear();
					table.ParentRelations.Clear();
					table.Constraints.Clear();
					result.Tables.RemoveAt(i);
				}
			}
			foreach (DataTable table in result.Tables)
			{
				if (table.TableName.StartsWith(ReportTablePrefix) && !result.Tables.Contains(table.TableName.Substring(ReportTablePrefix.Length)))
					table.TableName = table.TableName.Substring(ReportTablePrefix.Length);
			}
			info = result.Tables[TzTableProvider.Instance.GetTableName(TzTable.Report)];
			return result;
		}

		/// <summary>
		/// The report body for one part of a merged print job: its page numbers count on after
		/// the offset pages before it, and the total pages are those of the whole job.
		/// </summary>
		public static string ReplaceLLMethods(string reportBody, int offset, int totalPageCount)
		{
			string body = reportBody.Replace("TotalPages$()", "\"" + totalPageCount + "\"");
			body = Regex.Replace(body, @"\bPage\(\)", "(Page()+" + offset + ")");
			return Regex.Replace(body, @"\bPage\$\(\)", "Str$(Page()+" + offset + ",0,0)");
		}
	}
}
