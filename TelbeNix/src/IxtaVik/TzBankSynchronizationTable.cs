using System;
using System.Data;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace IxtaVik
{
	/// <summary>
	/// The bank master file (one record per bank clearing number and branch, as an ASCII file or an
	/// Excel sheet) read into the table Bank. The bank sync wizard sends it with the chosen clients;
	/// the server's SynchronizeBankFile reads it back with GetBankTable.
	/// </summary>
	public abstract class TzBankSynchronizationTable
	{
		public const string TableName = "BankFile";

		/// <summary>The record's fields in file order, and their widths in the ASCII file.</summary>
		protected static readonly string[] Columns = { "Group", "BCNumber", "BranchID", "NewBCNumber", "SICNumber", "HeadOffice", "BCType", "ValidFrom",
			"SIC", "euroSIC", "Language", "ShortName", "Name", "Domicile", "PostAddress", "ZipCode", "Place", "Phone", "Fax", "DialingCode",
			"CountryCode", "PostAccount", "SWIFT" };
		protected static readonly int[] Widths = { 2, 5, 4, 5, 6, 5, 1, 8, 1, 1, 1, 15, 60, 35, 35, 10, 35, 18, 18, 5, 2, 12, 14 };

		private readonly DataTable bank = new DataTable(TableName);

		public event TzFileProcessEventHandler OnParseFile;

		protected TzBankSynchronizationTable()
		{
			foreach (string column in Columns)
				bank.Columns.Add(column, typeof(string));
		}

		public DataTable Bank
		{
			get { return bank; }
		}

		/// <summary>Reads the file; a file without any bank record is refused.</summary>
		public void FillBankTable(string filePath)
		{
			bank.Clear();
			Parse(filePath);
			if (bank.Rows.Count == 0)
				throw new InvalidDataException("No bank record in " + filePath);
			Progress(filePath, 100);
		}

		protected abstract void Parse(string filePath);

		/// <summary>Adds one record (values in Columns order); its clearing number must be numeric.</summary>
		protected void AddRecord(string[] values)
		{
			DataRow row = bank.NewRow();
			for (int i = 0; i < Columns.Length; i++)
				row[i] = (i < values.Length && values[i] != null) ? values[i].Trim() : string.Empty;
			int bcNumber;
			if (!int.TryParse((string)row["BCNumber"], out bcNumber))
				throw new InvalidDataException("Bad clearing number '" + row["BCNumber"] + "' in record " + (bank.Rows.Count + 1));
			bank.Rows.Add(row);
		}

		protected void Progress(string filePath, int percent)
		{
			if (OnParseFile != null)
				OnParseFile(new TzFileProcessEventArg(filePath, percent));
		}

		/// <summary>The bank table a client sent (with its clients) for SynchronizeBankFile.</summary>
		public static TzCommandError GetBankTable(DataSet ds, out DataTable dtBankFile)
		{
			dtBankFile = ds == null ? null : ds.Tables[TableName];
			if (dtBankFile == null)
				return TzCommandError.CheckInput_TableNotFound;
			foreach (string column in Columns)
			{
				if (!dtBankFile.Columns.Contains(column))
					return TzCommandError.BadBankFormat;
			}
			return TzCommandError.None;
		}
	}

	/// <summary>The ASCII bank master: one fixed-width record a line (Latin-1).</summary>
	public class TzASCIIBankSyncTable : TzBankSynchronizationTable
	{
		protected override void Parse(string filePath)
		{
			using (StreamReader reader = new StreamReader(filePath, Encoding.GetEncoding("iso-8859-1")))
			{
				long length = Math.Max(1, reader.BaseStream.Length);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Trim().Length == 0)
						continue;
					string[] values = new string[Columns.Length];
					int position = 0;
					for (int i = 0; i < Widths.Length && position < line.Length; i++)
					{
						values[i] = line.Substring(position, Math.Min(Widths[i], line.Length - position));
						position += Widths[i];
					}
					AddRecord(values);
					Progress(filePath, (int)(reader.BaseStream.Position * 99 / length));
				}
			}
		}
	}

	/// <summary>
	/// The Excel bank master: the fields in Columns order under a heading row whose first cell is
	/// GroupHeading in the sheet's language (rows above it are titles).
	/// </summary>
	public abstract class TzExcelBankSyncTable : TzBankSynchronizationTable
	{
		protected abstract string GroupHeading { get; }

		protected override void Parse(string filePath)
		{
			using (FileStream stream = File.OpenRead(filePath))
			using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
			{
				bool headingFound = false;
				int rowNumber = 0;
				while (reader.Read())
				{
					rowNumber++;
					string first = Convert.ToString(reader.GetValue(0)).Trim();
					if (!headingFound)
					{
						headingFound = string.Equals(first, GroupHeading, StringComparison.OrdinalIgnoreCase);
						continue;
					}
					string[] values = new string[Columns.Length];
					for (int i = 0; i < values.Length && i < reader.FieldCount; i++)
					{
						object value = reader.GetValue(i);
						values[i] = value is DateTime ? ((DateTime)value).ToString("yyyyMMdd") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
					}
					if (string.IsNullOrWhiteSpace(values[1]))
						continue;
					AddRecord(values);
					Progress(filePath, rowNumber * 99 / Math.Max(1, reader.RowCount));
				}
			}
		}
	}

	public class TzEnExcelBankSyncTable : TzExcelBankSyncTable
	{
		protected override string GroupHeading { get { return "Group"; } }
	}

	public class TzFrExcelBankSyncTable : TzExcelBankSyncTable
	{
		protected override string GroupHeading { get { return "Groupe"; } }
	}

	public class TzDeExcelBankSyncTable : TzExcelBankSyncTable
	{
		protected override string GroupHeading { get { return "Gruppe"; } }
	}
}
