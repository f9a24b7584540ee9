/*
 * Returns the Localization rows of the session language (LocLanguageID), ordered by StringID and
 * including the foreign LastEdit column, as one output table. An optional "Settings" table is
 * deserialized into a TzLocalizationGetStringsConfig. Its localizeFilter flag narrows the rows by
 * content and comment, and its dateFilter flag adds a lower bound on LastEdit.
 */
using System.Data;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		internal TzCommandError bllGetLocalizationStrings()
		{
			DataTable dt_Settings = ds_in.Tables["Settings"];
			TzLocalizationGetStringsConfig localizeStringConfig = new TzLocalizationGetStringsConfig();

			// A missing or empty Settings table leaves the config as constructed.
			if (dt_Settings != null && dt_Settings.Rows.Count != 0)
			{
				TzConfigManager.Deserialize(localizeStringConfig, dt_Settings);
			}

			TzDBManager dbManager = new TzDBManager(this);
			dbManager.Table = TzTable.Localization;
			dbManager.SelFlt = dbManager.SelFlt.All;
			dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzLocalizationFrnFilter.LastEdit;
			dbManager.Order.Add(TzLocalizationFilter.StringID);
			dbManager.Criteria.Add(TzLocalizationFilter.FID, TzSQLOperator.EqualTo, LocLanguageID);
			
			if (localizeStringConfig.localizeFilter)
			{
				if (LocLanguageID == 1) // "de-DE"
				{
					dbManager.Criteria.Add(TzLocalizationFilter.StringContent, TzSQLOperator.EqualTo, string.Empty);
					dbManager.Criteria.Add(TzLocalizationFilter.StringComment, TzSQLOperator.Like, string.Empty);
				}
				else
				{
					// The outer group holds two inner groups joined by Or: empty content and
					// comment, or content and comment equal to the foreign StringContent and
					// StringComment columns.
					dbManager.Criteria.BeginGroup();
					dbManager.Criteria.BeginGroup();
					dbManager.Criteria.Add(TzLocalizationFilter.StringContent, TzSQLOperator.EqualTo, string.Empty);
					dbManager.Criteria.Add(TzLocalizationFilter.StringComment, TzSQLOperator.Like, string.Empty);
					dbManager.Criteria.EndGroup();
					dbManager.Criteria.GroupOperator(TzSQLGroupOperator.Or);
					dbManager.Criteria.BeginGroup();
					dbManager.Criteria.Add(TzLocalizationFilter.StringContent, TzSQLOperator.EqualTo, TzLocalizationFrnFilter.StringContent);
					dbManager.Criteria.Add(TzLocalizationFilter.StringComment, TzSQLOperator.Like, TzLocalizationFrnFilter.StringComment);
					dbManager.Criteria.EndGroup();
					dbManager.Criteria.EndGroup();
				}
			}

			if (localizeStringConfig.dateFilter)
			{
				// .Date drops the time of day, so the bound starts at midnight of that day.
				dbManager.Criteria.Add(TzLocalizationFrnFilter.LastEdit, TzSQLOperator.GreaterThanOrEqualTo, localizeStringConfig.dateCreation.Date);
			}

			// DATABASE LOGIC - LOCALIZATIONDB IS SERVER!
			DataTable dt = null;
			TzCommandError bll_error = (TzCommandError)dbManager.dbSelect(out dt);
			if (bll_error != TzCommandError.NoError) return bll_error;
			AddOutTable(dt);
			return bll_error;
		}
	}
}
