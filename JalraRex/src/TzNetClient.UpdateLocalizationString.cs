using System;
using System.Data;
using System.Windows;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		/// <summary>
		/// Writes trimmed content and comment for one StringID, creating rows for all languages
		/// when none exist yet.
		/// </summary>
		internal TzCommandError bllUpdateLocalizationString()
		{
			TzCommandError bll_error = TzCommandError.tzUnknownErrorInternal;
			DataSet ds = ds_in;

			// 1. all needed tables present?; must have: table 'Localization:StringID'and 'Localization:StringContent' and 'Localization:StringComment' 
			//    and must not have 'Localization:ID' and 'Localization:FID'
			bll_error = TzDataManager.CheckInputValues(this, TzTable.Localization, 1, TzFilter.EmptyFilter | TzLocalizationFilter.StringID | TzLocalizationFilter.StringContent | TzLocalizationFilter.StringComment);
			if (bll_error != TzCommandError.NoError) return bll_error;

			DataTable dt_UpdatedLocItem = null;
			// DATABASE LOGIC - LOCALIZATIONDB IS SERVER!
			// check if we want update string content values for all languages or only one language
			TzDataRow dr_NewValues = new TzDataRow(ds.Tables["Localization"].Rows[0]);
			int stringID = dr_NewValues[TzLocalizationFilter.StringID].IntValue;
			string sc = dr_NewValues[TzLocalizationFilter.StringContent].StringTrimValue;
			string sco = dr_NewValues[TzLocalizationFilter.StringComment].StringTrimValue;
			TzDBManager dbManager = new TzDBManager(this, TzTable.Localization);

			// first of all we check for language entry for stringID
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocalizationFilter.ID;
			dbManager.Criteria.Add(TzLocalizationFilter.StringID, TzSQLOperator.EqualTo, stringID);
			TzDataTable dt_Localization = null;
			bll_error = (TzCommandError)dbManager.dbSelect(out dt_Localization);
			if (bll_error != TzCommandError.NoError) return bll_error;
			// No row in any language means the StringID is new, so every language gets the same
			// starting text.
			if (dt_Localization.Rows.Count == 0)
            {
				// for the selected stringID there is no entry for the selected language
				dbManager.Table = TzTable.LocLanguage;
				dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocLanguageFilter.ID;
				TzDataTable dt_LocLanguages = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_LocLanguages);
				if (bll_error != TzCommandError.NoError) return bll_error;

				dbManager.Table = TzTable.Localization;
				dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocalizationFilter.StringID | TzLocalizationFilter.StringContent | TzLocalizationFilter.StringComment;
				TzDataTable destinationTable = null;
				foreach (TzDataRow dr_LocLanguage in dt_LocLanguages.Rows)
				{
					dbManager.DataRow.PKey.Value = Guid.NewGuid();
					dbManager.DataRow[TzLocalizationFilter.FID].Value = dr_LocLanguage.ID;
					dbManager.DataRow[TzLocalizationFilter.StringID].Value = stringID;
					dbManager.DataRow[TzLocalizationFilter.StringContent].Value = sc;
					dbManager.DataRow[TzLocalizationFilter.StringComment].Value = sco;
					bll_error = (TzCommandError)dbManager.dbInsertWithID(out destinationTable);
					if (bll_error != TzCommandError.NoError) return bll_error;
					// Only the row for the client's language is returned to the caller.
					if (dr_LocLanguage.ID == LocLanguageID)
						dt_UpdatedLocItem = destinationTable.Export();
				}
			}
			else
			{
				// for the selected stringID is an entry present, so update it
				dbManager.Table = TzTable.Localization;
				dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocalizationFilter.StringID | TzLocalizationFilter.StringContent | TzLocalizationFilter.StringComment;
				dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzLocalizationFilter.StringContent | TzLocalizationFilter.StringComment;
				// UPDATE Localization SET StringContent = @StringContent, StringComment = @StringComment WHERE FID=@FID AND StringID=@StringID
				dbManager.Criteria.Add(TzLocalizationFilter.FID, TzSQLOperator.EqualTo, LocLanguageID);
				dbManager.Criteria.Add(TzLocalizationFilter.StringID, TzSQLOperator.EqualTo, stringID);
				dbManager.DataRow[TzLocalizationFilter.StringContent].Value = sc;
				dbManager.DataRow[TzLocalizationFilter.StringComment].Value = sco;
				bll_error = (TzCommandError)dbManager.dbUpdate(out dt_UpdatedLocItem);
				if (bll_error != TzCommandError.NoError) return bll_error;
			}

			// 5. update global variable 'localization' and
			//    this is important, because the StatusStrip MenuBar is updated this way!
			dbManager.Table = TzTable.Localization;
			dbManager.SelFlt = dbManager.SelFlt.All;
			dbManager.Criteria.Add(TzLocalizationFilter.StringID, TzSQLOperator.EqualTo, dr_NewValues[TzLocalizationFilter.StringID].IntValue);
			// get string for selected language
			dbManager.Criteria.Add(TzLocalizationFrnFilter.FIDLanguageString, TzSQLOperator.EqualTo, TzTypesSettings.LocLanguage);
			TzDataTable dt_NewStrings = null;
			bll_error = (TzCommandError)dbManager.dbSelect(out dt_NewStrings);
			if (bll_error != TzCommandError.NoError) return bll_error;
			// Assumes a text row exists for TzTypesSettings.LocLanguage; an empty result throws
			// here.
			dr_NewValues = dt_NewStrings.Rows[0];
			// The refreshed text goes into the global localization cache, which the status strip
			// menu bar reads.
			TzLocalization.SetLocalization(new TzLocalizationInfo(Convert.ToInt32(dr_NewValues[TzLocalizationFilter.StringID].IntValue), Convert.ToString(dr_NewValues[TzLocalizationFilter.StringContent].StringValue), Convert.ToString(dr_NewValues[TzLocalizationFilter.StringComment].StringValue)));
			
			AddOutTable(dt_UpdatedLocItem);
			return bll_error;
		}
	}
}
