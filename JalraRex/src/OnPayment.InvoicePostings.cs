/*
 * Builds the ledger posting rows that settle a payment against one invoice. It reads amounts and
 * rates from the invoice row and converts discount, write-off and the payable total into the key
 * currency. It then appends up to four rows to dtPosting, in this order: the payment-account
 * posting, a cash-discount posting, a write-off posting and a payment-difference posting, each
 * only when its rounded amount is nonzero. The discount and write-off rows take VAT data from an
 * earlier posting of the invoice or from the VAT quote table. One database manager is reused for
 * all lookups, and IsDebit turns an amount's sign and the person role into the debit flag.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
  partial class OnPayment : SQLTransaction
  {

    /// <summary>
    /// Returns NoError once all needed rows are added. A failed query or a missing discount,
    /// write-off or difference account returns its error at once, and rows already added to
    /// dtPosting stay there. The caller must supply an empty or matching dtPosting schema. Both out
    /// amounts are assigned before any early return, so callers can read them on failure too.
    /// </summary>
    private static TzCommandError CreatePostingsByInvoice(TzNetClient TZ_CI, ref DataTable dtPosting, out decimal decPayedAmount, out decimal decPayedAmountFC, int intKeyCurrencyFID, DataRow drInvoice, DataTable dtDiscAccount, DataTable dtWriteOffAccount, DataTable dtContraAccount, TzPersonRole personRole, System.Type jokerEnumType, string strPostingText, bool boolIsVATRequired, bool boolIsVATSimplified)
    {
      TzCommandError TzError = TzCommandError.NoError;

      // Default rate for converting invoice-currency amounts to primary. It can be replaced twice
      // below when the open balances imply a different rate.
      decimal decExchangeRate    = (decimal)drInvoice["exchangeRate"];           // currency rate primary -> invoice currency
      decimal decPaymentRate     = decimal.Round((decimal)drInvoice["paymentRate"], 6);  // payment rate invoice -> payment-method currency
      decimal decDiscount        = decimal.Round((decimal)drInvoice["discount"], 2, MidpointRounding.AwayFromZero);      // discount value
      decimal decWriteOff        = decimal.Round((decimal)drInvoice["writeOff"], 2, MidpointRounding.AwayFromZero);     // write off value
      decimal decToPay           = decimal.Round((decimal)drInvoice["toPay"], 2, MidpointRounding.AwayFromZero);
      decimal decToPayPrimary    = decimal.Round((decimal)drInvoice["toPayKC"], 2, MidpointRounding.AwayFromZero);
      // These start as invoice-currency values and become primary values only in the
      // foreign-currency branch below. In the key-currency branch they keep their original values,
      // which are already primary.
      decimal decDiscountPrimary = decDiscount;
      decimal decWriteOffPrimary = decWriteOff;
      decimal decToPayTotalPrimary = decToPayPrimary + decWriteOff + decDiscount;

      // Computed before the conversions below, so it stays in invoice currency whatever branch is
      // taken.
      decimal decToPayTotalFC = decToPay + decWriteOff + decDiscount;
      decimal decPaymentMethodCurrencyUnit = (decimal)drInvoice["payMethodCurrencyUnit"];

      decimal decVATAmount    = 0M;
      decimal decVATAmountPrimary = 0M;

      DataRow drEntry;
      DataRow drDiscountEntry;
      DataRow drWriteOffEntry;
      DataRow drDifferenceEntry;

      decimal invoiceTotalAmount = (decimal)drInvoice["totalAmount"];
      decimal invoiceTotalAmountFC = (decimal)drInvoice["totalAmountFC"];
      decimal invoiceCustomNotConfirmedBalanceFC = (decimal)drInvoice["customNotConfirmedBalanceFC"];
      decimal invoiceCustomNotConfirmedBalance = (decimal)drInvoice["customNotConfirmedBalance"];

      // The FC total matches the whole unconfirmed FC balance while the primary balances differ.
      // In that case the rate is recomputed from the unconfirmed primary and FC balances, so that
      // converting the full FC amount yields the recorded primary balance.
      if(((decimal)drInvoice["totalAmountFC"] == (decimal)drInvoice["customNotConfirmedBalanceFC"])
      && ((decimal)drInvoice["totalAmount"] != (decimal)drInvoice["customNotConfirmedBalance"]))
      {
        decimal                        decRate2    = 0.0M;
        decExchangeRate = TzFormat.CalcRate((decimal)drInvoice["customNotConfirmedBalance"], (decimal)drInvoice["customNotConfirmedBalanceFC"], decimal.One, ref decRate2);
      }

      // Currency rate invoice => primary needed ?
      if((int)drInvoice["currencyFID"] != intKeyCurrencyFID)
      {
        // The invoice is in a foreign currency, so discount, write-off and the full total (toPay +
        // writeOff + discount in invoice currency) are converted to primary with the invoice rate
        // and rounded to cents. The primary toPay from toPayKC is kept as read.
        decDiscountPrimary = decimal.Round(TzFormat.CalcAmount(decDiscountPrimary, decExchangeRate, decPaymentMethodCurrencyUnit, TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero);
        decWriteOffPrimary = decimal.Round(TzFormat.CalcAmount(decWriteOffPrimary, decExchangeRate, decPaymentMethodCurrencyUnit, TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero);
        decToPayTotalPrimary = decimal.Round(TzFormat.CalcAmount((decToPay + decWriteOff + decDiscount), decExchangeRate, decPaymentMethodCurrencyUnit, TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero);

      }
      else
      {
        // The invoice is already in the key currency, so only the FC copies of discount and
        // write-off are converted, using the payment rate. Those copies feed the fcAmount of their
        // rows later.
        decDiscount        = decimal.Round(TzFormat.CalcFCAmount(decDiscount, decPaymentRate /* payment currency base factor */, decPaymentMethodCurrencyUnit), 2, MidpointRounding.AwayFromZero);
        decWriteOff        = decimal.Round(TzFormat.CalcFCAmount(decWriteOff, decPaymentRate /* payment currency base factor */, decPaymentMethodCurrencyUnit), 2, MidpointRounding.AwayFromZero);

      }

      decVATAmount    = 0M;
      decVATAmountPrimary = 0M;

      // > PostingType payment values <
        decPayedAmountFC       = decToPay;    // payed amount without possible payment difference

      // The paid amount is reported in primary when a payment rate applies, when there is no
      // contra account, or when the contra account shares the invoice's foreign currency. In the
      // remaining case the invoice-currency toPay is used, for example a key-currency invoice with
      // rate 1 and a contra account in another currency.
      if(decPaymentRate != decimal.One)
      {
        decPayedAmount     = decToPayPrimary;
      }
      else
      if(dtContraAccount.Rows.Count == 0)
      {
        decPayedAmount     = decToPayPrimary;
      }
      else
      if(((int)dtContraAccount.Rows[0]["currencyFID"] == (int)drInvoice["currencyFID"])
      && ((int)drInvoice["currencyFID"] != intKeyCurrencyFID))
      {
        decPayedAmount     = decToPayPrimary;
      }
      else
      {
        decPayedAmount     = decPayedAmountFC;
      }

      #region > adjust toPay for actual rates <

      // When this payment clears the FC balance exactly but the primary total misses the primary
      // balance, the primary total is forced to that balance and the rate is recomputed. Example:
      // FC balance 100.00, primary balance 95.00, computed primary total 94.50, giving a total of
      // 95.00 and a rate from 95.00 / 100.00. The extra 0.50 then appears in the payment
      // difference.
      if((decimal.Round((decimal)drInvoice["customNotConfirmedBalanceFC"] - decToPayTotalFC, 2, MidpointRounding.AwayFromZero) == decimal.Zero)
      && (decimal.Round((decimal)drInvoice["customNotConfirmedBalance"] - decToPayTotalPrimary, 2, MidpointRounding.AwayFromZero) != decimal.Zero))
      {
        decToPayTotalPrimary = (decimal)drInvoice["customNotConfirmedBalance"];
        decimal decCalcRate = 0.0M;
        decExchangeRate = TzFormat.CalcRate(decToPayTotalPrimary, decToPayTotalFC, decimal.One, ref decCalcRate);
      }

      #endregion
      #region > create posting records <

      // All four rows are created up front but only added to dtPosting inside their own nonzero
      // checks.
      drEntry  = dtPosting.NewRow();
      drDiscountEntry = dtPosting.NewRow();
      drWriteOffEntry = dtPosting.NewRow();
      drDifferenceEntry = dtPosting.NewRow();

      #region Main-Posting record

      // The amount is stored unsigned; its sign is carried only by isDebit.
      if(decimal.Round(decToPayTotalPrimary, 2, MidpointRounding.AwayFromZero) != decimal.Zero)
      {
        drEntry["amount"]        = Math.Abs(decToPayTotalPrimary);
        drEntry["invoiceFID"]    = drInvoice["invoiceID"];
        drEntry["accountFID"]    = drInvoice["accountFID"];
        drEntry["text"]          = drInvoice["text"];
        drEntry["exchangeRate"]  = decExchangeRate;
        drEntry["isDebit"]       = IsDebit(decToPayTotalPrimary, personRole);
        drEntry["fcAmount"]      = Math.Abs(decimal.Round(decToPayTotalFC, 2, MidpointRounding.AwayFromZero));

        drEntry["postingTypeFID"] = (int)TzPostingType.PaymentAccount;

        dtPosting.Rows.Add(drEntry);
      }

      // Shared by the discount, write-off and difference lookups; each of those sections calls
      // Reset before building its own query.
      TzDBManager SQLDB = new TzDBManager(TZ_CI, TzTable.Postings);

      #endregion

      #region Cash-Discount-Posting record

      // A discount account is required only when the rounded primary discount is nonzero; only its
      // first row is used.
      if(decimal.Round(decDiscountPrimary, 2, MidpointRounding.AwayFromZero) != decimal.Zero)
      {
        if(dtDiscAccount.Rows.Count == 0)
        {
          return TzCommandError.CashDiscountAccountMissing;
        }

        int intAccountID = (int)dtDiscAccount.Rows[0]["accountID"];

        drDiscountEntry["amount"] = Math.Abs(decDiscountPrimary);
        drDiscountEntry["invoiceFID"] = drInvoice["invoiceID"];
        drDiscountEntry["accountFID"] = intAccountID;

        // Invoice-currency and discount-account currency equal
        if(((int)drInvoice["currencyFID"] != intKeyCurrencyFID)
        && ((int)drInvoice["currencyFID"] == (int)dtDiscAccount.Rows[0]["currencyFID"]))
        {
          // The invoice rate is used only when the invoice is foreign and the discount account is
          // in that same currency. Otherwise the account's own currencyRate applies.
          drDiscountEntry["exchangeRate"] = decExchangeRate;
        }
        else
        {
          drDiscountEntry["exchangeRate"] = dtDiscAccount.Rows[0]["currencyRate"];
        }

        drDiscountEntry["text"] = TzJokerManager.GetString(strPostingText, jokerEnumType, drInvoice);

        // Negated, so the discount is booked on the opposite side of the main posting for the same
        // sign.
        drDiscountEntry["isDebit"]     = !IsDebit(decDiscountPrimary, personRole);

        SQLDB.Reset();

        DataTable dtVAT = null;

        // With a fiscal year assigned, VAT settings are copied from a single existing VAT-bearing
        // posting of this invoice. For Employer that is the highest posting ID, for other roles
        // the lowest.
        if((int)drInvoice["fiscalYearFID"] != (int)TzSpecialRecord.NotAssigned)
        {
          SQLDB.Table     = TzTable.Postings;
          SQLDB.SelFlt    = SQLDB.SelFlt | TzPostingFilter.PostingID | TzPostingFilter.FCAmount
                                         | TzPostingFilter.VATAmount | TzPostingFilter.VATID
                                         | TzPostingFilter.VATFCAmount;
          SQLDB.Criteria.Add(TzPostingFilter.InvoiceID, TzSQLOperator.Equal, (Guid)drInvoice["invoiceID"], true);
          SQLDB.Criteria.Add(TzPostingFilter.VATID, TzSQLOperator.NotEqual, (int)TzSpecialRecord.NotAssigned, true);

          if(personRole == TzPersonRole.Employer)
          {
            SQLDB.Order.Add(TzPostingFilter.PostingID, SortOrder.Descending);
          }
          else
          {
            SQLDB.Order.Add(TzPostingFilter.PostingID, SortOrder.Ascending);
          }
          SQLDB.TopValue  = 1;

          // Request: all entries linked to the specified invoice
          TzError = SQLDB.dbSelect(out dtVAT);
          if(TzError != TzCommandError.NoError)
          {
            return TzError;
          }
        }
        else
        if((int)drInvoice["vatFID"] != (int)TzSpecialRecord.NotAssigned)
        {
          // Without a fiscal year, the VAT code stored on the invoice is looked up in the VAT
          // quotes for the client's current VAT period.
          SQLDB.Table     = TzTable.VATQuotes;
          SQLDB.SelFlt    = SQLDB.SelFlt | TzVATFilter.VATQuoteAID | TzVATFilter.VATID;
          SQLDB.FrnFlt    = SQLDB.FrnFlt.Empty | TzVATFrnFilter.Quote | TzVATFrnFilter.Rate | TzVATFrnFilter.ReversedChargeRate;
          SQLDB.Criteria.Add(TzVATFilter.VATID, TzSQLOperator.Equal, (int)drInvoice["vatFID"], true);
          SQLDB.Criteria.Add(TzVATFrnFilter.VATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);

          TzError = SQLDB.dbSelect(out dtVAT);
          if(TzError != TzCommandError.NoError)
          {
            return TzError;
          }

          // The columns are renamed to the names the posting query returns, so the block below
          // reads either result the same way.
          dtVAT.Columns["accountFID"].ColumnName = "vatAccountFID";
          dtVAT.Columns["quote"].   ColumnName = "vatQuote";
          dtVAT.Columns["vatID"].ColumnName = "vatFID";
          dtVAT.Columns["rate"].ColumnName = "vatPercent";
        }


        // VAT is attached only when a VAT row was found and the caller requires VAT. In simplified
        // mode the VAT fields are copied but no VAT amount is split off.
        if((((dtVAT != null) && (dtVAT.Rows.Count > 0)) && boolIsVATRequired))
        {
          drDiscountEntry["vatFID"]       = dtVAT.Rows[0]["vatFID"];
          drDiscountEntry["isInclusive"]  = dtVAT.Rows[0]["isInclusive"];
          drDiscountEntry["vatPercent"]   = dtVAT.Rows[0]["vatPercent"];
          drDiscountEntry["vatQuote"]     = dtVAT.Rows[0]["vatQuote"];
          drDiscountEntry["vatAccountFID"] = dtVAT.Rows[0]["vatAccountFID"];

          if(!boolIsVATSimplified)
          {
            // The ref argument overwrites decDiscountPrimary with the net part, and decVATAmount
            // receives the VAT part. Both are used in the difference calculation, where net plus
            // VAT together make up the original discount.
            decVATAmount = TzFormat.CalcVATAmount(decDiscountPrimary, (decimal)drDiscountEntry["vatPercent"], (decimal)drDiscountEntry["vatQuote"], true, TZ_CI.isVATSwissRounded, ref decDiscountPrimary, ref decVATAmount);
            drDiscountEntry["amount"]      = decimal.Round(Math.Abs(decDiscountPrimary), 2, MidpointRounding.AwayFromZero);
            drDiscountEntry["vatAmount"]   = decimal.Round(Math.Abs(decVATAmount),    2, MidpointRounding.AwayFromZero);
          }
        }

        drDiscountEntry["postingTypeFID"] = (int)TzPostingType.CashDiscount;

        // When the account shares the foreign invoice currency and no VAT is split off, the FC
        // amount is the converted discount directly. Otherwise it is derived from the primary
        // amount, for example 50.00 / 1.25 = 40.00.
        if(((int)dtDiscAccount.Rows[0]["currencyFID"] == (int)drInvoice["currencyFID"])
        && ((int)drInvoice["currencyFID"] != intKeyCurrencyFID)
        && (decimal)drDiscountEntry["vatAmount"] == decimal.Zero)
        {
          drDiscountEntry["fcAmount"]    = Math.Abs(decDiscount);
          drDiscountEntry["vatFcAmount"] = 0;
        }
        else
        {
          drDiscountEntry["fcAmount"]    = decimal.Round((decimal)drDiscountEntry["amount"]    / (decimal)drDiscountEntry["exchangeRate"], 2, MidpointRounding.AwayFromZero);
          drDiscountEntry["vatFcAmount"] = decimal.Round((decimal)drDiscountEntry["vatAmount"] / (decimal)drDiscountEntry["exchangeRate"], 2, MidpointRounding.AwayFromZero);
        }

        dtPosting.Rows.Add(drDiscountEntry);
      }

      #endregion

      #region Write-Off-Posting record

      // The write-off row mirrors the discount row, using the write-off account, the write-off
      // posting type and decVATAmountPrimary for its VAT part.
      if(decimal.Round(decWriteOffPrimary, 2, MidpointRounding.AwayFromZero) != decimal.Zero)
      {
        if(dtWriteOffAccount.Rows.Count == 0)
        {
          return TzCommandError.WriteOffAccountMissing;
        }

        int intWriteOffAccountID = (int)dtWriteOffAccount.Rows[0]["accountID"];

        drWriteOffEntry["invoiceFID"] = drInvoice["invoiceID"];
        drWriteOffEntry["exchangeRate"] = dtWriteOffAccount.Rows[0]["currencyRate"];

        // Invoice-currency and writeOff-account currency equal ?
        if(((int)drInvoice["currencyFID"] != intKeyCurrencyFID)
        && ((int)drInvoice["currencyFID"] == (int)dtWriteOffAccount.Rows[0]["currencyFID"]))
        {
          drWriteOffEntry["exchangeRate"] = decExchangeRate;
        }
        else
        {
          drWriteOffEntry["exchangeRate"] = dtWriteOffAccount.Rows[0]["currencyRate"];
        }

        drWriteOffEntry["accountFID"] = intWriteOffAccountID;
        drWriteOffEntry["text"]       = TzJokerManager.GetString(strPostingText, jokerEnumType, drInvoice);

        drWriteOffEntry["amount"]     = Math.Abs(decWriteOffPrimary);
        drWriteOffEntry["isDebit"]    = !IsDebit(decWriteOffPrimary, personRole);

        // The same VAT lookup as for the discount row, with the same ordering rule and column
        // renaming.
        DataTable dtVAT = null;

        if((int)drInvoice["fiscalYearFID"] != (int)TzSpecialRecord.NotAssigned)
        {
          SQLDB.Reset();
          SQLDB.Table     = TzTable.Postings;
          SQLDB.SelFlt    = SQLDB.SelFlt | TzPostingFilter.PostingID | TzPostingFilter.FCAmount
                                         | TzPostingFilter.VATAmount | TzPostingFilter.VATID
                                         | TzPostingFilter.VATFCAmount;
          SQLDB.Criteria.Add(TzPostingFilter.InvoiceID, TzSQLOperator.Equal, (Guid)drInvoice["invoiceID"], true);
          SQLDB.Criteria.Add(TzPostingFilter.VATID, TzSQLOperator.NotEqual, (int)TzSpecialRecord.NotAssigned, true);

          if(personRole == TzPersonRole.Employer)
          {
            SQLDB.Order.Add(TzPostingFilter.PostingID, SortOrder.Descending);
          }
          else
          {
            SQLDB.Order.Add(TzPostingFilter.PostingID, SortOrder.Ascending);
          }
          SQLDB.TopValue  = 1;

          // Request: all entries linked to the specified invoice
          TzError = SQLDB.dbSelect(out dtVAT);
          if(TzError != TzCommandError.NoError)
          {
            return TzError;
          }
        }
        else
        if((int)drInvoice["vatFID"] != (int)TzSpecialRecord.NotAssigned)
        {
          SQLDB.Table     = TzTable.VATQuotes;
          SQLDB.SelFlt    = SQLDB.SelFlt | TzVATFilter.VATQuoteAID | TzVATFilter.VATID;
          SQLDB.FrnFlt    = SQLDB.FrnFlt.Empty | TzVATFrnFilter.Quote | TzVATFrnFilter.Rate | TzVATFrnFilter.ReversedChargeRate;
          SQLDB.Criteria.Add(TzVATFilter.VATID, TzSQLOperator.Equal, (int)drInvoice["vatFID"], true);
          SQLDB.Criteria.Add(TzVATFrnFilter.VATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);

          TzError = SQLDB.dbSelect(out dtVAT);
          if(TzError != TzCommandError.NoError)
          {
            return TzError;
          }

          dtVAT.Columns["accountFID"].ColumnName = "vatAccountFID";
          dtVAT.Columns["quote"].ColumnName = "vatQuote";
          dtVAT.Columns["vatID"].ColumnName = "vatFID";
          dtVAT.Columns["rate"].ColumnName = "vatPercent";
        }


        if((((dtVAT != null) && (dtVAT.Rows.Count > 0)) && boolIsVATRequired))
        {
          drWriteOffEntry["vatFID"]       = dtVAT.Rows[0]["vatFID"];
          drWriteOffEntry["isInclusive"]  = dtVAT.Rows[0]["isInclusive"];
          drWriteOffEntry["vatPercent"]   = dtVAT.Rows[0]["vatPercent"];
          drWriteOffEntry["vatQuote"]     = dtVAT.Rows[0]["vatQuote"];
          drWriteOffEntry["vatAccountFID"] = dtVAT.Rows[0]["vatAccountFID"];

          if(!boolIsVATSimplified)
          {
            // This splits decWriteOffPrimary into net and VAT in place, just as for the discount.
            decVATAmountPrimary = TzFormat.CalcVATAmount(decWriteOffPrimary, (decimal)drWriteOffEntry["vatPercent"], (decimal)drWriteOffEntry["vatQuote"], true, TZ_CI.isVATSwissRounded, ref decWriteOffPrimary, ref decVATAmountPrimary);
            drWriteOffEntry["amount"]       = decimal.Round(Math.Abs(decWriteOffPrimary),    2, MidpointRounding.AwayFromZero);
            drWriteOffEntry["vatAmount"]    = decimal.Round(Math.Abs(decVATAmountPrimary), 2, MidpointRounding.AwayFromZero);
          }
        }

        drWriteOffEntry["postingTypeFID"] = (int)TzPostingType.WriteOff;

        // The same FC rule as the discount row: the converted write-off is used directly only for
        // a same-currency, VAT-free account.
        if(((int)dtWriteOffAccount.Rows[0]["currencyFID"] == (int)drInvoice["currencyFID"])
        && ((int)drInvoice["currencyFID"] != intKeyCurrencyFID)
        && (decimal)drWriteOffEntry["vatAmount"] == decimal.Zero)
        {
          drWriteOffEntry["fcAmount"]    = Math.Abs(decWriteOff);
          drWriteOffEntry["vatFcAmount"] = 0;
        }
        else
        {
          drWriteOffEntry["fcAmount"]    = decimal.Round((decimal)drWriteOffEntry["amount"]    / (decimal)drWriteOffEntry["exchangeRate"], 2, MidpointRounding.AwayFromZero);
          drWriteOffEntry["vatFcAmount"] = decimal.Round((decimal)drWriteOffEntry["vatAmount"] / (decimal)drWriteOffEntry["exchangeRate"], 2, MidpointRounding.AwayFromZero);
        }

        dtPosting.Rows.Add(drWriteOffEntry);
      }

      #endregion

      #region PayDifference-Posting record

      // The remainder of the primary total that is not covered by the paid amount, the discount,
      // the write-off and their VAT parts. Example: total 100.00, paid 98.00, no discount or
      // write-off, giving a remainder of 2.00.
      decimal decDifference = decToPayTotalPrimary - (decPayedAmount + decDiscountPrimary + decVATAmount + decWriteOffPrimary + decVATAmountPrimary);

      if(decimal.Round(decDifference, 2, MidpointRounding.AwayFromZero) != decimal.Zero)
      {
        // For Employer the sign is flipped, so the gain or loss choice and isDebit below follow
        // that role's direction.
        if(personRole == TzPersonRole.Employer)
        {
          decDifference *= decimal.MinusOne;
        }

        SQLDB.Reset();

        SQLDB.Table = TzTable.Currencies;

        // Reads the cached rate and the gain and loss account IDs of the invoice currency; both
        // accounts must be assigned even though only one is used.
        SQLDB.SelFlt = SQLDB.SelFlt.Empty | TzCurrencyFilter.Code | TzCurrencyFilter.CachedRate | TzCurrencyFilter.CachedLossFID | TzCurrencyFilter.CachedGainFID;

        SQLDB.Criteria.Add(TzCurrencyFilter.CurrencyID, TzSQLOperator.Equal, (int)drInvoice["currencyFID"], true);

        TzDataTable dtCurrency = null;

        TzError = SQLDB.dbSelect(out dtCurrency);
        if(TzError != TzCommandError.NoError)
        {
          return TzError;
        }

        if(dtCurrency.Rows.Count == 0)
        {
          return TzCommandError.InvalidData;
        }

        int currencyCachedGainFID = dtCurrency.Rows[0][TzCurrencyFilter.CachedGainFID].IntValue;
        int currencyCachedLossFID = dtCurrency.Rows[0][TzCurrencyFilter.CachedLossFID].IntValue;
        if((currencyCachedGainFID == (int)TzSpecialRecord.NotAssigned)
        || (currencyCachedLossFID == (int)TzSpecialRecord.NotAssigned))
        {
          return TzCommandError.PostingDifferenceAccountMissing;
        }

        drDifferenceEntry["invoiceFID"]   = drInvoice["invoiceID"];
        drDifferenceEntry["exchangeRate"] = dtCurrency.Rows[0][TzCurrencyFilter.CachedRate].DecimalValue;
        // A negative difference goes to the loss account and a positive one to the gain account.
        // With the 2.00 example, a Customer books a debit to the gain account, while an Employer
        // books -2.00 as a credit to the loss account.
        drDifferenceEntry["accountFID"]   = (decDifference < decimal.Zero) ? currencyCachedLossFID : currencyCachedGainFID;
        drDifferenceEntry["text"]         = TzJokerManager.GetString(strPostingText, jokerEnumType, drInvoice);
        drDifferenceEntry["amount"]       = Math.Abs(decDifference);
        drDifferenceEntry["isDebit"]      = (decDifference > decimal.Zero);

        drDifferenceEntry["postingTypeFID"] = (int)TzPostingType.PaymentDifference;
        // Converted with the currency's cached rate rather than the invoice rate used for the main
        // row.
        drDifferenceEntry["fcAmount"]    = decimal.Round((decimal)drDifferenceEntry["amount"] / (decimal)drDifferenceEntry["exchangeRate"], 2, MidpointRounding.AwayFromZero);

        dtPosting.Rows.Add(drDifferenceEntry);
      }

      #endregion

      #endregion

      return TzCommandError.NoError;
    }

    /// <summary>
    /// Maps a signed amount and a role to the debit side. For Customer a positive amount is a
    /// credit. For Employer a negative amount is a credit. Zero, the other signs and any other role
    /// give debit.
    /// </summary>
    private static bool IsDebit(decimal decAmount, TzPersonRole personRole)
    {
      switch(personRole)
      {
        case TzPersonRole.Customer:
          if(decAmount > decimal.Zero)
          {
            return false;
          }

          break;
        case TzPersonRole.Employer:
          if(decAmount < decimal.Zero)
          {
            return false;
          }

          break;
      }

      return true;
    }
  }
}
