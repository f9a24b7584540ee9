using JalraRex;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
	/// <summary>
	/// Import handler for exchange rates. Each rate must point at a currency imported for this
	/// client.
	/// </summary>
	internal class TzCurrencyRateManager : TzTableManager
	{ 
		#region Properties
		//***************************** Properties *******************************
		//************************************************************************

		internal override IxtaVik.TzTable TableEnum
		{
			get { return IxtaVik.TzTable.tz_CurrencyRate; }
		}
		//************************************************************************
		#endregion Properties


		#region Public Methods (Override)
		//************************* Public Methods *******************************
		//************************************************************************

		internal override void Init()
		{
			base.Init();
			bulkInsert = true;
		}

		//************************************************************************


		internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
		{
			TzExportKind exportKind = parent.ExportKind;
			return base.PrepareExportCriteria(criteria);
		}

		///<summary>Sets the current row's Currency FID field and calls the method OnCheckRow of the base class</summary>
		///<param name="row">Current data row, that is going to be checked and included in the import table</param>
		///<returns>any error, that has been returned by the method OnCheckRow of the base class</returns>
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			// Writes the value back as its DateValue, so the stored field holds a date and not the
			// raw input.
			row[TzCurrencyRateFilter.tz_CurrencyRateDate].Value = row[TzCurrencyRateFilter.tz_CurrencyRateDate].DateValue;
			int importedCurrencyFID = row[TzCurrencyRateFilter.tz_CurrencyRateCurrencyFID].IntValue;
			int primaryID = -1;
			// A rate whose currency cannot be mapped fails with tzcur_NotFoundCurrencyGUID instead
			// of being stored without a link.
			if (parent.FindID(TzTable.tz_Currency, importedCurrencyFID, ref primaryID))
			{
				row[TzCurrencyRateFilter.tz_CurrencyRateCurrencyFID].Value = primaryID;
			}
			else
			{
				return TzCommandError.tzcur_NotFoundCurrencyGUID;
			}
			return base.OnCheckRow(row);
		}
		//************************************************************************
		#endregion Public Methods (Override)
	}//TzCurrencyRateManager : TzTableManager
}
