/*
 * Handles the saved form of the official VAT report. PrepareToSave creates the live VAT report for
 * the request, runs its GetFilter and GetDataMember, and keeps its filter as this report's filter.
 * GetDataMember later turns that filter into a one-row data member, warns when the report's end
 * date belongs to another VAT period, and merges settings from the fiscal year's stored report
 * filter. GetDataTable takes the report body from the report definition linked to the current VAT
 * period.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    class TzVATOfficialSavedReport : TzGLReport
    {
        internal override TzReportType Type { get { return TzReportType.VATOfficialReportSaved; } }

        internal override bool FilteredSource
        {
            get
            {
                return true;
            }
        }

        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            // No filter is built here, so m_reportFilter must be set before GetDataMember copies
            // its columns; PrepareToSave sets it.
            m_reportFilter = null;
            return TzCommandError.NoError;
        }

        internal override IxtaVik.TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.General;
            TzDBManager DBMan = new TzDBManager(TZ_CI);
            // dtFilter and m_dataMember each get a single row that mirrors every filter column,
            // and dtFilter later replaces m_reportFilter.
            DataTable dtFilter = new DataTable(SQLTransaction.fltRep);
            dtFilter.Rows.Add(dtFilter.NewRow());
            m_dataMember = new DataTable(SQLTransaction.tbVatGroup);
            m_dataMember.Rows.Clear();
            m_dataMember.Rows.Add(m_dataMember.NewRow());

            // The period check runs unless the request's VAT report settings turn it off.
            bool warning = true;
            if (TZ_CI.ds_in.Tables.Contains(SQLTransaction.tbVATReportSettings))
            {
                warning = (bool)TZ_CI.ds_in.Tables[SQLTransaction.tbVATReportSettings].Rows[0][SQLTransaction.flVATReportSettings_WithWarning];
            }

            // Every filter column is copied with its type and value, so the data member also
            // carries the date until that is read below.
            foreach (DataColumn dcFilter in m_reportFilter.Columns)
            {
                m_dataMember.Columns.Add(dcFilter.ColumnName,dcFilter.DataType);
                m_dataMember.Rows[0][dcFilter.ColumnName] = m_reportFilter.Rows[0][dcFilter.ColumnName];
                dtFilter.Columns.Add(dcFilter.ColumnName, dcFilter.DataType);
                dtFilter.Rows[0][dcFilter.ColumnName] = m_reportFilter.Rows[0][dcFilter.ColumnName];
            }

            if (warning)
            {
                //check whether report is created for current VAT period
                DBMan.Table = TzTable.tbVATPeriod; DBMan.SelFlt = TzFilter.EmptyFilter | TzVATPeriodFilter.ID | TzVATPeriodFilter.DateVATPeriodFrom;
                DBMan.Criteria.Add(TzVATPeriodFilter.ClientId, TzSQLOperator.Equal, TZ_CI.ClientID);
                DBMan.Order.Add(TzVATPeriodFilter.DateVATPeriodFrom, SortOrder.Ascending);

                TzDataTable dtVatPeriods;
                error = DBMan.dbSelect(out dtVatPeriods);
                if (error != TzCommandError.NoError)
                    return error;

                DateTime dUntil = (DateTime)m_dataMember.Rows[0][SQLTransaction.flRepFlt_DateUntil];
                TzDataRow dr_AppVatPeriod = null;
                // Periods are in ascending start order, so the loop keeps the last period that
                // starts on or before the date until. With periods starting in months 1, 4 and 7
                // and a date until in month 5, the month-4 period is chosen; if no period starts
                // that early, the check is skipped.
                foreach (TzDataRow row in dtVatPeriods)
                {
                    if (dUntil.Date >= row[TzVATPeriodFilter.DateVATPeriodFrom].DateValue)
                        dr_AppVatPeriod = row;
                }

                // When that period is not the session's current one, its ID is put in the output
                // and the call ends with WarningEnvironmentChanged before any stored filter values
                // are merged.
                if (dr_AppVatPeriod != null && dr_AppVatPeriod.ID != TZ_CI.VatPeriodID)
                {
                    //change application environment
                    DataTable dtAppVATPeriod = TZ_CI.ds_out.Tables.Add(SQLTransaction.tbVATReportDetails);
                    dtAppVATPeriod.Columns.Add(SQLTransaction.flReport_VatPeriodFID, typeof(Int32));
                    dtAppVATPeriod.Rows.Add(
                        new object[]                { dr_AppVatPeriod.ID });

                    return TzCommandError.WarningEnvironmentChanged;
                }
            }

            //get report filter
            DataTable filter = null;

            // Setting Table starts over, so the period query's criteria, columns and order from the
            // warning branch do not carry over.
            DBMan.Table = TzTable.tbReportFilter;
            DBMan.FrnFlt = TzReportFilterFrnFilter.BodyFilter;
            // Only the body-type filter stored for the current fiscal year is read, and if several
            // exist, row 0 is used.
            DBMan.Criteria.Add(TzReportFilterFrnFilter.BodyFilterBodyType, TzSQLOperator.Equal, TzFieldBodyType.BodyTypeFilter);
            DBMan.Criteria.Add(TzReportFilterFrnFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            error = DBMan.dbSelect(out filter);
            if (error != TzCommandError.NoError)
                return error;

            if (filter.Rows.Count > 0)
            {
                DataTable dtRepFilter = null;
                error = SQLTransaction.GetTableFromBytes((byte[])filter.Rows[0][TzFieldRepFilterDef.fl_filterBody], SQLTransaction.fltRep, ref dtRepFilter);
                if (error != TzCommandError.NoError)
                    return error;
                // These two values from the stored filter overwrite the copied ones in both
                // tables, which expects the columns to exist already in the copied filter.
                m_dataMember.Rows[0][SQLTransaction.pnEmptyBlank] = dtRepFilter.Rows[0][SQLTransaction.pnEmptyBlank];
                dtFilter.Rows[0][SQLTransaction.pnEmptyBlank] = dtRepFilter.Rows[0][SQLTransaction.pnEmptyBlank];

                m_dataMember.Rows[0][SQLTransaction.pnPrintCurrentDate] = dtRepFilter.Rows[0][SQLTransaction.pnPrintCurrentDate];
                dtFilter.Rows[0][SQLTransaction.pnPrintCurrentDate] = dtRepFilter.Rows[0][SQLTransaction.pnPrintCurrentDate];
            }
            // From here on the report filter is the rebuilt copy, and missing layout and creator
            // columns get defaults below.
            m_reportFilter = dtFilter;

            if (!m_reportFilter.Columns.Contains("offsetTop"))
            {
                m_reportFilter.Columns.Add("offsetTop", typeof(Int32));
                m_reportFilter.Rows[0]["offsetTop"] = 0;
            }

            if (!m_reportFilter.Columns.Contains("offsetLeft"))
            {
                m_reportFilter.Columns.Add("offsetLeft", typeof(Int32));
                m_reportFilter.Rows[0]["offsetLeft"] = 0;
            }

            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnIsRatePreprinted))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnIsRatePreprinted, typeof(Boolean));
                m_reportFilter.Rows[0][SQLTransaction.pnIsRatePreprinted] = false;
            }

            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnIsReconciliation))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnIsReconciliation, typeof(Boolean));
                m_reportFilter.Rows[0][SQLTransaction.pnIsReconciliation] = false;
            }

            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnPrintDate))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnPrintDate, typeof(DateTime));
                m_reportFilter.Rows[0][SQLTransaction.pnPrintDate] = DateTime.Now;
            }
            // Creator details are built only when the column is absent, from the name, a space and
            // the phone.
            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnCreatorDetails))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnCreatorDetails, typeof(String));
                m_reportFilter.Rows[0][SQLTransaction.pnCreatorDetails] = String.Concat(m_reportFilter.Rows[0][SQLTransaction.pnCreatorName],
                    " ", m_reportFilter.Rows[0][SQLTransaction.pnCreatorPhone]);
            }
            // When both name and phone are blank, the creator details value is written into the
            // name.
            if (m_reportFilter.Rows[0][SQLTransaction.pnCreatorName].ToString().Trim() == String.Empty &&
                m_reportFilter.Rows[0][SQLTransaction.pnCreatorPhone].ToString().Trim() == String.Empty)
            {
                m_reportFilter.Rows[0][SQLTransaction.pnCreatorName] = m_reportFilter.Rows[0][SQLTransaction.pnCreatorDetails];
            }

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Fills this saved report from a live VAT report. The instance from TzReportsManager must
        /// be a VATOfficialReport, or InvalidParameter is returned. Its GetFilter and GetDataMember
        /// run first, so its ReportFilter is complete before it is taken over.
        /// </summary>
        internal override TzCommandError PrepareToSave(TzNetClient TZ_CI, IDBInfo dbInfo, DataTable dtReport)
        {
            if (TZ_CI == null)
                return TzCommandError.InvalidParameter;
            TzCommandError error = base.PrepareToSave(TZ_CI, dbInfo, dtReport);
            if (error != TzCommandError.NoError)
                return error;
            TzReportBase RepBase = null;
            error = TzReportsManager.CreateReportInstance(TZ_CI, ref RepBase);
            if (error != TzCommandError.NoError)
                return error;

            if (RepBase == null || (RepBase.Type != TzReportType.VATOfficialReport))
                return TzCommandError.InvalidParameter;

            error = RepBase.GetFilter(TZ_CI, null);
            if (error != TzCommandError.NoError)
                return error;

            error = RepBase.GetDataMember(TZ_CI);
            if (error != TzCommandError.NoError)
                return error;

            m_reportFilter = RepBase.ReportFilter;

            // The saved row gets an empty reference ID and is bound to the session's fiscal year
            // and client.
            DataRow[TzReportFilter.fl_refID].Value = Guid.Empty;
            DataRow[TzReportFilter.fl_fiscalYearFId].Value = TZ_CI.FiscalYearID;
            DataRow[TzReportFilter.fl_clientFId].Value = TZ_CI.ClientID;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Reads the current VAT period's FilterBody as a reference ID and finds the report
        /// definition with that ID in the report language. A TzVATOfficialReport then builds its
        /// table from it, and only its reportBody is copied into row 0 of dtReport.
        /// </summary>
        internal override TzCommandError GetDataTable(TzNetClient TZ_CI, ref DataTable dtReport, bool getForEdit)
        {
            TzCommandError error = base.GetDataTable(TZ_CI, ref dtReport, getForEdit);
            if (error != TzCommandError.NoError)
                return error;

            TzDBManager DBMan = new TzDBManager(TZ_CI);

            TzDataTable dtVATPeriod = null;

            DBMan.Table = TzTable.tbVATPeriod;
            DBMan.SelFlt = TzVATPeriodFilter.FilterBody;
            DBMan.Criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.Equal, TZ_CI.VatPeriodID);

            error = DBMan.dbSelect(out dtVATPeriod);
            if (error != TzCommandError.NoError)
                return error;

            DataTable dtReportDef = null;

            // The same manager is reused for the definition query after Reset.
            DBMan.Reset();
            DBMan.Table = TzTable.tbReportDef;
            DBMan.SelFlt = TzReportDefFilter.All;
            DBMan.FrnFlt = TzReportDefFrnFilter.All;
            // Row 0 of the period query is read without a count check, so the session's current
            // VAT period must exist.
            DBMan.Criteria.Add(TzReportFilter.fl_refID, TzSQLOperator.Equal, dtVATPeriod.Rows[0][TzVATPeriodFilter.FilterBody].GuidValue);
            DBMan.Criteria.Add(TzReportFrnFilter.LanguageFId, TzSQLOperator.Equal, TZ_CI.RepLanguageID);

            error = DBMan.dbSelect(out dtReportDef);
            if (error != TzCommandError.NoError)
                return error;

            // If no definition exists in the report language, VATReportDataViewNotFound is
            // returned.
            if (dtReportDef.Rows.Count == 0)
                return TzCommandError.VATReportDataViewNotFound;

            TzVATOfficialReport rep = new TzVATOfficialReport();
            rep.RefreshFromTable(dtReportDef);
            error = rep.GetDataTable(TZ_CI, ref dtReportDef, getForEdit);
            if (error != TzCommandError.NoError)
                return error;

            dtReport.Rows[0]["reportBody"] = dtReportDef.Rows[0]["reportBody"];

            return error;
        }
    }
}
