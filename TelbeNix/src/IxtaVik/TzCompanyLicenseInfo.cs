using System;
using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// One company (group) licence as the server lists it (table "CompanyLicense": licenseName,
	/// companyName, licenseCode, usersCount, usedUsers, freeUsers, date, expirationDate, isActive).
	/// </summary>
	public class TzCompanyLicenseInfo
	{
		private TzDataRow row = new TzDataRow();

		/// <summary>Takes a copy of the row, so that the info outlives the query's DataSet.</summary>
		public void Import(DataTable table, DataRow dataRow)
		{
			DataTable copy = table.Clone();
			copy.ImportRow(dataRow);
			row = new TzDataRow(copy.Rows[0]);
		}

		public TzDataCell this[string column]
		{
			get { return row[column]; }
		}

		/// <summary>Lists show the licence name.</summary>
		public override string ToString()
		{
			return this["licenseName"].StringTrimValue;
		}
	}
}
