/*
 * Builds the data for a new payment from invoices chosen by the client, all within one request and
 * without posting anything. GeneratePayment reads the invoice IDs from the input DataSet, checks
 * rights, clamps the transaction date, loads the invoices and checks that they share one person
 * role. From how many debtors the invoices involve, it picks a deposit/check payment or a payment
 * order. It then calls SelectPayment to add the supporting tables for that type. Every step
 * returns its TzCommandError as soon as it is not DataFound, so tables added to the output before
 * a failure stay there.
 */
#pragma warning disable CS1591
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ZenveRa;
using IxtaVik;

#endregion

namespace JalraRex
{
  internal partial class OnPayment : SQLTransaction
  {
    /// <summary>
    /// Fills TZ_CI.ds_out with the tables a payment of the type in row 0 of dtPayment needs:
    /// currencies, then tables chosen by paymentTransactionTypeFID, then the language text for the
    /// matching joker type. dtPayment must have at least one row whose paymentTransactionTypeFID
    /// and personRoleFID hold ints. The same TzDBManager is reused for every query, so each query
    /// sets its own table and filters first. Returns DataFound on success; otherwise the first
    /// error code met.
    /// </summary>
    private static TzCommandError SelectPayment(TzNetClient TZ_CI, DataTable dtPayment, Guid guidPaymentID, bool withAdditionalData)
    {
      TzCommandError tzCmdErr = TzCommandError.DataFound;
      DataRow rwPayment = dtPayment.Rows[0];
      TzPaymentTransactionType paymentType = (TzPaymentTransactionType)rwPayment["paymentTransactionTypeFID"];
      TzPersonRole personRole = (TzPersonRole)rwPayment["personRoleFID"];
      DataTable ds = null;
      TzDBManager mgr = new TzDBManager(TZ_CI, false);
      DataTable tbLanguageText = null;
      // Stays DepositOrCheck when paymentType matches no case, so the language text of that type
      // is still loaded.
      TzJokerType jokerType = TzJokerType.DepositOrCheck;

      ds = null;
      //currency
      mgr.Table = (Enum)TzTable.Currency;
      // Starting from Empty and OR-ing flags limits the select to these currency columns; only
      // currencies of the current client are read.
      mgr.SelFlt = mgr.SelFlt.Empty | TzCurrencyFilter.ID | TzCurrencyFilter.Rounding | TzCurrencyFilter.Ign | TzCurrencyFilter.Iso4217Code;
      mgr.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      tzCmdErr = mgr.dbSelect(out ds);
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;
      // Currencies go out for every payment type, before the type-specific tables.
      TZ_CI.AddOutTable(ds, (DataSet)null, true);

      switch (paymentType)
      {
        case TzPaymentTransactionType.DepositOrCheck:
          jokerType = TzJokerType.DepositOrCheck;
          {
            DataTable tbMoneyAccountTable = null;
            //money account ptype
            DataTable tmpTbMoneyaccount = null;
            mgr.Table = (Enum)TzTable.Posting;
            mgr.SelFlt = mgr.SelFlt.All;
            // Reads the postings linked to this payment ID; GeneratePayment passes Guid.Empty
            // here.
            mgr.Criteria.Add(TzPostingFilter.PaymentFID, TzSQLOperator.Equal, guidPaymentID, true);
            tzCmdErr = mgr.dbSelect(out tmpTbMoneyaccount);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            // The posting rows are handed to OnAT.GetAccountTable, which fills
            // tbMoneyAccountTable; the table is named MoneyAccount before it goes out.
            tzCmdErr = OnAT.GetAccountTable(TZ_CI, TzTransactionType.Undefined, null, false, false, tmpTbMoneyaccount, ref tbMoneyAccountTable);

            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            tbMoneyAccountTable.TableName = "MoneyAccount";
            if (tbMoneyAccountTable != null)
              TZ_CI.ds_out.Tables.Add(tbMoneyAccountTable);


            // Party data is loaded only when requested; GeneratePayment passes its isPaymentDocu
            // flag here, which is true unless the input transaction says otherwise.
            if (withAdditionalData)
            {
              DataTable tbDebtorTable = null;
              // Reset clears the settings of the posting query before the party query is built.
              mgr.Reset();
              mgr.Table = (Enum)TzTable.Party;
              switch (personRole)
              {
                case TzPersonRole.Customer:
                  // Customer and creditor selects read the same party columns and differ only in
                  // the joined debtor or creditor account and pay-method columns.
                  mgr.SelFlt = mgr.SelFlt.Empty | TzPartyFilter.ID | TzPartyFilter.Name | TzPartyFilter.Childs | TzPartyFilter.IDFactorer | TzPartyFilter.DunningBlock | TzPartyFilter.Remarks | TzPartyFilter.IsEInvoicing | TzPartyFilter.TicketPrinter;
                  mgr.FrnFlt = mgr.FrnFlt.Empty | TzPartyFrnFilter.DebtorAccountFID | TzPartyFrnFilter.DebtorPaymethodFID;
                  mgr.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                  mgr.Criteria.Add(TzPartyFrnFilter.PartyIsCreditorCheck, TzSQLOperator.Equal, false, true);
                  mgr.Order.Add(TzPartyFilter.IDFactorer);
                  tzCmdErr = mgr.dbSelect(out tbDebtorTable);
                  if (tzCmdErr != TzCommandError.DataFound)
                    return tzCmdErr;

                  // Renaming to accountFID and payMethodFID gives the debtor and creditor variants
                  // one column layout, so the output table looks the same for both roles.
                  tbDebtorTable.Columns["debtorAccountFID"].ColumnName = "accountFID";
                  tbDebtorTable.Columns["debtorPaymethodFID"].ColumnName = "payMethodFID";
                  break;
                case TzPersonRole.Creditor:
                  mgr.SelFlt = mgr.SelFlt.Empty | TzPartyFilter.ID | TzPartyFilter.Name | TzPartyFilter.Childs | TzPartyFilter.IDFactorer | TzPartyFilter.DunningBlock | TzPartyFilter.Remarks | TzPartyFilter.IsEInvoicing | TzPartyFilter.TicketPrinter;
                  mgr.FrnFlt = mgr.FrnFlt.Empty | TzPartyFrnFilter.CreditorAccountFID | TzPartyFrnFilter.CreditorPaymethodFID;
                  mgr.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                  mgr.Criteria.Add(TzPartyFrnFilter.PartyIscreditorCheckFID2, TzSQLOperator.Equal, false, true);
                  mgr.Order.Add(TzPartyFilter.IDFactorer);
                  tzCmdErr = mgr.dbSelect(out tbDebtorTable);
                  if (tzCmdErr != TzCommandError.DataFound)
                    return tzCmdErr;

                  tbDebtorTable.Columns["creditorAccountFID"].ColumnName = "accountFID";
                  tbDebtorTable.Columns["creditorPaymethodFID"].ColumnName = "payMethodFID";
                  break;
                // Only Customer and Creditor have a party query; any other role ends the call with
                // InvalidTransferParams.
                default:
                  return TzCommandError.InvalidTransferParams;
              }

              TZ_CI.ds_out.Tables.Add(tbDebtorTable);
            }

            break;
          }
        case TzPaymentTransactionType.PaymentOrder:
          jokerType = TzJokerType.Payment;
          {
            //paymentOrder
            DataTable tbPaymentOrder = null;
            // For a payment order, guidPaymentID is read as the ID of a payment run.
            mgr.Table = (Enum)TzTable.PaymentRun;
            mgr.SelFlt = mgr.SelFlt.All;
            mgr.FrnFlt = mgr.FrnFlt.All;
            mgr.Criteria.Add(TzPaymentRunFilter.ID, TzSQLOperator.Equal, guidPaymentID, true);
            tzCmdErr = mgr.dbSelect(out tbPaymentOrder);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            List<int> bankAccountIDs = null;
            if (tbPaymentOrder != null && tbPaymentOrder.Rows.Count > 0)
            {
              // A fee column set to 0 on the first row is added to the payment run table before it
              // goes out.
              tbPaymentOrder.Columns.Add("fee", typeof(decimal));
              tbPaymentOrder.Rows[0]["fee"] = 0;

              TZ_CI.ds_out.Tables.Add(tbPaymentOrder);
              bankAccountIDs = new List<int>();
              // The first payment run row supplies the bank account to load; with no row the list
              // stays null and is passed on as null.
              bankAccountIDs.Add((int)tbPaymentOrder.Rows[0]["bankAccountFID"]);
            }

            DataTable tbBankAccount = null;
            tzCmdErr = TZ_CI.bllGetBankAccountTable(true, bankAccountIDs, ref tbBankAccount);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            TZ_CI.AddOutTable(tbBankAccount, (DataSet)null, true);

            //payment term detail
            DataTable tbPayTermDetail = null;
            mgr.Table = (Enum)TzTable.PayTermDetail;
            mgr.SelFlt = mgr.SelFlt.All;
            // Loads all payment term details of the current client, not only those linked to this
            // run.
            mgr.Criteria.Add(TzPayTermDetailFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            tzCmdErr = mgr.dbSelect(out tbPayTermDetail);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            TZ_CI.AddOutTable(tbPayTermDetail, (DataSet)null, true);

            //paymentOrder
            Guid paymentOrderID = Guid.Empty;

            // A paymentOrderID given in an input PaymentOrder table takes precedence; otherwise
            // the newest order transaction of the run is looked up.
            if (CheckOnInputValues(TZ_CI.ds_in, "PaymentOrder", -1, new object[] { "paymentOrderID", "System.Guid" }) == TzCommandError.DataFound)
              paymentOrderID = (Guid)TZ_CI.ds_in.Tables["PaymentOrder"].Rows[0]["paymentOrderID"];
            else
            {
              mgr.Table = (Enum)TzTable.PaymentOrderTransaction;
              mgr.TopValue = 1;
              mgr.FrnFlt = mgr.FrnFlt.Empty | TzPaymentOrderTransactionFrnFilter.ID;
              mgr.Criteria.Add(TzPaymentOrderTransactionFrnFilter.PaymentRunFID, TzSQLOperator.Equal, guidPaymentID, true);
              // Sorting by SPaymentFID descending with TopValue 1 yields the single transaction
              // with the highest SPaymentFID in this run.
              mgr.Order.Add(TzPaymentOrderTransactionFrnFilter.SPaymentFID, SortOrder.Descending);
              TzDataTable tmpTbSPayment;
              tzCmdErr = mgr.dbSelect(out tmpTbSPayment);
              if (tzCmdErr != TzCommandError.DataFound)
                return tzCmdErr;

              // TopValue goes back to 0 so the following selects on the same manager are not
              // capped at one row.
              mgr.TopValue = 0;
              if (tmpTbSPayment.Rows.Count > 0)
                paymentOrderID = tmpTbSPayment.Rows[0][TzPaymentOrderTransactionFrnFilter.ID].GuidValue;
            }

            // With no order ID from input or lookup, no order transaction or order invoice tables
            // are added.
            if (paymentOrderID != Guid.Empty)
            {
              mgr.Table = (Enum)TzTable.PaymentOrderTransaction;
              mgr.SelFlt = mgr.SelFlt.All;
              mgr.Criteria.Add(TzPaymentOrderTransactionFrnFilter.ID, TzSQLOperator.Equal, paymentOrderID, true);
              mgr.Criteria.Add(TzPaymentOrderTransactionFrnFilter.PaymentRunFID, TzSQLOperator.Equal, guidPaymentID, true);
              TzDataTable tbSPaymentOrderTransaction;
              tzCmdErr = mgr.dbSelect(out tbSPaymentOrderTransaction);
              if (tzCmdErr != TzCommandError.DataFound)
                return tzCmdErr;

              mgr.Table = TzTable.PaymentOrderInvoice;
              mgr.SelFlt = mgr.SelFlt.All;
              // Order invoices are matched on both the order ID and the run ID, the same pair used
              // for the order transaction select.
              mgr.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.ID, TzSQLOperator.Equal, paymentOrderID, true);
              mgr.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentRunFID, TzSQLOperator.Equal, guidPaymentID, true);
              TzDataTable tbSPaymentOrderInvoice;
              tzCmdErr = mgr.dbSelect(out tbSPaymentOrderInvoice);
              if (tzCmdErr != TzCommandError.DataFound)
                return tzCmdErr;

              TZ_CI.AddOutTable(tbSPaymentOrderTransaction);
              TZ_CI.AddOutTable(tbSPaymentOrderInvoice);
            }

            break;
          }
        case TzPaymentTransactionType.EsrPay:
          jokerType = TzJokerType.Esr;
          // ESR payments are always treated as customer payments, whatever role the payment row
          // carries.
          personRole = TzPersonRole.Customer;
          {
            DataTable tbPaymentRun = null;
            mgr.Table = (Enum)TzTable.PaymentRun;
            mgr.SelFlt = mgr.SelFlt.All;
            mgr.FrnFlt = mgr.FrnFlt.All;
            mgr.Criteria.Add(TzPaymentRunFilter.ID, TzSQLOperator.Equal, guidPaymentID, true);
            tzCmdErr = mgr.dbSelect(out tbPaymentRun);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            List<int> bankAccountIDs = null;
            if (tbPaymentRun != null && tbPaymentRun.Rows.Count > 0)
            {
              TZ_CI.ds_out.Tables.Add(tbPaymentRun);
              bankAccountIDs = new List<int>();
              bankAccountIDs.Add((int)tbPaymentRun.Rows[0]["bankAccountFID"]);
            }

            DataTable tbBankAccount = null;
            tzCmdErr = TZ_CI.bllGetBankAccountTable(true, bankAccountIDs, ref tbBankAccount);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            TZ_CI.AddOutTable(tbBankAccount, (DataSet)null, true);
            // GetESRDetail reads the input and writes its ESR tables into the same output DataSet.
            tzCmdErr = GetESRDetail(TZ_CI.ds_in, TZ_CI.ds_out, TZ_CI);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            break;
          }
      }

      // *** language text

      tzCmdErr = OnDefaultText.GetTextByType(TZ_CI, jokerType, ref tbLanguageText);
      // jokerType, set by the switch above, picks the set of default texts loaded into
      // tbLanguageText.
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;

      if (tbLanguageText != null)
      {
        string text, input;
        text = input = string.Empty;

        // Scans every row: textIndex 1 goes into text and textIndex 2 into input; if an index
        // occurs more than once, the last row with it wins.
        foreach (DataRow dr in tbLanguageText.Rows)
        {
          if ((int)dr["textIndex"] == 1)
            text = dr["text"].ToString();

          if ((int)dr["textIndex"] == 2)
            input = dr["text"].ToString();
        }

        // The loaded rows are replaced by one new row whose text column holds the textIndex 2
        // text, so that is what goes out; other columns of that row stay unset.
        tbLanguageText.Rows.Clear();
        tbLanguageText.Rows.Add(tbLanguageText.NewRow());
        tbLanguageText.Rows[0]["text"] = input;
        TZ_CI.AddOutTable(tbLanguageText, (DataSet)null, true);
      }

      return TzCommandError.DataFound;
    }

    //------------------------------------------------------------------
    internal static TzCommandError GeneratePayment(TzNetClient TZ_CI)
    {
      //check invoice exist
      TzCommandError tzCmdErr = CheckOnInputValues(TZ_CI.ds_in, "Invoice", -1, new object[] { "invoiceID", "System.Guid" });
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;

      // Defaults to true and is replaced by IsDocumentType of the first input Transaction row when
      // one is sent; the flag decides whether SelectPayment loads party data.
      bool isPaymentDocu = true;
      DataTable tbInTr = TZ_CI.ds_in.Tables["Invoice"];
      //transfered transaction
      DataTable tmpTbTransaction = TZ_CI.GetDataTableIn(TzTable.Transaction);
      if (tmpTbTransaction != null && tmpTbTransaction.Rows.Count > 0)
      {
        TzDataRow rwTransaction = new TzDataRow(tmpTbTransaction.Rows[0]);
        isPaymentDocu = rwTransaction[TzTransactionFrnFilter.IsDocumentType].BooleanValue;
      }

      //get box
      bool blnPayIn = TZ_CI.Access(TzAccessArea.PayInInvoice, TzAccessMethod.Add);
      bool blnPayOut = TZ_CI.Access(TzAccessArea.PayOutInvoice, TzAccessMethod.Add);

      // The user needs Add rights on at least one of pay-in or pay-out invoices.
      if (!(blnPayIn || blnPayOut))
        return TzCommandError.NoPermission;

      DateTime tmpTransactionDate;
      DateTime tmpMinDate = DateTime.Now;
      DateTime tmpMaxDate = DateTime.Now;

      tmpTransactionDate = DateTime.Today;

      // GetDates supplies the allowed date range; the initial DateTime.Now values are overwritten
      // through the ref parameters.
      tzCmdErr = GetDates(TZ_CI, ref tmpMinDate, ref tmpMaxDate);
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;

      // The date starts at today and is clamped into the range: if today lies after the max date,
      // the max date is used, and if before the min date, the min date.
      if (tmpTransactionDate < tmpMinDate)
        tmpTransactionDate = tmpMinDate;

      if (tmpTransactionDate > tmpMaxDate)
        tmpTransactionDate = tmpMaxDate;

      // get invoices

      TzDBManager mgr = new TzDBManager(TZ_CI, TzTable.Invoice);
      mgr.SelFlt = mgr.SelFlt.All;
      mgr.FrnFlt = mgr.FrnFlt.Empty |
      TzInvoiceFrnFilter.BankAccount |
      TzInvoiceFrnFilter.CompanyName1 |
      TzInvoiceFrnFilter.CompanyName2 |
      TzInvoiceFrnFilter.Person |
      TzInvoiceFrnFilter.DebtorAccount |
      TzInvoiceFrnFilter.CreditorAccount |
      TzInvoiceFrnFilter.DebtorPayMethod |
      TzInvoiceFrnFilter.CreditorPayMethod |
      TzInvoiceFrnFilter.PayTermStatus |
      TzInvoiceFrnFilter.PartyStatus1 |
      TzInvoiceFrnFilter.PartyStatus2 |
      TzInvoiceFrnFilter.EsrType |
      TzInvoiceFrnFilter.EsrSubType |
      TzInvoiceFrnFilter.BankContractNo |
      TzInvoiceFrnFilter.ESRPaissiveBankFID |
      TzInvoiceFrnFilter.ESRPaissiveBankName |
      TzInvoiceFrnFilter.ESRPaissiveBankAccountFID |
      TzInvoiceFrnFilter.ESRPaissiveBankClearingNo |
      TzInvoiceFrnFilter.ESRPayableAtPostFID |
      TzInvoiceFrnFilter.ESRPostCashCodeFID |
      TzInvoiceFrnFilter.ESRPostCheckNo |
      TzInvoiceFrnFilter.ESRPostPaymentSlipNo |
      TzInvoiceFrnFilter.ESRLineOfCode |
      TzInvoiceFrnFilter.PaymentStatus |
      TzInvoiceFrnFilter.ESRReferenceNo |
      TzInvoiceFrnFilter.ESRReferenceNoAdd |
      TzInvoiceFrnFilter.ESRPaymentFID |
      TzInvoiceFrnFilter.ESROwnLastname |
      TzInvoiceFrnFilter.ESROwnName |
      TzInvoiceFrnFilter.ESROwnStreetName |
      TzInvoiceFrnFilter.ESROwnSStreetNo |
      TzInvoiceFrnFilter.ESROwnSStreetAdd |
      TzInvoiceFrnFilter.ESROwnCountryCode |
      TzInvoiceFrnFilter.ESROwnLocality |
      TzInvoiceFrnFilter.ESROwnZipCode |
      TzInvoiceFrnFilter.ESROwnCity |
      TzInvoiceFrnFilter.ESRRefZipCode |
      TzInvoiceFrnFilter.ESRRefCity |
      TzInvoiceFrnFilter.ESRRefCountryCode |
      TzInvoiceFrnFilter.ESRExternalID |
      TzInvoiceFrnFilter.ESRExternalCustomerNo |
      TzInvoiceFrnFilter.ESRRefLastname |
      TzInvoiceFrnFilter.ESRRefName |
      TzInvoiceFrnFilter.ESRRefStreetName |
      TzInvoiceFrnFilter.ESRRefStreetNo |
      TzInvoiceFrnFilter.ESRRefStreetAdd |
      TzInvoiceFrnFilter.ESRRefLocality |
      TzInvoiceFrnFilter.ESRCurrencyFID |
      TzInvoiceFrnFilter.ESRAmount |
      TzInvoiceFrnFilter.ESRAccountNo |
      TzInvoiceFrnFilter.ESRIban |
      TzInvoiceFrnFilter.QRIban |
      TzInvoiceFrnFilter.QRReferenceType |
      TzInvoiceFrnFilter.QRReference |
      TzInvoiceFrnFilter.QRAdditionalInfo |
      TzInvoiceFrnFilter.QRBillInfo |
      TzInvoiceFrnFilter.QRAltProcedure1 |
      TzInvoiceFrnFilter.QRAltProcedure2 |
      TzInvoiceFrnFilter.CreditorIban |
      TzInvoiceFrnFilter.CreditorBic |
      TzInvoiceFrnFilter.DebtorIban |
      TzInvoiceFrnFilter.DebtorBic |
      TzInvoiceFrnFilter.SepaMandateID |
      TzInvoiceFrnFilter.SepaMandateDate |
      TzInvoiceFrnFilter.SepaSequenceType |
      TzInvoiceFrnFilter.EInvoiceID |
      TzInvoiceFrnFilter.EInvoiceStatus;

      // Selects only invoices whose IDs appear in the input table; the clamped date and the
      // current fiscal year go in as query parameters.
      mgr.Criteria.Add(TzInvoiceFilter.ID, TzSQLOperator.In, TableColumnToArray(tbInTr, TzInvoiceFilter.ID), true);
      mgr.SetParam(TzFieldParam.DocumentDate, tmpTransactionDate);
      mgr.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);
      mgr.Order.Add(TzInvoiceFilter.CreditorFID);
      DataTable tbInvoice = null;
      tzCmdErr = mgr.dbSelect(out tbInvoice);
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;

      // Input IDs that match no invoice are dropped by the select, so an empty result means none
      // of them were found.
      if (tbInvoice.Rows.Count == 0)
        return TzCommandError.InvoiceInvalidPaymentSelection;


      // When the client sends toPay, the input rows must also have totalWriteOff and totalDiscount
      // columns, since all three are copied.
      if (tbInTr.Columns.Contains("toPay"))
      {
        tbInvoice.Columns.Add("toPay", typeof(decimal));
        tbInvoice.Columns.Add("totalWriteOff", typeof(decimal));
        tbInvoice.Columns.Add("totalDiscount", typeof(decimal));

        foreach (DataRow rw in tbInTr.Rows)
        {
          // Finds the loaded invoice with this input invoiceID; input rows with no match are
          // skipped, and only the first match is filled.
          DataRow[] dRows = tbInvoice.Select(string.Format("invoiceID = '{0}'", rw["invoiceID"]));

          if (dRows.Length == 0)
            continue;

          dRows[0]["toPay"] = rw["toPay"];
          dRows[0]["totalWriteOff"] = rw["totalWriteOff"];
          dRows[0]["totalDiscount"] = rw["totalDiscount"];
        }
      }

      TzDataTable tbPayment = new TzDataTable(TzTable.Payment);

      //external IDs for multivoucher payment
      List<int> tmpDebtorIDList = new List<int>();
      List<int> tmpAccountIDList = new List<int>();


      // wheater debtor or creditor
      TzPersonRole tmpPersonRole = TzPersonRole.Undefined;
      int debtorCreditorID = -1;
      int tmpPayMethodFID_multiVoucher = -1;
      TzDataTable tbPayMethodMultiVoucher = null;

      // Collects the distinct debtor and account IDs and requires every invoice to have the same
      // RoleFID; the first invoice sets the role and any differing one ends the call with
      // InvoiceInvalidPaymentSelection.
      foreach (DataRow dr in tbInvoice.Rows)
      {
        TzDataRow rwInvoice = new TzDataRow(dr);

        if (!tmpDebtorIDList.Contains(rwInvoice[TzInvoiceFilter.DebtorFID].IntValue))
          tmpDebtorIDList.Add(rwInvoice[TzInvoiceFilter.DebtorFID].IntValue);

        if (!tmpAccountIDList.Contains(rwInvoice[TzInvoiceFilter.AccountFID].IntValue))
          tmpAccountIDList.Add(rwInvoice[TzInvoiceFilter.AccountFID].IntValue);

        if (tmpPersonRole == TzPersonRole.Undefined)
          tmpPersonRole = (TzPersonRole)rwInvoice[TzInvoiceFilter.RoleFID].IntValue;

        if ((int)tmpPersonRole != rwInvoice[TzInvoiceFilter.RoleFID].IntValue)
          return TzCommandError.InvoiceInvalidPaymentSelection;
      }


      // With exactly one debtor the payment is for that party alone; with several,
      // debtorCreditorID stays -1 and no pay method is looked up.
      if (tmpDebtorIDList.Count == 1)
      {
        debtorCreditorID = tmpDebtorIDList[0];

        // When the invoices of one party use different accounts, the AccountFID of the party's own
        // Debtor row (Customer) or Creditor row (any other role) is used; with one account, that
        // account is used.
        if (tmpAccountIDList.Count > 1)
        {
          if (tmpPersonRole == TzPersonRole.Customer)
          {
            TzDataTable tbDebtor = null;
            mgr.Table = TzTable.Debtor;
            mgr.SelFlt = mgr.SelFlt.Empty | TzDebtorFilter.AccountFID;
            mgr.Criteria.Add(TzDebtorFilter.PartyFID, TzSQLOperator.Equal, debtorCreditorID, true);
            tzCmdErr = mgr.dbSelect(out tbDebtor);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            // Takes the first Debtor row of the party; this AccountFID is later matched against
            // the pay method ID.
            tmpPayMethodFID_multiVoucher = tbDebtor.Rows[0][TzDebtorFilter.AccountFID].IntValue;
          }
          else
          {
            TzDataTable tbCreditor = null;
            mgr.Table = TzTable.Creditor;
            mgr.SelFlt = mgr.SelFlt.Empty | TzCreditorFilter.AccountFID;
            mgr.Criteria.Add(TzCreditorFilter.PartyFID, TzSQLOperator.Equal, debtorCreditorID, true);
            tzCmdErr = mgr.dbSelect(out tbCreditor);
            if (tzCmdErr != TzCommandError.DataFound)
              return tzCmdErr;

            tmpPayMethodFID_multiVoucher = tbCreditor.Rows[0][TzCreditorFilter.AccountFID].IntValue;
          }
        }
        else
          tmpPayMethodFID_multiVoucher = tmpAccountIDList[0];

        mgr.Table = TzTable.PayMethod;
        mgr.SelFlt = mgr.SelFlt.All;
        mgr.FrnFlt = mgr.FrnFlt.Empty |
        TzPayMethodFrnFilter.ReportGroupFID;
        // Loads the pay method row whose ID equals the value chosen above, with its report group
        // column, which becomes the payment's PayMethodFID.
        mgr.Criteria.Add(TzPayMethodFilter.ID, TzSQLOperator.Equal, tmpPayMethodFID_multiVoucher, true);
        tzCmdErr = mgr.dbSelect(out tbPayMethodMultiVoucher);
        if (tzCmdErr != TzCommandError.DataFound)
          return tzCmdErr;
      }

      TzDataRow rwPayment = tbPayment.NewRow();
      tbPayment.Rows.Add(rwPayment);

      rwPayment[TzPaymentFilter.DebtorCreditorFID].Value = debtorCreditorID;
      rwPayment[TzPaymentFilter.PersonRoleFID].Value = (int)tmpPersonRole;
      // Example: invoices of debtors 12 and 15 leave debtorCreditorID at -1, giving a PaymentOrder
      // with no PayMethodFID; invoices of debtor 12 only give DepositOrCheck.
      rwPayment[TzPaymentFilter.PaymentTransactionTypeFID].Value = (debtorCreditorID == -1) ? TzPaymentTransactionType.PaymentOrder : TzPaymentTransactionType.DepositOrCheck;
      if (debtorCreditorID != -1)
        rwPayment[TzPaymentFilter.PayMethodFID].Value = tbPayMethodMultiVoucher.Rows[0][TzPayMethodFrnFilter.ReportGroupFID].IntValue;

      // Only a customer payment order spanning several debtors is checked here; each invoice whose
      // PaymentStatus equals 6 is logged.
      if (debtorCreditorID == -1 && tmpPersonRole == TzPersonRole.Customer)
      {
        TzErrorProtocol tmpErrorProtocol = new TzErrorProtocol(TzTable.Invoice);
        foreach (DataRow dr in tbInvoice.Rows)
        {
          TzDataRow rw = new TzDataRow(dr);
          if (rw[TzInvoiceFrnFilter.PaymentStatus].IntValue == 6)
            tmpErrorProtocol.Add(new TzErrorItem(TzCommandError.InvoiceNegativBalance, rw));
        }

        if (tmpErrorProtocol.Count > 0)
        {
          // The error protocol goes out as a table, so the client can see which invoices stopped
          // the payment.
          TZ_CI.AddOutTable(tmpErrorProtocol.ToDataTable(), (DataSet)null, true);
          return TzCommandError.InvoiceNegativBalance;
        }
      }


      // SelectPayment works on a plain DataTable and reads its row 0, which is the single payment
      // row built above.
      DataTable tmpTbPaymentExport = tbPayment.Export();

      // Guid.Empty is passed as the payment ID because the payment does not exist yet;
      // isPaymentDocu decides whether party data is added.
      tzCmdErr = SelectPayment(TZ_CI, tmpTbPaymentExport, Guid.Empty, isPaymentDocu);
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;

      // isGenerated on the output payment row marks it as proposed by this method.
      tmpTbPaymentExport.Columns.Add("isGenerated", typeof(bool));
      tmpTbPaymentExport.Rows[0]["isGenerated"] = true;

      TzDataTable tbInTrans = new TzDataTable(TzTable.Transaction);
      TzDataRow rwInTrans = tbInTrans.NewRow();

      rwInTrans[TzTransactionFilter.TransactionDate].Value = tmpTransactionDate;
      rwInTrans[TzTransactionFilter.TransactionType].Value = (int)TzTransactionType.Payment;
      // The number range flag is set only for a single-party payment, the same condition that
      // makes it a deposit/check.
      rwInTrans[TzTransactionFilter.NumberRange01Applied].Value = (debtorCreditorID != -1);

      tbInTrans.Rows.Add(rwInTrans);

      // When toPay was sent, the input paymentDate of the first invoice row replaces the clamped
      // date, so the input must have that column.
      if (tbInTr.Columns.Contains("toPay") && tbInTr.Rows.Count > 0)
        rwInTrans[TzTransactionFilter.TransactionDate].Value = tbInTr.Rows[0]["paymentDate"];

      // An empty posting table with the Posting layout is passed, so GetTransactionTables gets the
      // table structure with no postings.
      DataTable tmpTbTrn = new TzDataTable(TzTable.Posting).Export();
      tzCmdErr = OnAT.GetTransactionTables(TZ_CI, tmpTbTrn, TzTransactionType.Payment);
      if (tzCmdErr != TzCommandError.DataFound)
        return tzCmdErr;

      TZ_CI.AddOutTable(tbInvoice, (DataSet)null, true);
      TZ_CI.AddOutTable(tmpTbPaymentExport, (DataSet)null, true);
      TZ_CI.AddOutTable(tbInTrans);

      // The outcome of AnalizeDefNumRange becomes the method's result, after all tables are in the
      // output.
      return OnAT.AnalizeDefNumRange(TZ_CI);
    }
  }
}
#pragma warning restore CS1591
