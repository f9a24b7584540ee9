/*
 * Imports a transaction's payment, with its payment run, into the current client, and supplies
 * lookups the transaction import uses: fiscal year by date, VAT period and rate, existing
 * transactions and invoices, and transaction deletion. ImportPaymentTransaction either takes the
 * stored payment found by the transaction's ID or, for a non-local parent, builds payment and
 * payment-run rows from the postings and the invoices they reference. It then hands them to
 * ImportPayment, which remaps IDs, checks access, writes the row and passes a non-CashIn payment's
 * run to ImportPaymentRun. Database work goes through the shared dbm member, and each method sets
 * its table, filters and criteria just before the call that uses them. Failures come back as
 * TzCommandError values, some also recorded in paymentErrors, paymentRunErrors or
 * transactionErrors, and successful imports record old-to-new IDs through AddElement.
 */
namespace JalraRex
{
  internal partial class TzTransactionManager : JalraRex.TzBaseManager
  {
    /// <summary>
    /// Returns the account of the first posting whose absolute total equals the invoice total's and
    /// whose sign and debit/credit flag fit the invoice's side. Returns -1 when the table is null
    /// or no posting fits.
    /// </summary>
    private static int GetInvoiceAccountFID(IxtaVik.TzDataTable dt_CurrPostings, IxtaVik.TzDataRow row_Invoice)
    {
      if (dt_CurrPostings == null)
        return -1;

      // When the invoice's contra account is set (not -1), the search starts at row 1, so row 0's
      // account can never be returned.
      bool bSkipFirstRow = row_Invoice[IxtaVik.TzInvoiceFilter.ContraAccount].IntValue != -1;
      decimal decInvoiceTotal = row_Invoice[IxtaVik.TzInvoiceFilter.InvoiceTotal].DecimalValue;
      // Decides the invoice's side. A supplier invoice counts as credit when its total is
      // negative; any other direction counts as credit when its total is zero or more. Example: a
      // customer invoice of 100 gives true, and a supplier invoice of 100 gives false.
      bool isInvoiceCredit = row_Invoice[IxtaVik.TzInvoiceFilter.InvoiceDirection].IntValue == (int)IxtaVik.TzPersonRole.Supplier ? decInvoiceTotal < 0M : decInvoiceTotal >= 0M;

      for (int postingIndex = bSkipFirstRow ? 1 : 0; postingIndex < dt_CurrPostings.Rows.Count; postingIndex++)
      {
        IxtaVik.TzDataRow row_Posting = dt_CurrPostings.Rows[postingIndex];

        // Only magnitudes are compared here, so a posting of -100 can still match an invoice of
        // 100; the sign is judged by the next condition.
        if (System.Math.Abs(row_Posting[IxtaVik.TzPostingFilter.PostingTotal].DecimalValue) == System.Math.Abs(decInvoiceTotal))
        {
          // A posting fits when its DebitOrKredit flag equals the invoice side and its total is
          // non-negative, or when the flag is opposite and the total is negative, so a negative
          // amount counts as the other side. Example: with side true, a posting of -100 flagged
          // false fits.
          if ((isInvoiceCredit == row_Posting[IxtaVik.TzPostingFilter.DebitOrKredit].BooleanValue && row_Posting[IxtaVik.TzPostingFilter.PostingTotal].DecimalValue >= 0M) ||
             (isInvoiceCredit != row_Posting[IxtaVik.TzPostingFilter.DebitOrKredit].BooleanValue && row_Posting[IxtaVik.TzPostingFilter.PostingTotal].DecimalValue < 0M))
            return row_Posting[IxtaVik.TzPostingFilter.Account].IntValue;
        }
      }

      return -1;
    }

    /// <summary>
    /// Uses the stored payment found for the transaction's ID, or builds one from the postings when
    /// none is stored, then imports it through ImportPayment. Any failure there is recorded in
    /// paymentErrors and still returned. Admin_NoIDFound means no payment could be found or built.
    /// </summary>
    private IxtaVik.TzCommandError ImportPaymentTransaction(IxtaVik.TzDataRow row_Transaction, System.Guid transactionID_New, bool isNew, IxtaVik.TzDataTable dtCurrPosting)
    {
          IxtaVik.TzCommandError err = IxtaVik.TzCommandError.NoError;

          System.Guid orderID = row_Transaction.Guid;
          System.Data.DataRow row_PaymentTemp;
          IxtaVik.TzDataRow row_Payment = null;
          IxtaVik.TzDataRow row_PaymentRun = null;

          // Without a stored payment, a local parent has nothing to build from and gets
          // Admin_NoIDFound; otherwise the payment and run rows are assembled from dtCurrPosting.
          if (!GetPayment(orderID, out row_PaymentTemp))
          {
            if (!parent.IsLocal)
            {
              row_Payment = new IxtaVik.TzDataRow(IxtaVik.TzTable.PaymentFrn);
              // Both built rows carry the IsFRNTable flag, which ImportPayment and
              // ImportPaymentRun read as isBillRun; that skips translating person, party, account
              // and payment-method IDs.
              row_Payment[IxtaVik.TzPaymentFrnFilter.IsFRNTable].Value = true;

              row_PaymentRun = new IxtaVik.TzDataRow(IxtaVik.TzTable.PaymentRunFrn);
              row_PaymentRun[IxtaVik.TzPaymentRunFrnFilter.IsFRNTable].Value = true;

              bool isCashAccountFound = false;
              System.Collections.Generic.List<System.Guid> sublist = new System.Collections.Generic.List<System.Guid>();

              // Start values are no person role and CashIn. The invoice loop below may set the
              // role and switch the type to CashOut, and a role still None at the end aborts with
              // Admin_NoIDFound.
              row_Payment[IxtaVik.TzPaymentFilter.ToFromType].Value = IxtaVik.TzPersonRole.None;
              row_Payment[IxtaVik.TzPaymentFilter.PaymentTransactionType].Value = (int)IxtaVik.TzPaymentTransactionType.CashIn;

              // find payment's account
              foreach (IxtaVik.TzDataRow row_PostingCurr in dtCurrPosting)
              {
                // Postings that carry an order ID feed the amount, and that ID is used below as an
                // invoice ID. All other postings are candidates for the cash account.
                if (row_PostingCurr[IxtaVik.TzPostingFilter.PostingTransactionOrderID].GuidValue != System.Guid.Empty)
                {
                  // Debit postings add total plus net revenue, and others subtract them, in both
                  // currencies. Example: a debit of 100 and a credit of 30 leave an amount of 70.
                  if (row_PostingCurr["isDebit"].BooleanValue)
                  {
                    // add amount to the payment's total
                    row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].Value = row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue + row_PostingCurr[IxtaVik.TzPostingFilter.PostingTotal].DecimalValue + row_PostingCurr[IxtaVik.TzPostingFilter.NetRevenue].DecimalValue;
                    row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].Value = row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue + row_PostingCurr[IxtaVik.TzPostingFilter.PostingTotalForeignCurrency].DecimalValue + row_PostingCurr[IxtaVik.TzPostingFilter.NetRevenueForeignCurrency].DecimalValue;

                  }
                  else
                  {
                    // subtract amount from the payment's total
                    row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].Value = row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue - row_PostingCurr[IxtaVik.TzPostingFilter.PostingTotal].DecimalValue - row_PostingCurr[IxtaVik.TzPostingFilter.NetRevenue].DecimalValue;
                    row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].Value = row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue - row_PostingCurr[IxtaVik.TzPostingFilter.PostingTotalForeignCurrency].DecimalValue - row_PostingCurr[IxtaVik.TzPostingFilter.NetRevenueForeignCurrency].DecimalValue;
                  }
                  // The IDs collected here select the invoices that supply the person, role and
                  // payment method.
                  sublist.Add(row_PostingCurr[IxtaVik.TzPostingFilter.PostingTransactionOrderID].GuidValue);
                }
                else if (row_Payment[IxtaVik.TzPaymentFilter.CashAccount].IntValue == -1 || !isCashAccountFound)
                {
                  // Postings whose account PID finds no row leave the payment unchanged.
                  IxtaVik.TzDataRow row_Account = (IxtaVik.TzDataRow)parent.FindRow(IxtaVik.TzTable.Account, IxtaVik.TzAccountFilter.PID, row_PostingCurr[IxtaVik.TzPostingFilter.Account].IntValue);
                  if (row_Account != null)
                  {
                    row_Payment[IxtaVik.TzPaymentFilter.PaymentText].Value = row_PostingCurr[IxtaVik.TzPostingFilter.PostingText].Value;
                    row_Payment[IxtaVik.TzPaymentFilter.CashAccount].Value = row_PostingCurr[IxtaVik.TzPostingFilter.Account].Value;
                    if (row_Account[IxtaVik.TzAccountFilter.IsCashOrBankAccountAssigned].BooleanValue)
                    {
                      isCashAccountFound = true;
                    }
                  }
                }
              }

              // find person's account 
              if (sublist.Count > 0)
              {
                // When the order postings net to zero in both currencies, the cash account is
                // cleared to -1; ImportPayment applies the same rule again before inserting.
                if (row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue == 0 && row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue == 0)
                {
                  // direkte 
                  row_Payment[IxtaVik.TzPaymentFilter.CashAccount].Value = -1;
                }

                IxtaVik.TzDataTable dt_Invoice;
                // Loads this client's invoices with the gathered IDs, reading only direction and
                // type plus OwnerID from the related table.
                dbm.Table = IxtaVik.TzTable.Invoice;
                dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzInvoiceFilter.InvoiceDirection | IxtaVik.TzInvoiceFilter.InvoiceType;
                dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzInvoiceFrnFilter.OwnerID;
                dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.ClientID, IxtaVik.TzSQLOperator.Equals, parent.clientID, true);
                dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.ID, IxtaVik.TzSQLOperator.InList, sublist, true);
                err = dbm.dbSelect(out dt_Invoice);
                if (err != IxtaVik.TzCommandError.NoError)
                  return err;

                foreach (IxtaVik.TzDataRow row_Invoice in dt_Invoice)
                {
                  // The first invoice sets PersonID from its InvoiceType field and the role from
                  // its direction.
                  if (row_Payment[IxtaVik.TzPaymentFilter.ToFromType].IntValue == (int)IxtaVik.TzPersonRole.None && row_Payment[IxtaVik.TzPaymentFilter.PersonID].IntValue == -1)
                  {
                    int iPerson = row_Invoice[IxtaVik.TzInvoiceFilter.InvoiceType].IntValue;
                    row_Payment[IxtaVik.TzPaymentFilter.PersonID].Value = iPerson;

                    row_Payment[IxtaVik.TzPaymentFilter.ToFromType].Value = row_Invoice[IxtaVik.TzInvoiceFilter.InvoiceDirection].Value;
                  }
                  else if (row_Payment[IxtaVik.TzPaymentFilter.PersonID].IntValue != row_Invoice[IxtaVik.TzInvoiceFilter.InvoiceType].IntValue)
                  {
                    // A later invoice with a different value clears PersonID and switches the type
                    // to CashOut. Because the role is no longer None, every further differing
                    // invoice repeats this.
                    row_Payment[IxtaVik.TzPaymentFilter.PersonID].Value = -1;
                    row_Payment[IxtaVik.TzPaymentFilter.PaymentTransactionType].Value = (int)IxtaVik.TzPaymentTransactionType.CashOut;
                  }

                  // The payment method comes from the first invoice whose OwnerID gives a value
                  // other than -1; later invoices don't change it.
                  if (row_PaymentRun[IxtaVik.TzPaymentRunFilter.PaymentMethod].IntValue == -1)
                  {
                    int iPayMethod = row_Invoice[IxtaVik.TzInvoiceFrnFilter.OwnerID].IntValue;
                    row_PaymentRun[IxtaVik.TzPaymentRunFilter.PaymentMethod].Value = iPayMethod;
                  }
                }

                // Role None here means no loaded invoice set it; the check after this block then
                // returns Admin_NoIDFound.
                if (row_Payment[IxtaVik.TzPaymentFilter.ToFromType].IntValue != (int)IxtaVik.TzPersonRole.None)
                {
                  if (row_Payment[IxtaVik.TzPaymentFilter.CashAccount].IntValue != -1)
                  {
                    // The rate is read from the currency of the chosen cash account.
                    IxtaVik.TzDataRow row_acc_cash = (IxtaVik.TzDataRow)parent.FindRow(IxtaVik.TzTable.Account, IxtaVik.TzAccountFilter.PID, row_Payment[IxtaVik.TzPaymentFilter.CashAccount].IntValue);
                    IxtaVik.TzDataRow row_curr_cash = (IxtaVik.TzDataRow)parent.FindRow(IxtaVik.TzTable.Currency, IxtaVik.TzCurrencyFilter.PID, row_acc_cash[IxtaVik.TzAccountFilter.Currency].IntValue);

                    // The currency's rate is placed in the rate field first; the computed rate
                    // replaces it only when a foreign amount exists.
                    row_Payment[IxtaVik.TzPaymentFilter.ForeignCurrencyRate].Value = row_curr_cash[IxtaVik.TzCurrencyFilter.Rate].Value;


                    if (row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue != 0)
                    {
                      decimal Rate = row_Payment[IxtaVik.TzPaymentFilter.ForeignCurrencyRate].DecimalValue;
                      // CalcRate receives Rate by ref, pre-filled with the currency rate, together
                      // with both amounts and the currency's ExchangeRate. Whatever it leaves in
                      // Rate is stored.
                      IxtaVik.TzFormat.CalcRate(row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue, row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue, row_curr_cash[IxtaVik.TzCurrencyFilter.ExchangeRate].DecimalValue, ref Rate);
                      row_Payment[IxtaVik.TzPaymentFilter.ForeignCurrencyRate].Value = Rate;
                    }

                    // For a customer, both amounts are negated after the rate is computed, and
                    // only when a cash account is set. Example: 70 becomes -70.
                    if (row_Payment[IxtaVik.TzPaymentFilter.ToFromType].IntValue == (int)IxtaVik.TzPersonRole.Customer)
                    {
                      row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].Value = (System.Decimal)(-1) * row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue;
                      row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].Value = (System.Decimal)(-1) * row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue;
                    }
                  }

                  // Key
                  row_Payment[IxtaVik.TzPaymentFilter.MasterID].Value = row_Transaction.Guid;

                  // A built run is kept only for a non-CashIn payment with nonzero amounts in both
                  // currencies. Otherwise it becomes null, and ImportPayment fetches a stored run
                  // for any non-CashIn payment.
                  if (row_Payment[IxtaVik.TzPaymentFilter.PaymentTransactionType].IntValue != (int)IxtaVik.TzPaymentTransactionType.CashIn && (row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue != 0 && row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue != 0))
                  {
                    row_PaymentRun[IxtaVik.TzPaymentRunFilter.HasValuta].Value = false;
                    row_PaymentRun[IxtaVik.TzPaymentRunFilter.HasForeignCurrency].Value = false;
                    row_PaymentRun[IxtaVik.TzPaymentRunFilter.HasValuta].Value = false;

                    // Key
                    row_PaymentRun[IxtaVik.TzPaymentRunFilter.ID].Value = row_Transaction.Guid;
                    // The run takes the transaction's ID and document date.
                    row_PaymentRun[IxtaVik.TzPaymentRunFilter.Date].Value = row_Transaction[IxtaVik.TzTransactionFilter.DocumentDate].Value;
                  }
                  else
                    row_PaymentRun = null;
                }
              }
              // Also reached when no posting carried an order ID, since the role then stays None.
              if (row_Payment[IxtaVik.TzPaymentFilter.ToFromType].IntValue == (int)IxtaVik.TzPersonRole.None)
              {
                return IxtaVik.TzCommandError.Admin_NoIDFound;
              }

            }
            else
            { return IxtaVik.TzCommandError.Admin_NoIDFound; }
          }
          else
          {
            // A stored payment is wrapped as it is, and its own IsFRNTable value decides whether
            // its IDs get translated.
            row_Payment = new IxtaVik.TzDataRow(row_PaymentTemp);
          }

          // For a stored payment, row_PaymentRun is still null here, so ImportPayment looks up the
          // run itself when the type needs one.
          err = ImportPayment(row_Payment, row_Transaction, transactionID_New, row_PaymentRun, isNew);
          if (err != IxtaVik.TzCommandError.NoError)
          {
            AddError(paymentErrors, new IxtaVik.TzErrorItem(err, row_Transaction));
          }

          return err;
    }

    /// <summary>
    /// Writes a payment under the new transaction ID, maps its person, party and account IDs, checks
    /// access, then imports the matching payment run for any type other than CashIn and records the
    /// old-to-new ID mapping.
    /// </summary>
    private IxtaVik.TzCommandError ImportPayment(IxtaVik.TzDataRow row_Payment, IxtaVik.TzDataRow row_Transaction, System.Guid transactionID_New, IxtaVik.TzDataRow row_PaymentRun, bool isNew)
    {
          IxtaVik.TzCommandError err = IxtaVik.TzCommandError.NoError;

          // The old ID is kept as orderID because it keys the PaymentOrderDetail update, the run
          // lookup and the recorded mapping. The row itself takes the new transaction ID.
          System.Guid orderID = row_Payment.Guid;
          System.Guid newPaymentID = transactionID_New;
          row_Payment.Guid = newPaymentID;

          bool isBillRun = row_Payment[IxtaVik.TzPaymentFrnFilter.IsFRNTable].BooleanValue;

          IxtaVik.TzPersonRole personRole = (IxtaVik.TzPersonRole)row_Payment[IxtaVik.TzPaymentFilter.ToFromType].IntValue;
          // Only Customer and Supplier are accepted, including for a built payment whose role came
          // from an invoice direction.
          if (personRole != IxtaVik.TzPersonRole.Customer && personRole != IxtaVik.TzPersonRole.Supplier)
          {
            return IxtaVik.TzCommandError.Payment_Order_IncorrectPersonRole;
          }

          int personID = row_Payment[IxtaVik.TzPaymentFilter.PersonID].IntValue;
          // IDs of an IsFRNTable row are kept as they are. Others are translated with FindID, and
          // an unknown person or cash account stops the import with its own error.
          if (personID != -1 && !isBillRun)
          {
            int newPersonID = -1;
            if (parent.FindID(IxtaVik.TzTable.Person, personID, ref newPersonID))
            {
              row_Payment[IxtaVik.TzPaymentFilter.PersonID].Value = newPersonID;
            }
            else
            {
              return IxtaVik.TzCommandError.Payment_Order_PersonNotFound;
            }
          }
          // The payment's party and money account (SavePayment's AccountFID) are this client's.
          if (!isBillRun)
          {
            MapImportedID(row_Payment, IxtaVik.TzPaymentFilter.PartyFID, IxtaVik.TzTable.Party);
            MapImportedID(row_Payment, IxtaVik.TzPaymentFilter.AccountFID, IxtaVik.TzTable.Account);
          }

          int accountPID = row_Payment[IxtaVik.TzPaymentFilter.CashAccount].IntValue;
          if (accountPID != -1 && !isBillRun)
          {
            int newAccountPID = -1;
            if (parent.FindID(IxtaVik.TzTable.Account, accountPID, ref newAccountPID))
            {
              row_Payment[IxtaVik.TzPaymentFilter.CashAccount].Value = newAccountPID;
            }
            else
            {
              return IxtaVik.TzCommandError.Payment_Order_AccountNotFound;
            }
          }

          IxtaVik.TzPaymentTransactionType transactionType = (IxtaVik.TzPaymentTransactionType)row_Payment[IxtaVik.TzPaymentFilter.PaymentTransactionType].IntValue;
          IxtaVik.TzAccessArea accessArea = (IxtaVik.TzAccessArea)(-1);
          // Picks the access area by type and role. CashIn and CashOut have separate customer and
          // supplier areas, DirectPayment allows only a customer (a supplier gets
          // Payment_TransactionTypeNotInList), and any other type is rejected.
          switch (transactionType)
          {
            case IxtaVik.TzPaymentTransactionType.CashIn:
              accessArea = personRole == IxtaVik.TzPersonRole.Customer ? IxtaVik.TzAccessArea.PCashIn : IxtaVik.TzAccessArea.PCashInSupp;
              break;
            case IxtaVik.TzPaymentTransactionType.CashOut:
              accessArea = personRole == IxtaVik.TzPersonRole.Customer ? IxtaVik.TzAccessArea.PCashOut : IxtaVik.TzAccessArea.PCashOutSupp;
              break;
            case IxtaVik.TzPaymentTransactionType.DirectPayment:
              accessArea = IxtaVik.TzAccessArea.PDirectPayment;
              if (personRole == IxtaVik.TzPersonRole.Supplier)
              {
                return IxtaVik.TzCommandError.Payment_TransactionTypeNotInList;
              }
              break;
            default:
              return IxtaVik.TzCommandError.Payment_TransactionTypeNotInList;
          }

          // Access rights are checked only for a local parent: Insert for a new payment and Update
          // otherwise.
          if (isNew)
          {
            if (parent.IsLocal && !TZ_CI.Access(accessArea, IxtaVik.TzAccessMethod.Insert))
            {
              return IxtaVik.TzCommandError.NoAccessRight;
            }
          }
          else
          {
            if (parent.IsLocal && !TZ_CI.Access(accessArea, IxtaVik.TzAccessMethod.Update))
            {
              return IxtaVik.TzCommandError.NoAccessRight;
            }

            // On update with client verification, the payment rows whose MasterID equals the new
            // ID are deleted first, so the insert below replaces them.
            if (parent.isClientVerify)
            {
              dbm.DataRow = row_Payment;
              dbm.Criteria.Add(IxtaVik.TzPaymentFilter.MasterID, IxtaVik.TzSQLOperator.Equals, newPaymentID, true);
              err = dbm.dbDelete();
              if (err != IxtaVik.TzCommandError.NoError)
                return err;
            }
          }

          // Repeats the zero-amount rule from the building step, so stored payments get it too.
          if (row_Payment[IxtaVik.TzPaymentFilter.ItemAmount].DecimalValue == 0 && row_Payment[IxtaVik.TzPaymentFilter.ItemAmountForeignCurrency].DecimalValue == 0)
            row_Payment[IxtaVik.TzPaymentFilter.CashAccount].Value = -1;


          dbm.DataRow = row_Payment;
          // Inserts with the row's own ID, which is now the new transaction ID.
          err = dbm.dbInsertWithID();
          if (err != IxtaVik.TzCommandError.NoError)
            return err;

          // For a local parent, detail rows still pointing at the old order ID are moved to the
          // new payment ID.
          if (parent.IsLocal)
          {
            dbm.Table = IxtaVik.TzTable.PaymentOrderDetail;
            dbm.DataRow[IxtaVik.TzPaymentOrderDetailFilter.OrderID].Value = newPaymentID;
            dbm.UpdFlt = dbm.UpdFlt.Empty | IxtaVik.TzPaymentOrderDetailFilter.OrderID;
            dbm.Criteria.Add(IxtaVik.TzPaymentOrderDetailFilter.OrderID, IxtaVik.TzSQLOperator.Equals, orderID, true);
            err = dbm.dbUpdate();
            if (err != IxtaVik.TzCommandError.NoError)
              return err;
          }


          // CashIn payments have no run. For other types, a passed run is used; otherwise the
          // stored run is fetched by the old order ID.
          if (transactionType != IxtaVik.TzPaymentTransactionType.CashIn)
          {
            System.Data.DataRow row_PaymentRunTemp = null;
            if (row_PaymentRun == null && !GetPaymentRun(orderID, out row_PaymentRunTemp))
            {
              // A missing run for a non-local parent is recorded as a warning in
              // transactionErrors, and AddError's result is returned before the payment mapping is
              // recorded.
              if (!parent.IsLocal)
              {
                return AddError(transactionErrors, new IxtaVik.TzWarningItem(IxtaVik.TzCommandError.PaymentRun_NotFound, row_Transaction));
              }
            }


            if (row_PaymentRun == null)
              row_PaymentRun = new IxtaVik.TzDataRow(row_PaymentRunTemp);

            // Passing true for isPaymentNeeded makes ImportPaymentRun insert the run.
            err = ImportPaymentRun(row_PaymentRun, transactionID_New, isNew, true);
            if (err != IxtaVik.TzCommandError.NoError)
            {
              // A run failure goes to paymentRunErrors and stops here only when AddError itself
              // returns an error; otherwise the payment mapping is still recorded.
              err = AddError(paymentRunErrors, new IxtaVik.TzErrorItem(err, row_PaymentRun));
              if (err != IxtaVik.TzCommandError.NoError)
                return err;
            }
          }
          // Maps the old order ID to the new payment ID in hashPayments.
          err = AddElement(paymentErrors, hashPayments, orderID, newPaymentID);
          return err;
    }

    /// <summary>
    /// Writes a payment run under the new ID (its payment method and bank account this client's) and
    /// records the ID mapping. isPaymentNeeded false skips the insert, but the mapping is still recorded.
    /// </summary>
    private IxtaVik.TzCommandError ImportPaymentRun(IxtaVik.TzDataRow row_PaymentRun, System.Guid transactionID_New, bool isNew, bool isPaymentNeeded)
    {
            IxtaVik.TzCommandError err = IxtaVik.TzCommandError.NoError;

            // As in ImportPayment, the old ID is kept for the mapping and the row takes the new
            // ID.
            System.Guid orderID = row_PaymentRun.Guid;
            System.Guid newPaymentRunID = transactionID_New;
            row_PaymentRun.Guid = newPaymentRunID;

            bool isBillRun = row_PaymentRun[IxtaVik.TzPaymentRunFrnFilter.IsFRNTable].BooleanValue;

            int paymentMethod = row_PaymentRun[IxtaVik.TzPaymentRunFilter.PaymentMethod].IntValue;
            if (paymentMethod != -1 && !isBillRun)
            {
              int newPaymentMethod = -1;
              // Payment methods are translated through the InvoiceType table's ID mapping; an
              // unknown one stops with Payment_Order_PaymentMethodrNotFound.
              if (parent.FindID(IxtaVik.TzTable.InvoiceType, paymentMethod, ref newPaymentMethod))
              {
                row_PaymentRun[IxtaVik.TzPaymentRunFilter.PaymentMethod].Value = newPaymentMethod;
              }
              else
              {
                return IxtaVik.TzCommandError.Payment_Order_PaymentMethodrNotFound;
              }
            }
            if (!isBillRun)
              MapImportedID(row_PaymentRun, IxtaVik.TzPaymentRunFilter.BankAccountFID, IxtaVik.TzTable.BankAccount);

            // On update with client verification, the stored run with the new ID is deleted before
            // any insert.
            if (isNew == false && parent.isClientVerify)
            {
              dbm.DataRow = row_PaymentRun;
              dbm.Criteria.Add(IxtaVik.TzPaymentRunFilter.ID, IxtaVik.TzSQLOperator.Equals, newPaymentRunID, true);
              err = dbm.dbDelete();
              if (err != IxtaVik.TzCommandError.NoError)
                return err;
            }

            if (isPaymentNeeded)
            {
              dbm.DataRow = row_PaymentRun;
              err = dbm.dbInsertWithID();
              if (err != IxtaVik.TzCommandError.NoError)
                return err;
            }
            // Records the old ID to new ID pair in hashPaymentRuns, with paymentRunErrors passed
            // along.
            err = AddElement(paymentRunErrors, hashPaymentRuns, orderID, newPaymentRunID);

            return err;
    }

    /// <summary>
    /// Returns the ID of the first entry in listFiscalYears whose range holds the date, or -1 when
    /// none does.
    /// </summary>
    private int GetFiscalYearIDByDate(System.DateTime date)
    {
      foreach (JalraRex.TzTransactionManager.FY fiscalYear in listFiscalYears)
      {
        // The start is inclusive and the end exclusive, so a date equal to one year's dateEnd
        // falls into a year beginning there.
        if (date >= fiscalYear.dateBegin && date < fiscalYear.dateEnd)
        {
          return fiscalYear.ID;
        }
      }

      return -1;
    }

    /// <summary>
    /// Returns the VAT period with the latest DateBegin on or before docDate, or null when none has
    /// begun by then. Example: for periods beginning in January and July, a document dated in March
    /// gives the January one.
    /// </summary>
    private IxtaVik.TzDataRow FindVATPeriod(System.DateTime docDate)
    {
      System.Data.DataTable dt_VATPeriod = null;
      parent.FindData(ref dt_VATPeriod, IxtaVik.TzTable.VATPeriod, IxtaVik.TzVATPeriodFilter.ID,
        new IxtaVik.TzCriteria(IxtaVik.TzVATPeriodFilter.DateBegin, IxtaVik.TzSQLOperator.LessThanOrEqual, docDate),
        new IxtaVik.TzOrder(IxtaVik.TzVATPeriodFilter.DateBegin, System.Windows.Forms.SortOrder.Descending),
        null, null, false);

      IxtaVik.TzDataRow row_Result = null;
      if (dt_VATPeriod.Rows.Count > 0)
      {
        row_Result = new IxtaVik.TzDataRow(dt_VATPeriod.Rows[0]);
      }

      return row_Result;
    }

    /// <summary>
    /// Returns the VAT rate row for a category and period. It checks the dt_VATRates cache first,
    /// otherwise queries the database and adds the fetched row to the cache.
    /// </summary>
    private IxtaVik.TzDataRow FindVATRate(int vatFID, int vatPeriodFID)
    {
      if (dt_VATRates != null && dt_VATRates.Rows.Count > 0)
      {
        // The filter uses the column names held in vatFID_name and vatPeriodFID_name. The cache
        // answers only on exactly one match; zero or several matches fall through to the database.
        System.Data.DataRow[] rows = dt_VATRates.Select(vatFID_name + " = " + vatFID + " AND " + vatPeriodFID_name + " = " + vatPeriodFID, string.Empty, System.Data.DataViewRowState.CurrentRows);

        if (rows != null && rows.Length == 1)
        {
          return new IxtaVik.TzDataRow(rows[0]);
        }
      }

      IxtaVik.TzCriteria criteria = new IxtaVik.TzCriteria();
      criteria.Add(IxtaVik.TzVATRateFilter.VATCatID, IxtaVik.TzSQLOperator.Equals, vatFID, true);
      criteria.Add(IxtaVik.TzVATRateFilter.VATPeriodID, IxtaVik.TzSQLOperator.Equals, vatPeriodFID, true);

      System.Data.DataTable dt_VATRate = null;
      // Only the first database row is used, cached and returned; null when the query finds
      // nothing.
      parent.FindData(ref dt_VATRate, IxtaVik.TzTable.VATRate, IxtaVik.TzVATRateFrnFilter.IsFRNTable, criteria, null, null, null, false);

      IxtaVik.TzDataRow row_Result = null;
      if (dt_VATRate.Rows.Count > 0)
      {
        System.Data.DataRow row = dt_VATRate.Rows[0];
        dt_VATRates.ImportRow(row);

        row_Result = new IxtaVik.TzDataRow(row);
      }

      return row_Result;
    }

    /// <summary>
    /// Looks up a non-deleted transaction with the same number in the given fiscal year, returning
    /// null, the single match or an error.
    /// </summary>
    private IxtaVik.TzCommandError FindTransaction(IxtaVik.TzDataRow row_Transaction, int fiscalYearID, ref IxtaVik.TzDataRow transaction)
    {
          IxtaVik.TzCommandError err = IxtaVik.TzCommandError.NoError;

          dbm.Table = IxtaVik.TzTable.Transaction;
          dbm.SelFlt = dbm.SelFlt.All;
          dbm.Criteria.Add(IxtaVik.TzTransactionFilter.TransactionNumber, IxtaVik.TzSQLOperator.Equals, row_Transaction[IxtaVik.TzTransactionFilter.TransactionNumber].IntValue, true);
          dbm.Criteria.Add(IxtaVik.TzTransactionFilter.FiscalYear, IxtaVik.TzSQLOperator.Equals, fiscalYearID, true);
          dbm.Criteria.Add(IxtaVik.TzTransactionFilter.IsDeleted, IxtaVik.TzSQLOperator.Equals, false, true);
          IxtaVik.TzTransactionType transactionType = (IxtaVik.TzTransactionType)row_Transaction[IxtaVik.TzTransactionFilter.TransactionType].IntValue;
          // For BalancedPosting, no type criterion is added, so a transaction of any type with
          // that number matches.
          if (transactionType != IxtaVik.TzTransactionType.BalancedPosting)
            dbm.Criteria.Add(IxtaVik.TzTransactionFilter.TransactionType, IxtaVik.TzSQLOperator.Equals, (int)transactionType, true);

          IxtaVik.TzDataTable dt_Transaction = null;
          err = dbm.dbSelect(out dt_Transaction);
          if (err != IxtaVik.TzCommandError.NoError)
            return err;

          // Zero matches give null and one gives that row. Several give Admin_MultipleIDsFound and
          // leave transaction unchanged.
          int iCount = dt_Transaction.Rows.Count;
          if (iCount == 0)
          {
            transaction = null;
          }
          else if (iCount == 1)
          {
            transaction = dt_Transaction.Rows[0];
          }
          else
          {
            return IxtaVik.TzCommandError.Admin_MultipleIDsFound;
          }

          return err;
    }

    /// <summary>
    /// Finds this client's non-deleted invoice of the same direction, by PID when positive,
    /// otherwise by trimmed number within the calendar year of its invoice date.
    /// </summary>
    private IxtaVik.TzCommandError FindInvoice(IxtaVik.TzDataRow invoice, ref IxtaVik.TzDataRow invoiceFound)
    {
        IxtaVik.TzCommandError err = IxtaVik.TzCommandError.NoError;

        invoiceFound = null;

          int PID = invoice[IxtaVik.TzInvoiceFilter.PID].IntValue;
          string invoiceNumber = invoice[IxtaVik.TzInvoiceFilter.InvoiceNumber].StringTrimValue;
          int invoiceDirection = invoice[IxtaVik.TzInvoiceFilter.InvoiceDirection].IntValue;
          System.DateTime invoiceDate = invoice[IxtaVik.TzInvoiceFilter.InvoiceDate].DateTimeValue;

          dbm.Table = IxtaVik.TzTable.Invoice;
          dbm.SelFlt = dbm.SelFlt.All;
          dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.ClientID, IxtaVik.TzSQLOperator.Equals, parent.clientID, true);
          dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.InvoiceDirection, IxtaVik.TzSQLOperator.Equals, invoiceDirection, true);
          dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.IsDeleted, IxtaVik.TzSQLOperator.Equals, false, true);
          if (PID > 0)
          {
            dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.PID, IxtaVik.TzSQLOperator.Equals, PID, true);
          }
          else
          {
            dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.InvoiceNumber, IxtaVik.TzSQLOperator.Equals, invoiceNumber, true);
            dbm.Criteria.BeginGroup();
            // Example: an invoice dated in any month of a year searches from January 1 to December
            // 31 of that year.
            dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.InvoiceDate, IxtaVik.TzSQLOperator.GreaterThanOrEqual, new System.DateTime(invoiceDate.Year, 1, 1), true);
            dbm.Criteria.Add(IxtaVik.TzInvoiceFilter.InvoiceDate, IxtaVik.TzSQLOperator.LessThanOrEqual, new System.DateTime(invoiceDate.Year, 12, 31), true);
            dbm.Criteria.EndGroup();
          }
          // first non-deleted invoice ordered by creation-date
          dbm.AddOrder(IxtaVik.TzInvoiceFilter.IsDeleted, System.Windows.Forms.SortOrder.Ascending);
          dbm.AddOrder(IxtaVik.TzInvoiceFilter.InsertDate, System.Windows.Forms.SortOrder.Descending);

          IxtaVik.TzDataTable dt_Invoice;
          err = dbm.dbSelect(out dt_Invoice);
          if (err != IxtaVik.TzCommandError.NoError)
            return err;

          // Unlike FindTransaction, several matches are no error; the first row after ordering,
          // the most recently inserted, is taken.
          if (dt_Invoice.Rows.Count > 0)
          {
            invoiceFound = dt_Invoice.Rows[0];
          }
          return err;
    }

    /// <summary>
    /// Deletes a transaction and its postings: a hard delete under client verification, otherwise a
    /// soft delete that stamps the current user and time. An ID with no row returns NoError and
    /// touches no postings.
    /// </summary>
    private IxtaVik.TzCommandError DeleteTransaction(System.Guid transactionID)
    {
          IxtaVik.TzCommandError err = IxtaVik.TzCommandError.NoError;

          dbm.Table = IxtaVik.TzTable.Transaction;
          dbm.SelFlt = dbm.SelFlt.All;
          dbm.FrnFlt = dbm.FrnFlt.Empty;
          dbm.Criteria.Add(IxtaVik.TzTransactionFilter.ID, IxtaVik.TzSQLOperator.Equals, transactionID, true);
          IxtaVik.TzDataTable dt_Transaction = null;
          err = dbm.dbSelect(out dt_Transaction);
          if (err != IxtaVik.TzCommandError.NoError)
            return err;

          if (dt_Transaction.Rows.Count > 0)
          {
            if (parent.isClientVerify)
            {
              dbm.Table = IxtaVik.TzTable.Transaction;
              dbm.Criteria.Add(IxtaVik.TzTransactionFilter.ID, IxtaVik.TzSQLOperator.Equals, transactionID, true);
              err = dbm.dbDelete();
              if (err != IxtaVik.TzCommandError.NoError)
                return err;
            }
            else
            {
              dbm.Table = IxtaVik.TzTable.Transaction;
              dbm.DataRow[IxtaVik.TzTransactionFilter.IsDeleted].Value = true;
              dbm.DataRow[IxtaVik.TzTransactionFilter.SecondUserID].Value = ((IxtaVik.IDBInfo)TZ_CI).UserID;
              dbm.DataRow[IxtaVik.TzTransactionFilter.SecondUpdateDate].Value = System.DateTime.Now;
              dbm.UpdFlt = dbm.UpdFlt.Empty | IxtaVik.TzTransactionFilter.IsDeleted | IxtaVik.TzTransactionFilter.SecondUserID | IxtaVik.TzTransactionFilter.SecondUpdateDate;
              dbm.Criteria.Add(IxtaVik.TzTransactionFilter.ID, IxtaVik.TzSQLOperator.Equals, transactionID, true);
              err = dbm.dbUpdate();
              if (err != IxtaVik.TzCommandError.NoError)
                return err;
            }

            // DeletePostings gets the selected row and the same isClientVerify flag that chose the
            // delete mode above.
            return DeletePostings(dt_Transaction.Rows[0], parent.isClientVerify);
          }

          return err;
    }
  }
}
