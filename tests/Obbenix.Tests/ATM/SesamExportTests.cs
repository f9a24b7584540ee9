using System;
using System.Data;
using System.Threading;
using ATM;
using IxtaVik;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.ATM
{
	public class SesamExportTests
	{
		private static DataTable Table(TzTable table, params Enum[] columns)
		{
			var dt = new DataTable(TzTableProvider.Instance.GetTableName(table));
			dt.Columns.Add(TzField.Get(TzTableProvider.Instance[table].PKey).Name);
			foreach (Enum column in columns)
				dt.Columns.Add(TzField.Get(column).Name);
			return dt;
		}

		/// <summary>One voucher (no 7) with a plain posting and one with VAT code vat; the export's error, if any.</summary>
		private static string Export(string database, string vat, out TzSesamExportParser parser)
		{
			var ds = new DataSet();
			var tr = Table(TzTable.Transaction, TzTransactionFilter.enumCounter, TzTransactionFilter.enumBelegDatum,
				TzTransactionFilter.enumGroup, TzTransactionFilter.enumTransactionType);
			var ps = Table(TzTable.Posting, TzPostingFilter.enumLink, TzPostingFilter.enumFrnPostingValue,
				TzPostingFilter.enumDocumentNr, TzPostingFilter.enumIsDebitAccount, TzPostingFrnFilter.enumPostingAccount,
				TzPostingFrnFilter.enumVATCode, TzPostingFilter.enumPosition, TzPostingFilter.enumPostingType);
			ds.Tables.Add(tr);
			ds.Tables.Add(ps);
			var guid = Guid.NewGuid();
			tr.Rows.Add(guid, 7, "2024-05-02", "3", (int)TzTransactionType.General);
			ps.Rows.Add(1, guid, 100m, "R-7", true, "1020", "", 1, (int)TzPostingType.Debit);
			ps.Rows.Add(2, guid, 100m, "R-7", false, "3200", vat, 2, (int)TzPostingType.Credit);

			string error = null;
			var done = new ManualResetEvent(false);
			parser = new TzSesamExportParser(ds, database, new TzExportSettings());
			parser.DataExported += () => done.Set();
			parser.BreakExport += (message, byUser, ex) => { error = message; done.Set(); };
			parser.Start();
			Assert.True(done.WaitOne(30000));
			return error;
		}

		[Fact]
		public void ExportBooksTheVoucherWithItsPostings()
		{
			FibuNT.Steuer.Bekannt.Add("UN77");
			Assert.Null(Export("export-ok.m03", "UN77", out var parser));

			var booked = FibuNT.Mandant.Gebucht.FindAll(b => b.Pfad == "export-ok.m03");
			Assert.Equal(2, booked.Count);
			Assert.All(booked, b => Assert.Equal(7, b.BelegNr));
			Assert.All(booked, b => Assert.Equal(3, b.GrpCode));
			Assert.Equal(new[] { "1020", "3200" }, booked.ConvertAll(b => b.KtoID));
			Assert.Equal(new[] { false, true }, booked.ConvertAll(b => b.IstHaben));
			Assert.Equal(new string[] { null, "UN77" }, booked.ConvertAll(b => b.SteuerID));
			Assert.Equal(100m, booked[1].Betrag);
			Assert.Equal(1, parser.ds_Parsing.Tables[TzTableProvider.Instance.GetTableName(TzTable.TableTransaction)].Rows.Count);
		}

		[Fact]
		public void UnknownVATCodeKeepsTheVoucherOutAndIsLogged()
		{
			Assert.Null(Export("export-vat.m03", "XX99", out var parser));

			Assert.Empty(FibuNT.Mandant.Gebucht.FindAll(b => b.Pfad == "export-vat.m03"));
			var info = (TableParseInfo)parser.Data[TzTable.TableVAT];
			Assert.Contains(info.Errors, e => e.Contains("XX99"));
		}
	}
}
