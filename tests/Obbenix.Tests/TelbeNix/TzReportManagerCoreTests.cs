using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using combit.ListLabel21;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.TelbeNix
{
	public class TzReportManagerCoreTests
	{
		/// <summary>A report as the server answers ReportCreate: its info row, a filter, the client and its data member.</summary>
		private static DataSet Report(string name, params string[] invoices)
		{
			DataSet ds = new DataSet();
			DataTable info = ds.Tables.Add("_Report_" + TzTableProvider.Instance.GetTableName(TzTable.Report));
			foreach (string column in new[] { "name", "dataMember", "reportBody" })
				info.Columns.Add(column, typeof(string));
			info.Columns.Add("reportID", typeof(Guid));
			info.Columns.Add("reportType", typeof(int));
			info.Columns.Add("isLabel", typeof(bool));
			info.Rows.Add(name, "Invoice", "[Page] Page$() / TotalPages$()", Guid.NewGuid(), (int)TzReportType.ClientList, false);
			ds.Tables.Add("_Filter_ReportFilter").Columns.Add("dateFrom", typeof(DateTime));
			ds.Tables.Add("CurrentClient").Columns.Add("name");
			ds.Tables["CurrentClient"].Rows.Add("Demo AG");
			DataTable data = ds.Tables.Add("_Report_Invoice");
			data.Columns.Add("number");
			foreach (string invoice in invoices)
				data.Rows.Add(invoice);
			return ds;
		}

		/// <summary>
		/// A report's data member goes to the export, the client as variable only; two reports
		/// merge into one job (page counting, then appending) whose export holds both.
		/// </summary>
		[Fact]
		public void ManagerExportsTheReportsDataMember()
		{
			string single = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"), job = Path.ChangeExtension(single, ".job.csv");
			try
			{
				using (TzReportManagerCore manager = new TzReportManagerCore())
				{
					string msg;
					Assert.True(manager.Export(Report("Invoices", "R-1", "R;2"), single, LlExportTarget.Csv, false, out msg), msg);
					Assert.Equal(new[] { "number", "R-1", "\"R;2\"" }, File.ReadAllLines(single));
					Assert.True(manager.Export(new List<DataSet> { Report("A", "A-1"), Report("B", "B-1", "B-2") }, job, LlExportTarget.Csv, out msg), msg);
					Assert.Equal(new[] { "number", "A-1", "B-1", "B-2" }, File.ReadAllLines(job));
					Assert.False(manager.Export(Report("C", "C-1"), single, LlExportTarget.Pdf, false, out msg));
					// The interactive export without a handler for its settings has no path and exports nothing.
					manager.Export(Report("D", "D-1"), null);
				}
			}
			finally
			{
				File.Delete(single);
				File.Delete(job);
			}
		}

		/// <summary>
		/// The interactive export: its dialog names the formats as the file dialogs do (PDF, not the
		/// enum's other name) and the report is saved under its name with the chosen format's extension.
		/// </summary>
		[Fact]
		public void ExportDialogSavesWithTheFormatsExtension()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			string[] formats = null;
			EventHandler accept = (s, e) =>
			{
				global::TelbeNix.TzFormReportExport dialog = System.Windows.Forms.Application.OpenForms.OfType<global::TelbeNix.TzFormReportExport>().FirstOrDefault();
				if (dialog == null || !dialog.Visible)
					return;
				formats = dialog.cmb_ExportFormat.Items.Cast<object>().Select(i => i.ToString()).ToArray();
				dialog.DialogResult = System.Windows.Forms.DialogResult.OK;
			};
			System.Windows.Forms.Application.Idle += accept;
			try
			{
				using (TzReportManagerCore manager = new TzReportManagerCore())
				{
					manager.OnNeedExportSettings += e => { e.ExportPath = folder; e.Index = 13; };
					manager.Export(Report("Mandantenliste", "R-1"), null);
				}
				Assert.Equal("PDF Files", formats[0]);
				Assert.Equal("Text CSV Files", formats[13]);
				Assert.Equal(new[] { "number", "R-1" }, File.ReadAllLines(Path.Combine(folder, "Mandantenliste.csv")));
			}
			finally
			{
				System.Windows.Forms.Application.Idle -= accept;
				Directory.Delete(folder, true);
			}
		}
	}
}
