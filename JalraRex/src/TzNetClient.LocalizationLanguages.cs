/*
 * Two read-only handlers. bllGetLocalizationLanguages returns all LocLanguage rows ordered by
 * StringID. bllGetLocalizationLanguage returns two output tables: first all languages, unordered,
 * then every Localization row whose FID equals LocLanguageID.
 */
using System.Data;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		internal TzCommandError bllGetLocalizationLanguages()
		{
            TzDBManager dbManager = new TzDBManager(this);
            dbManager.Table = TzTable.LocLanguage;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Order.Add(TzLocLanguageFilter.StringID);
            DataTable dt = null;
            TzCommandError bll_error = (TzCommandError)dbManager.dbSelect(out dt);
            if (bll_error != TzCommandError.NoError) return bll_error;
            AddOutTable(dt);
            return bll_error;
		}


		internal TzCommandError bllGetLocalizationLanguage(DataSet ds_in, DataSet ds_out)
		{
            TzDBManager dbManager = new TzDBManager(this);
			// This starting value is always overwritten by the first dbSelect result.
			TzCommandError bll_error = TzCommandError.tzUnknownErrorInternal;

			// 1. all languages
			DataTable languageTable = null;
			dbManager.Table = TzTable.LocLanguage;
			dbManager.SelFlt = dbManager.SelFlt.All;
			bll_error = (TzCommandError)dbManager.dbSelect(out languageTable);
			if (bll_error != TzCommandError.NoError) return bll_error;

			// 2. strings of the current language
			DataTable defaultTable = null;
			dbManager.Table = TzTable.Localization;
			dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzLocalizationFilter.FID, TzSQLOperator.EqualTo, LocLanguageID);
			bll_error = (TzCommandError)dbManager.dbSelect(out defaultTable);
			if (bll_error != TzCommandError.NoError) return bll_error;

			if (bll_error != TzCommandError.NoError) return bll_error;

            // The output order is fixed: the language table first, then the strings of the current
            // language.
            AddOutTable(languageTable);
            AddOutTable(defaultTable);
			return bll_error;
		}
	}
}
