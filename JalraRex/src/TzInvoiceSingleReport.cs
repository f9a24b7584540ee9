/*
 * Builds the data for a report on a single invoice. The report's role, debtor or anything else, is
 * left to subclasses through PersonRole. CreateFilter adds the invoiceID the report runs on.
 * SaveReportFilter stores the client's five report flags and replaces its title rows, and
 * GetFilter returns those flags, titles and the client's languages, taken from the request where
 * present and otherwise from the database. GetDataMember loads the invoice, its postings, party
 * and debtor or creditor, copies titles and flags onto the invoice row, totals VAT per rate, and
 * links all tables through an invoiceRel column. Each override calls the base method first and
 * returns the first error that is not ok.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

/////////////////////////////////////////////////////////
//
// Purpose:
//
// Invoice report for a single invoice.
//
/////////////////////////////////////////////////////////


namespace JalraRex  
{
  /// <summary>
  /// Abstract report base for one invoice; a subclass only has to say, through PersonRole, whether
  /// the party is shown as debtor or as creditor, and the rest of the loading and linking is shared
  /// here.
  /// </summary>
  internal abstract class TzInvoiceSingleReport : TzReportBase
  {
    /// <summary>
    /// Checked once in GetDataMember: TzPersonRole.Debtor selects the debtor table for output, and
    /// every other value selects the creditor table.
    /// </summary>
    protected abstract TzPersonRole PersonRole { get; }

    ////////////////////////////////////////////////////////
    // Funktionsblock Report: Filter
    ////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////
    // Method: CreateFilter
    /////////////////////////////////////////////////////////
    //
    // Summary: Creates a filter for the report.
    //
    /////////////////////////////////////////////////////////
    //
    // Parameter: TZ_CI : ref: the client information
    //
    /////////////////////////////////////////////////////////
    // 
    // return: TzCommandError unbedingter Rückgabewert
    //

    internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
    {
      // The base call comes first because it creates m_reportFilter with the row that the
      // invoiceID value is written into below.
      TzCommandError error = base.CreateFilter(TZ_CI);

      if (error != TzCommandError.ok)
        return error;

      // GetDataMember casts FilterRow["invoiceID"] straight to Guid, so the column is typed Guid
      // and seeded with Guid.Empty rather than left as DBNull, which would make that cast throw.
      m_reportFilter.Columns.Add("invoiceID", typeof(Guid));
      m_reportFilter.Rows[0]["invoiceID"] = Guid.Empty;

      return TzCommandError.ok;
    }

    /////////////////////////////////////////////////////////
    // Method: SaveReportFilter
    /////////////////////////////////////////////////////////
    //
    // Summary: Saves the filter for this report.
    //
    /////////////////////////////////////////////////////////
    //
    // Parameter: TZ_CI : ref: the client information
    //
    /////////////////////////////////////////////////////////
    // 
    // return: TzCommandError unbedingter Rückgabewert
    //

    internal override TzCommandError SaveReportFilter(TzNetClient TZ_CI)
    {
      // Runs the base save first; only when that succeeds are the invoice-report flags and titles
      // stored.
      TzCommandError error = base.SaveReportFilter(TZ_CI);

      if (error != TzCommandError.ok)
        return error;

      // One manager serves both the flag update and the title replacement below, with its Table
      // reassigned before each use.
      TzDBManager dbManager = new TzDBManager(TZ_CI, false);

      // The flags are saved only when the request carries an IsDefault table that passes this
      // check, given the five flag names with their System.Boolean types; the values are then read
      // from its first row.
      if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "IsDefault", 1, new object[] { "inclSenderAddressIR", "System.Boolean", "isLeftPositionIR", "System.Boolean", "isVATIncludedIR", "System.Boolean", "useVATIR", "System.Boolean", "useTotalRow1IR", "System.Boolean" }) == TzCommandError.ok)
      {

        // update default settings
        dbManager.Table = TzTable.IS_Default;

        // Each of the five flags is copied from the first input row into the manager's data row
        // before the update.
        dbManager.DataRow[TzIsDefaultFilter.inclSenderAddressIR].Value = TZ_CI.ds_in.Tables["IsDefault"].Rows[0]["inclSenderAddressIR"];
        dbManager.DataRow[TzIsDefaultFilter.isLeftPositionIR].Value = TZ_CI.ds_in.Tables["IsDefault"].Rows[0]["isLeftPositionIR"];
        dbManager.DataRow[TzIsDefaultFilter.isVATIncludedIR].Value = TZ_CI.ds_in.Tables["IsDefault"].Rows[0]["isVATIncludedIR"];
        dbManager.DataRow[TzIsDefaultFilter.useVATIR].Value = TZ_CI.ds_in.Tables["IsDefault"].Rows[0]["useVATIR"];
        dbManager.DataRow[TzIsDefaultFilter.useTotalRow1IR].Value = TZ_CI.ds_in.Tables["IsDefault"].Rows[0]["useTotalRow1IR"];

        // Limits the update to the current client's default-settings row.
        dbManager.Criteria.Add(TzIsDefaultFilter.clientFID, TzSQLOperator.Equals, TZ_CI.ClientID, true);
        // Starting from Empty and adding exactly the five flags means the update writes only these
        // columns and leaves the client's other default settings as they are.
        dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzIsDefaultFilter.inclSenderAddressIR | TzIsDefaultFilter.isLeftPositionIR | TzIsDefaultFilter.isVATIncludedIR | TzIsDefaultFilter.useTotalRow1IR | TzIsDefaultFilter.useVATIR;

        error = dbManager.dbUpdate();

        // A failed update returns at once, so the title rows are not touched.
        if (error != TzCommandError.ok)
          return error;
      }

      // title
      if (TzDataManager.CheckInputValues(TZ_CI, TzTable.ReportTitle, -1, new TzFilter(typeof(TzReportTitleFilter)).All ^ TzReportTitleFilter.Empty) == TzCommandError.ok)
      {
        // Titles are saved only when a ReportTitle table is present in the request and passes the
        // check; the stored rows are deleted first so the input replaces them instead of being
        // added next to them.
        dbManager.Table = TzTable.ReportTitle;
        dbManager.Criteria.Add(TzReportTitleFrnFilter.Empty, TzSQLOperator.Equals, TZ_CI.ClientID, true);

        // delete existing rows
        error = dbManager.dbDelete();

        // If the delete fails, nothing is inserted and the error is returned.
        if (error != TzCommandError.ok)
          return error;

        // insert rows...
        foreach (TzDataRow drReportTitle in new TzDataTable(TZ_CI.ds_in.Tables["ReportTitle"]))
        {
          // Table is set again on every pass before DataRow, and each input row is inserted on its
          // own; the loop stops at the first failed insert.
          dbManager.Table = TzTable.ReportTitle;
          dbManager.DataRow = drReportTitle;

          error = dbManager.dbInsert();

          if (error != TzCommandError.ok)
            return error;
        }
      }

      // Reached when the flags and titles were saved or had nothing valid to save.
      return TzCommandError.ok;
    }

    /////////////////////////////////////////////////////////
    // Method: GetFilter
    /////////////////////////////////////////////////////////
    //
    // Summary: Gets the filter for this report.
    //
    /////////////////////////////////////////////////////////
    //
    // Parameter: TZ_CI : ref: the client information
    //            dtFilter : ref : the data table of the filter
    //
    /////////////////////////////////////////////////////////
    // 
    // return: TzCommandError unbedingter Rückgabewert
    //

    internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
    {
      // The base filter tables are produced first; the three tables below are added after them.
      TzCommandError error = base.GetFilter(TZ_CI, dtFilter);

      if (error != TzCommandError.ok)
        return error;

      // One manager is reused for each lookup that the request does not already answer.
      TzDBManager dbManager = new TzDBManager(TZ_CI, false);
      DataTable dtIsDefault = null;

      // report
      if (TzDataManager.CheckInputValues(TZ_CI, TzTable.IS_Default, 1, new TzFilter(typeof(TzReportTitleFilter)).Empty | TzIsDefaultFilter.inclSenderAddressIR | TzIsDefaultFilter.isLeftPositionIR | TzIsDefaultFilter.isVATIncludedIR | TzIsDefaultFilter.useTotalRow1IR | TzIsDefaultFilter.useVATIR) == TzCommandError.ok)
      {
        // Flags sent in the request win over the stored ones; Copy gives a new table instance, so
        // the request's own table is not handed on.
        dtIsDefault = TZ_CI.ds_in.Tables["IsDefault"].Copy();
      }
      else
      {
        dbManager.Table = TzTable.IS_Default;
        // Only the five invoice-report flags are selected from the client's default-settings row.
        dbManager.SelFlt = dbManager.SelFlt.Empty | TzIsDefaultFilter.inclSenderAddressIR | TzIsDefaultFilter.isLeftPositionIR | TzIsDefaultFilter.isVATIncludedIR | TzIsDefaultFilter.useTotalRow1IR | TzIsDefaultFilter.useVATIR;
        dbManager.Criteria.Add(TzIsDefaultFilter.clientFID, TzSQLOperator.Equals, TZ_CI.ClientID, true);

        error = dbManager.dbSelect(out dtIsDefault);

        if (error != TzCommandError.ok)
          return error;
      }

      // title
      DataTable dtReportTitle = null;

      // Same choice for titles: titles in the request are used as they are, otherwise every stored
      // title column is read.
      if (TzDataManager.CheckInputValues(TZ_CI, TzTable.ReportTitle, -1, new TzFilter(typeof(TzReportTitleFilter)).All ^ TzReportTitleFilter.Empty) == TzCommandError.ok)
      {
        dtReportTitle = TZ_CI.ds_in.Tables["ReportTitle"].Copy();
      }
      else
      {
        dbManager.Table = TzTable.ReportTitle;
        dbManager.SelFlt = dbManager.SelFlt.All;
        dbManager.Criteria.Add(TzReportTitleFrnFilter.Empty, TzSQLOperator.Equals, TZ_CI.ClientID, true);

        error = dbManager.dbSelect(out dtReportTitle);

        if (error != TzCommandError.ok)
          return error;
      }

      // language
      DataTable dtLanguage = null;

      // Languages are always read from the database for the current client; the request is never
      // consulted for them.
      dbManager.Table = TzTable.Language;
      dbManager.SelFlt = dbManager.SelFlt.All;
      dbManager.Criteria.Add(TzLanguageFilter.clientFID, TzSQLOperator.Equals, TZ_CI.ClientID, true);

      error = dbManager.dbSelect(out dtLanguage);

      if (error != TzCommandError.ok)
        return error;

      // The three tables are added as flags, languages, then titles.
      AddOutReportFilterTable(TZ_CI, dtIsDefault);
      AddOutReportFilterTable(TZ_CI, dtLanguage);
      AddOutReportFilterTable(TZ_CI, dtReportTitle);

      // Every failing step returned earlier, so error is ok here.
      return error;
    }

    ////////////////////////////////////////////////////////
    // Funktionsblock Report: Daten
    ////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////
    // Method: GetDataMember
    /////////////////////////////////////////////////////////
    //
    // Summary: Gets the outreport data.
    //
    /////////////////////////////////////////////////////////
    //
    // Parameter: TZ_CI : ref: the client information
    //
    /////////////////////////////////////////////////////////
    // 
    // return: TzCommandError unbedingter Rückgabewert
    //

    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      // Starts as unknown and is overwritten by the first select.
      TzCommandError error = TzCommandError.unknown;

      // invoice
      DataTable dtInvoice = null;

      // The manager is created for the Invoice table, and the same manager is then reused for
      // every later query in this method.
      TzDBManager dbManager = new TzDBManager(TZ_CI, TzTable.Invoice);
      dbManager.Table = TzTable.Invoice;
      dbManager.SelFlt = dbManager.SelFlt.All;

      // FrnFlt names the foreign-key columns resolved with the invoice; it is built from Empty, so
      // only the listed keys, including the values given only as numbers, are included.
      dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzInvoiceFrnFilter.languageFID | TzInvoiceFrnFilter.locationFID | TzInvoiceFrnFilter.partyFID | TzInvoiceFrnFilter.paymentMethodFID | TzInvoiceFrnFilter.paymentPeriodFID | TzInvoiceFrnFilter.paymentTypeFID | TzInvoiceFrnFilter.periodFID | TzInvoiceFrnFilter.personFID | TzInvoiceFrnFilter.subLocationFID | TzInvoiceFrnFilter.varCol1FID | TzInvoiceFrnFilter.varCol2FID | TzInvoiceFrnFilter.varCol3FID | TzInvoiceFrnFilter.varCol4FID | TzInvoiceFrnFilter.varCol5FID | TzInvoiceFrnFilter.varCol6FID | TzInvoiceFrnFilter.varCol7FID | TzInvoiceFrnFilter.varCol8FID | TzInvoiceFrnFilter.varCol9FID | TzInvoiceFrnFilter.varSel1FID | TzInvoiceFrnFilter.varSel2FID | TzInvoiceFrnFilter.varSel3FID | TzInvoiceFrnFilter.varSel4FID | TzInvoiceFrnFilter.varSel5FID | TzInvoiceFrnFilter.varSel6FID | TzInvoiceFrnFilter.varSel7FID | TzInvoiceFrnFilter.varSel8FID | TzInvoiceFrnFilter.visitorFID | TzInvoiceFrnFilter.invPartyAddressFID | TzInvoiceFrnFilter.invPartySheetFID | TzInvoiceFrnFilter.personUserFID | TzInvoiceFrnFilter.userFID | TzInvoiceFrnFilter.groupFID | TzInvoiceFrnFilter.varSelld1FID | TzInvoiceFrnFilter.varSelld2FID | TzInvoiceFrnFilter.varSelld3FID | TzInvoiceFrnFilter.varSelld4FID | TzInvoiceFrnFilter.varSelld5FID | TzInvoiceFrnFilter.varSelld6FID | TzInvoiceFrnFilter.varSelld7FID | TzInvoiceFrnFilter.varSelld8FID | TzInvoiceFrnFilter.personPartyAddressFID | TzInvoiceFrnFilter.personPartySheetFID | TzInvoiceFrnFilter.personRFID | TzInvoiceFrnFilter.vatFID | TzInvoiceFrnFilter.varFlg1FID | TzInvoiceFrnFilter.varFlg2FID | TzInvoiceFrnFilter.varFlg3FID | TzInvoiceFrnFilter.RFID | TzInvoiceFrnFilter.propertyFID | TzInvoiceFrnFilter.dossierFID | TzInvoiceFrnFilter.processFID | TzInvoiceFrnFilter.eventFID | TzInvoiceFrnFilter.subEventFID | TzInvoiceFrnFilter.connectedDocumentFID | TzInvoiceFrnFilter.companyVATFID | TzInvoiceFrnFilter.partyVATFID | (TzInvoiceFrnFilter)101 | (TzInvoiceFrnFilter)102 | (TzInvoiceFrnFilter)103 | (TzInvoiceFrnFilter)104 | (TzInvoiceFrnFilter)105 | (TzInvoiceFrnFilter)106 | (TzInvoiceFrnFilter)107 | (TzInvoiceFrnFilter)110 | (TzInvoiceFrnFilter)111;

      // Selects the one invoice whose ID is the filter's invoiceID; if that was never set,
      // Guid.Empty is used and normally no row comes back.
      dbManager.Criteria.Add(TzInvoiceFilter.Invoice, TzSQLOperator.Equals, (Guid)FilterRow["invoiceID"], true);

      // Passes the client's fiscal year to the invoice select as a parameter.
      dbManager.SetParam(TzFieldParam.fiscalYearFID, TZ_CI.FiscalYearID);

      error = dbManager.dbSelect(out dtInvoice);

      if (error != TzCommandError.ok)
        return error;

      // is default
      DataTable dtIsDefault = null;
      // Flags come from the request when present, otherwise from the client's stored defaults, as
      // in GetFilter.
      if (TzDataManager.CheckInputValues(TZ_CI, TzTable.IS_Default, 1, new TzFilter(typeof(TzReportTitleFilter)).Empty | TzIsDefaultFilter.inclSenderAddressIR | TzIsDefaultFilter.isLeftPositionIR | TzIsDefaultFilter.isVATIncludedIR | TzIsDefaultFilter.useTotalRow1IR | TzIsDefaultFilter.useVATIR) == TzCommandError.ok)
      {
        dtIsDefault = TZ_CI.ds_in.Tables["IsDefault"].Copy();
      }
      else
      {
        dbManager.Table = TzTable.IS_Default;
        dbManager.SelFlt = dbManager.SelFlt.Empty | TzIsDefaultFilter.inclSenderAddressIR | TzIsDefaultFilter.isLeftPositionIR | TzIsDefaultFilter.isVATIncludedIR | TzIsDefaultFilter.useTotalRow1IR | TzIsDefaultFilter.useVATIR;
        dbManager.Criteria.Add(TzIsDefaultFilter.clientFID, TzSQLOperator.Equals, TZ_CI.ClientID, true);

        error = dbManager.dbSelect(out dtIsDefault);

        if (error != TzCommandError.ok)
          return error;
      }

      // client
      DataTable dtClient = null;

      // Reads only the client's vatSimplefied flag and its language key; Rows[0] of this result is
      // used below, so the client row is expected to exist.
      dbManager.Table = TzTable.Client;
      dbManager.SelFlt = dbManager.SelFlt.Empty | TzClientFilter.vatSimplefied;
      dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzClientFrnFilter.languageFID;

      dbManager.Criteria.Add(TzClientFilter.clientID, TzSQLOperator.Equals, TZ_CI.ClientID, true);

      error = dbManager.dbSelect(out dtClient);

      if (error != TzCommandError.ok)
        return error;

      // posting
      DataTable dtPosting = null;

      dbManager.Table = TzTable.Posting;
      dbManager.SelFlt = dbManager.SelFlt.All;
      dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzPostingFrnFilter.accountFID | TzPostingFrnFilter.accPeriodFID | TzPostingFrnFilter.invoiceFID | TzPostingFrnFilter.invPeriodFID | TzPostingFrnFilter.postingTypeFID | TzPostingFrnFilter.transactionFID | TzPostingFrnFilter.transPeriodFID | TzPostingFrnFilter.vatAccountFID | TzPostingFrnFilter.vatFID;
      // Postings are matched on their transaction being the invoice ID, so all postings booked
      // under this invoice are loaded.
      dbManager.Criteria.Add(TzPostingFilter.Transaction, TzSQLOperator.Equals, (Guid)FilterRow["invoiceID"], true);
      error = dbManager.dbSelect(out dtPosting);

      if (error != TzCommandError.ok)
        return error;

      // VatSimplefied CHECK: all transactions must have same vat!
      if ((bool)dtClient.Rows[0]["vatSimplefied"])
      {
        int lastVatID = (int)TzFKs.None;

        foreach (DataRow drPosting in dtPosting.Rows)
        {
          if ((Guid)drPosting["transactionFID"] == (Guid)drPosting["invoiceFID"])
          {
            if (lastVatID != (int)TzFKs.None && (int)drPosting["vatFID"] != (int)TzFKs.None && lastVatID != (int)drPosting["vatFID"])
            {
              return TzCommandError.vatSimplifiedConflict;
            }
            // The first key seen, None included, becomes the reference; while it stays None, the
            // next key replaces it.
            if (lastVatID == (int)TzFKs.None)
              lastVatID = (int)drPosting["vatFID"];
          }
        }
      }

      // With no invoice row, partyFID stays None and the party, debtor and creditor selects run
      // with that value.
      int partyFID = (int)TzFKs.None;
      if (dtInvoice.Rows.Count > 0)
        partyFID = (int)dtInvoice.Rows[0]["partyFID"];

      // invoice party with its language
      DataTable dtParty = null;

      dbManager.Table = TzTable.Party;
      dbManager.SelFlt = dbManager.SelFlt.All;
      dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzPartyFrnFilter.languageFID;
      dbManager.Criteria.Add(TzPartyFilter.partyID, TzSQLOperator.Equals, partyFID, true);

      error = dbManager.dbSelect(out dtParty);

      if (error != TzCommandError.ok)
        return error;

      // debtor
      DataTable dtDebtor = null;

      dbManager.Table = TzTable.Debtor;
      dbManager.SelFlt = dbManager.SelFlt.All;
      dbManager.Criteria.Add(TzDebtorFilter.partyFID, TzSQLOperator.Equals, partyFID, true);

      error = dbManager.dbSelect(out dtDebtor);

      if (error != TzCommandError.ok)
        return error;

      // creditor
      DataTable dtCreditor = null;

      dbManager.Table = TzTable.Creditor;
      dbManager.SelFlt = dbManager.SelFlt.All;
      dbManager.Criteria.Add(TzCreditorFilter.partyFID, TzSQLOperator.Equals, partyFID, true);

      error = dbManager.dbSelect(out dtCreditor);

      if (error != TzCommandError.ok)
        return error;

      // The party's language picks the stored titles below; None is used when no party row was
      // found.
      int invPartyLanguageFID = (int)TzFKs.None;
      if (dtParty.Rows.Count > 0)
        invPartyLanguageFID = (int)dtParty.Rows[0]["languageFID"];

      // report - title
      DataTable dtReportTitle = null;
      // Titles sent in the request are used as they are; otherwise the stored titles for the
      // party's language are read.
      if (TzDataManager.CheckInputValues(TZ_CI, TzTable.ReportTitle, -1, new TzFilter(typeof(TzReportTitleFilter)).All ^ TzReportTitleFilter.Empty) == TzCommandError.ok)
      {
        dtReportTitle = TZ_CI.ds_in.Tables["ReportTitle"].Copy();
      }
      else
      {
        dbManager.Table = TzTable.ReportTitle;
        dbManager.SelFlt = dbManager.SelFlt.All;
        dbManager.Criteria.Add(TzReportTitleFilter.languageFID, TzSQLOperator.Equals, invPartyLanguageFID, true);
        error = dbManager.dbSelect(out dtReportTitle);

        if (error != TzCommandError.ok)
          return error;
      }

      // add title to invoice
      foreach (DataColumn column in dtReportTitle.Columns)
      {
        // Every title column is added with a title_ prefix so it cannot clash with an invoice
        // column of the same name; the columns are added even when no values can be copied.
        dtInvoice.Columns.Add("title_" + column.ColumnName, column.DataType);

        // Values are copied only when both the invoice and the titles have a row, and only from
        // the first title row.
        if (dtInvoice.Rows.Count > 0 && dtReportTitle.Rows.Count > 0)
          dtInvoice.Rows[0]["title_" + column.ColumnName] = dtReportTitle.Rows[0][column];
      }

      // add isDefault fields to invoice
      dtInvoice.Columns.Add("inclSenderAddressIR", typeof(Boolean));
      // The flag columns always exist on the invoice table, so the report sees the same schema
      // whether or not the invoice was found.
      dtInvoice.Columns.Add("isLeftPositionIR", typeof(Boolean));
      dtInvoice.Columns.Add("isVATIncludedIR", typeof(Boolean));
      dtInvoice.Columns.Add("useTotalRow1IR", typeof(Boolean));
      dtInvoice.Columns.Add("useVATIR", typeof(Boolean));

      if (dtInvoice.Rows.Count > 0)
      {
        // Requires at least one default-settings row whenever the invoice exists; the first row's
        // values are copied onto the invoice row.
        dtInvoice.Rows[0]["inclSenderAddressIR"] = dtIsDefault.Rows[0]["inclSenderAddressIR"];
        dtInvoice.Rows[0]["isLeftPositionIR"] = dtIsDefault.Rows[0]["isLeftPositionIR"];
        dtInvoice.Rows[0]["isVATIncludedIR"] = dtIsDefault.Rows[0]["isVATIncludedIR"];
        dtInvoice.Rows[0]["useTotalRow1IR"] = dtIsDefault.Rows[0]["useTotalRow1IR"];
        dtInvoice.Rows[0]["useVATIR"] = dtIsDefault.Rows[0]["useVATIR"];
      }

      // setup relations
      dtPosting.Columns["transactionFID"].ColumnName = "invoiceRel";
      // Postings' transactionFID and the invoice's ID are renamed to the same name, invoiceRel, so
      // every table below links on one column name.
      dtInvoice.Columns["invoiceID"].ColumnName = "invoiceRel";
      // Party, debtor and creditor get a new empty invoiceRel column; only their first row is
      // filled with the invoice ID, so further rows are not linked.
      dtParty.Columns.Add("invoiceRel", typeof(Guid));
      dtDebtor.Columns.Add("invoiceRel", typeof(Guid));
      dtCreditor.Columns.Add("invoiceRel", typeof(Guid));

      if (dtParty.Rows.Count > 0)
        dtParty.Rows[0]["invoiceRel"] = (Guid)FilterRow["invoiceID"];

      // Links the party table to the invoice table through invoiceRel.
      AddRelation(dtParty.Columns["invoiceRel"], dtInvoice.Columns["invoiceRel"]);

      // Only one of debtor or creditor is linked to the party and added to the output; the other
      // table is loaded but not used.
      if (PersonRole == TzPersonRole.Debtor)
      {
        if (dtDebtor.Rows.Count > 0)
          dtDebtor.Rows[0]["invoiceRel"] = (Guid)FilterRow["invoiceID"];

        AddRelation(dtParty.Columns["invoiceRel"], dtDebtor.Columns["invoiceRel"]);

        AddOutReportTable(TZ_CI, dtDebtor);
      }
      else
      {
        if (dtCreditor.Rows.Count > 0)
          dtCreditor.Rows[0]["invoiceRel"] = (Guid)FilterRow["invoiceID"];

        AddRelation(dtParty.Columns["invoiceRel"], dtCreditor.Columns["invoiceRel"]);

        AddOutReportTable(TZ_CI, dtCreditor);
      }

      // vat list
      Dictionary<decimal, decimal[]> vatSumDict = new Dictionary<decimal, decimal[]>();
      Dictionary<decimal, decimal[]> vatFcSumDict = new Dictionary<decimal, decimal[]>();

      // decribes cc posting row
      dtPosting.Columns.Add("isCCPosting", typeof(bool));

      foreach (DataRow postingRow in dtPosting.Rows)
      {
        // Every posting gets the flag, not only those with a VAT account.
        postingRow["isCCPosting"] = (TzPostingType)postingRow["postingTypeFID"] == TzPostingType.CCPosting;

        // Only postings with a VAT account count towards the VAT totals.
        if ((int)postingRow["vatAccountFID"] != (int)TzFKs.None)
        {
          // get all vat row
          decimal vatPercent = (decimal)postingRow["vatPercent"];
          // fix credits
          int vatCorrection = (bool)postingRow["isDebit"] ? -1 : 1;
          // Debit postings are negated and credits kept. Example at 8%: a debit of 100 with VAT 8
          // gives -100/-8, then a credit of 50 with VAT 4 adds +50/+4, leaving -50/-4 for that
          // rate.
          decimal vatNetValue = (decimal)postingRow["amount"] * vatCorrection;
          decimal vatAmount = (decimal)postingRow["vatAmount"] * vatCorrection;
          decimal vatFcNetValue = (decimal)postingRow["fcAmount"] * vatCorrection;
          decimal vatFcAmount = (decimal)postingRow["vatFcAmount"] * vatCorrection;

          // Both dictionaries gain a key at the same time, so each rate in vatSumDict can always
          // be looked up in vatFcSumDict below.
          if (!vatSumDict.ContainsKey(vatPercent))
          {
            vatSumDict.Add(vatPercent, new decimal[] { vatNetValue, vatAmount });
            vatFcSumDict.Add(vatPercent, new decimal[] { vatFcNetValue, vatFcAmount });
          }
          else
          {
            // The arrays are changed in place, so the running sums stay inside the dictionaries.
            vatSumDict[vatPercent][0] += vatNetValue;
            vatSumDict[vatPercent][1] += vatAmount;
            vatFcSumDict[vatPercent][0] += vatFcNetValue;
            vatFcSumDict[vatPercent][1] += vatFcAmount;
          }
        }
      }

      // One output row per distinct VAT rate; rows follow the dictionary's enumeration order,
      // which is not sorted by rate.
      DataTable dtVATAmount = new DataTable("VATAmounts");
      dtVATAmount.Columns.Add("vatRate", typeof(decimal));
      dtVATAmount.Columns.Add("netAmount", typeof(decimal));
      dtVATAmount.Columns.Add("vatAmount", typeof(decimal));
      dtVATAmount.Columns.Add("netAmountFc", typeof(decimal));
      dtVATAmount.Columns.Add("vatAmountFc", typeof(decimal));
      dtVATAmount.Columns.Add("invoiceRel", typeof(Guid));

      foreach (decimal vatRate in vatSumDict.Keys)
      {
        DataRow newRow = dtVATAmount.NewRow();
        dtVATAmount.Rows.Add(newRow);

        newRow["vatRate"] = vatRate;
        newRow["netAmount"] = vatSumDict[vatRate][0];
        newRow["vatAmount"] = vatSumDict[vatRate][1];
        newRow["netAmountFc"] = vatFcSumDict[vatRate][0];
        newRow["vatAmountFc"] = vatFcSumDict[vatRate][1];
        // Each row carries the invoice ID so it links to the invoice through invoiceRel.
        newRow["invoiceRel"] = (Guid)FilterRow["invoiceID"];
      }

      // Postings and VAT totals are both linked under the invoice through invoiceRel.
      AddRelation(dtInvoice.Columns["invoiceRel"], dtPosting.Columns["invoiceRel"]);
      AddRelation(dtInvoice.Columns["invoiceRel"], dtVATAmount.Columns["invoiceRel"]);

      // out report tables
      AddOutReportTable(TZ_CI, dtInvoice);
      AddOutReportTable(TZ_CI, dtPosting);
      AddOutReportTable(TZ_CI, dtVATAmount);

      // dataMember
      m_dataMember = dtParty;

      // Every failing query returned earlier, so reaching here means the data is complete.
      return TzCommandError.ok;
    }
  }
}
