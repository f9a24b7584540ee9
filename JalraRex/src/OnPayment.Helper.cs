using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;
using System.Windows.Forms;
#if SLIB
#endif

namespace JalraRex
{
    internal partial class OnPayment : SQLTransaction
    {
        private static TzCommandError ParseInvoiceToPosting(TzNetClient TZ_CI, ref DataTable dtPosting, ref DataTable dtInvoice, DataTable dtDefault, DataTable dtDiscAccount, DataTable dtWriteOffAccount, DataTable dtFeeAccount, TzPersonRole personRole, TzJokerType jokerType, Type jokerEnumType, bool vatAutoDefault, out string strPaymentText, DateTime paymentDate, decimal decFee, decimal? decFeeKC, decimal feeRate, int intContrAccountFID, out decimal decTotalAmount, out decimal decTotalAmountFC, out decimal decRate, out int intPaymentCurrencyFID, out bool isMoneyAccount)
        {
            TzCommandError ret = TzCommandError.None;

            strPaymentText = string.Empty;
            decTotalAmount = decimal.Zero;
            decTotalAmountFC = decimal.Zero;
            decRate = decimal.Zero;
            intPaymentCurrencyFID = 0;
            isMoneyAccount = false;

            decimal decTotalKC = 0;
            decimal decTotalFC = 0;

            #region contra posting
            DataRow drContraPosting = dtPosting.NewRow();
            drContraPosting["accountFID"] = intContrAccountFID;
            dtPosting.Rows.Add(drContraPosting);

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.Account;
            dbm.SelFlt |= TzFilter.EmptyFilter | TzAccountFilter.ID | TzAccountFilter.CurrencyFID | TzAccountFilter.IsMoneyAcc;
            dbm.FrnFlt |= TzFilter.EmptyFilter | TzAccountFrnFilter.CurrencyUnit | TzAccountFrnFilter.CurrencyRate;
            dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, intContrAccountFID, true);

            DataTable dtContraAccount;

            if ((ret = dbm.dbSelect(out dtContraAccount)) != TzCommandError.None)
                return ret;

            if (dtContraAccount.Rows.Count > 0)
            {
                dbm.Table = TzTable.CurrencyRate;
                dbm.SelFlt |= TzCurrencyRateFilter.CurrencyRate;
                dbm.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.Equal, (int)dtContraAccount.Rows[0]["currencyFID"], true);
                dbm.Criteria.Add(TzCurrencyRateFilter.DateFrom, TzSQLOperator.LessEqual, paymentDate, true);
                dbm.Order.Add(TzCurrencyRateFilter.DateFrom, SortOrder.Descending);

                TzDataTable tzdtCurrencyRate;

                if ((ret = dbm.dbSelect(out tzdtCurrencyRate)) != TzCommandError.None)
                    return ret;

                if (tzdtCurrencyRate.Rows.Count > 0)
                {
                    dtContraAccount.Rows[0]["currencyRate"] = tzdtCurrencyRate.Rows[0][TzCurrencyRateFilter.CurrencyRate].DecimalValue;
                }
            }

            isMoneyAccount = dtContraAccount.Rows.Count != 0 && (bool)dtContraAccount.Rows[0]["isMoneyAcc"];
            #endregion

            #region  client sytem
            dbm.Table = TzTable.Client;
            dbm.SelFlt |= TzFilter.EmptyFilter | TzClientFilter.VatRequired | TzClientFilter.VatSimplefied;
            dbm.Criteria.Add(TzClientFilter.ID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

            DataTable dtClient;

            if ((ret = dbm.dbSelect(out dtClient)) != TzCommandError.None)
                return ret;
            #endregion

            #region default jokered text
            DataTable dtDefaultText = null;

            if ((ret = OnDefaultText.GetTextByType(TZ_CI, jokerType, ref dtDefaultText, -1)) != TzCommandError.None)
                return ret;

            string strDefaultPostingText = string.Empty;
            string strDefaultHeaderText = string.Empty;

            foreach (DataRow drText in dtDefaultText.Rows)
            {
                if ((int)drText["textIndex"] == 1)
                    strDefaultPostingText = drText["text"].ToString();

                if ((int)drText["textIndex"] == 2)
                    strDefaultHeaderText = drText["text"].ToString();
            }
            #endregion

            List<int> lstCurrency = new List<int>();
            if (!lstCurrency.Contains((int)dtDefault.Rows[0]["isDefaultCurrencyFID"]))
                lstCurrency.Add((int)dtDefault.Rows[0]["isDefaultCurrencyFID"]);

            List<decimal> listInvoiceRates = new List<decimal>();

            #region posting foreach invoice                
            foreach (DataRow drInvoice in dtInvoice.Rows)
            {
                if (jokerType == TzJokerType.Payment)
                    drInvoice["text"] = TzJokerManager.GetString(strDefaultHeaderText, jokerEnumType, drInvoice);


                decimal decAmount;
                decimal decFcAmount;


                if ((ret = CreatePostingsByInvoice(TZ_CI, ref dtPosting, out decAmount, out decFcAmount, (int)dtDefault.Rows[0]["isDefaultCurrencyFID"], drInvoice, dtDiscAccount, dtWriteOffAccount, dtContraAccount, personRole, jokerEnumType, strDefaultHeaderText, (bool)dtClient.Rows[0]["vatRequired"] && vatAutoDefault, (bool)dtClient.Rows[0]["vatSimplefied"])) != TzCommandError.None)
                    return ret;

                listInvoiceRates.Add((decimal)drInvoice["paymentRate"]);

                if (!lstCurrency.Contains((int)drInvoice["currencyFID"]))
                    lstCurrency.Add((int)drInvoice["currencyFID"]);

                decTotalAmount += decAmount;
                decTotalAmountFC += decFcAmount;
                decTotalKC += Math.Abs(decAmount);
                decTotalFC += Math.Abs(decFcAmount);
            }
            #endregion

            if (decTotalFC == decimal.Zero)
                decRate = decimal.One;
            else
                decRate = Math.Abs(decTotalKC / decTotalFC);

            #region posting for fee
            if (decFee != decimal.Zero)
            {
                if (dtFeeAccount.Rows.Count == 0)
                {
                    return TzCommandError.impFeeAccountNotFound;
                }

                DataRow drFeePosting = dtPosting.NewRow();

                if (feeRate == decimal.One)
                {
                    drFeePosting["amount"] = decFee;
                    drFeePosting["fcAmount"] = decFee;
                }
                else
                {
                    if (feeRate == decimal.MinusOne)
                        feeRate = intContrAccountFID == -1 ? (decimal)dtFeeAccount.Rows[0]["currencyRate"] : (decimal)dtContraAccount.Rows[0]["currencyRate"];

                    drFeePosting["fcAmount"] = decFee;
                    if (decFeeKC != null)
                        decFee = (decimal)decFeeKC;
                    else
                        decFee = TzFormat.CalcAmount(decFee, feeRate, intContrAccountFID == -1 ? (decimal)dtFeeAccount.Rows[0]["currencyUnit"] : (decimal)dtContraAccount.Rows[0]["currencyUnit"], TZ_CI.isKCSwissRounded);

                    drFeePosting["amount"] = decFee;
                }

                drFeePosting["text"] = TzJokerManager.GetString(strDefaultHeaderText, jokerEnumType, dtInvoice);
                drFeePosting["accountFID"] = (int)dtFeeAccount.Rows[0]["accountID"];
                drFeePosting["isDebit"] = true;
                drFeePosting["exchangeRate"] = feeRate;
                drFeePosting["postingTypeFID"] = (int)TzPostingType.ContraCurrency;
                dtPosting.Rows.Add(drFeePosting);

                int ipers = personRole == TzPersonRole.Debitor ? -1 : 1;

                decTotalAmount += ipers * decFee;
                decTotalAmountFC += ipers * (decimal)drFeePosting["fcAmount"];
            }
            #endregion

            strPaymentText = TzJokerManager.GetString(strDefaultPostingText, jokerEnumType, dtInvoice);

            decimal bal = 0;
            for (int i = 1; i < dtPosting.Rows.Count; i++)
            {
                // The postings after the money posting (row 0) are numbered in their order, as a
                // manual payment's are: the party posting of the first invoice is 1 (the party
                // statements list a payment by it).
                dtPosting.Rows[i]["postingIndex"] = i;
                dtPosting.Rows[i]["amount"] = decimal.Round((decimal)dtPosting.Rows[i]["amount"], 2, MidpointRounding.AwayFromZero);
                dtPosting.Rows[i]["vatAmount"] = decimal.Round((decimal)dtPosting.Rows[i]["vatAmount"], 2, MidpointRounding.AwayFromZero);
                dtPosting.Rows[i]["fcAmount"] = decimal.Round((decimal)dtPosting.Rows[i]["fcAmount"], 2, MidpointRounding.AwayFromZero);
                dtPosting.Rows[i]["vatFcAmount"] = decimal.Round((decimal)dtPosting.Rows[i]["vatFcAmount"], 2, MidpointRounding.AwayFromZero);

                if ((bool)dtPosting.Rows[i]["isDebit"])
                    bal += (decimal)dtPosting.Rows[i]["amount"] + (decimal)dtPosting.Rows[i]["vatAmount"];
                else
                    bal -= ((decimal)dtPosting.Rows[i]["amount"] + (decimal)dtPosting.Rows[i]["vatAmount"]);
            }

            if (Math.Abs(bal) >= 0.01M)
            {
                if (decTotalAmountFC != decimal.Zero && dtContraAccount.Rows.Count == 0)
                {
                    return TzCommandError.impContraAccountNotFound;
                }

                if (Math.Abs(decimal.Round(bal, 2, MidpointRounding.AwayFromZero)) != Math.Abs(decimal.Round(decTotalAmount, 2, MidpointRounding.AwayFromZero)))
                    return TzCommandError.precImportFailedFCDifference;

                drContraPosting["exchangeRate"] = dtContraAccount.Rows.Count == 0 ? (object)1 : dtContraAccount.Rows[0]["currencyRate"];

                decimal decAmount = Math.Abs(bal) / bal * Math.Abs(decTotalAmount);
                decimal decAmountFC = Math.Abs(bal) / bal * Math.Abs(decTotalAmountFC);

                if (bal > decimal.Zero)
                {
                    drContraPosting["isDebit"] = false;
                    drContraPosting["amount"] = decAmount;
                    drContraPosting["fcAmount"] = decAmountFC;
                }
                else
                {
                    drContraPosting["isDebit"] = true;
                    bal = -bal;
                    drContraPosting["amount"] = -decAmount;
                    drContraPosting["fcAmount"] = -decAmountFC;
                }

                if (dtContraAccount.Rows.Count > 0 && (int)dtDefault.Rows[0]["isDefaultCurrencyFID"] != (int)dtContraAccount.Rows[0]["currencyFID"] || lstCurrency.Count > 1)
                {
                    decimal dCrossRate = 0;
                    foreach (decimal dRate in listInvoiceRates)
                        dCrossRate += dRate;

                    dCrossRate = decimal.Round(dCrossRate / (decimal)listInvoiceRates.Count, 6);

                    if (Math.Abs(decimal.Round(TzFormat.CalcAmount(decAmountFC, dCrossRate, decimal.One, TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero)) == Math.Abs(decimal.Round(decAmount, 2, MidpointRounding.AwayFromZero)))
                    {
                        drContraPosting["exchangeRate"] = dCrossRate;
                        decRate = dCrossRate;
                    }
                    else
                    {
                        drContraPosting["exchangeRate"] = decRate;
                    }
                }

                drContraPosting["text"] = strPaymentText;

                decRate = (decimal)drContraPosting["exchangeRate"];

                if (decTotalAmountFC == decimal.Zero)
                {
                    int? intInvoiceCurrencyFID = null;
                    foreach (DataRow drPayment in dtInvoice.Rows)
                    {
                        if (intInvoiceCurrencyFID == null)
                        {
                            intInvoiceCurrencyFID = (int)drPayment["currencyFID"];
                        }
                        else if (intInvoiceCurrencyFID.Value != (int)drPayment["currencyFID"])
                        {
                            intInvoiceCurrencyFID = -1;
                            break;
                        }
                    }

                    if (intInvoiceCurrencyFID.Value != -1)
                    {
                        DataRow drFcContraPosting = dtPosting.NewRow();

                        drFcContraPosting.ItemArray = drContraPosting.ItemArray;
                        dtPosting.Rows.Remove(drContraPosting);
                        dtPosting.Rows.Add(drFcContraPosting);

                        dbm.Reset();
                        dbm.Table = TzTable.Currency;
                        dbm.SelFlt |= TzFilter.EmptyFilter | TzCurrencyFilter.IsMoneyAccFX | TzCurrencyFilter.AccountFID | TzCurrencyFilter.AccountFIDFX | TzCurrencyFilter.CurrencyUnit;
                        dbm.Criteria.Add(TzCurrencyFilter.ID, TzSQLOperator.Equal, intInvoiceCurrencyFID.Value, true);

                        TzDataTable tzdtCurrency;

                        if ((ret = dbm.dbSelect(out tzdtCurrency)) != TzCommandError.None)
                            return ret;

                        if (tzdtCurrency.Rows.Count == 0)
                        {
                            return TzCommandError.dbRead;
                        }

                        if (tzdtCurrency.Rows[0][TzCurrencyFilter.AccountFIDFX].IntValue == -1 || tzdtCurrency.Rows[0][TzCurrencyFilter.AccountFID].IntValue == -1)
                        {
                            return TzCommandError.impFCAccountNotFound;
                        }

                        int iMA = tzdtCurrency.Rows[0][TzCurrencyFilter.AccountFID].IntValue;
                        int iMAFX = tzdtCurrency.Rows[0][TzCurrencyFilter.AccountFIDFX].IntValue;

                        if (personRole == TzPersonRole.Debitor)
                            drFcContraPosting["accountFID"] = (bool)drFcContraPosting["isDebit"] ? iMA : iMAFX;
                        else
                            drFcContraPosting["accountFID"] = !(bool)drFcContraPosting["isDebit"] ? iMA : iMAFX;

                        drFcContraPosting["fcAmount"] = drFcContraPosting["amount"];
                        decTotalAmountFC = decTotalAmount;
                    }
                }
            }
            else
            {
                dtPosting.Rows.Remove(drContraPosting);
            }

            intPaymentCurrencyFID = dtContraAccount.Rows.Count == 0 ? -1 : (int)dtContraAccount.Rows[0]["currencyFID"];
            if (intPaymentCurrencyFID != -1 && !lstCurrency.Contains(intPaymentCurrencyFID))
                lstCurrency.Add(intPaymentCurrencyFID);

            if (lstCurrency.Count > 2)
            {
                return TzCommandError.impMultipleCurrencies;
            }

            foreach (DataRow drPosting in dtPosting.Rows)
            {
                if (drPosting["text"].ToString().Trim().Length > 255)
                    drPosting["text"] = drPosting["text"].ToString().Substring(0, 255);
                else
                    drPosting["text"] = drPosting["text"].ToString().Trim();
            }

            return ret;
        }

        /// <summary>
        /// Creates DataTable Schema for table Posting
        /// </summary>
        private static DataTable CreatePostingSchema(Guid guidTransactionID)
        {
            DataTable dt = new DataTable("Posting")
            {
                Columns =
                {
                    { "postingID", typeof (int) },
                    { "transactionFID", typeof (Guid) },
                    { "invoiceFID", typeof (Guid) },
                    { "costCenterFID", typeof (int) },
                    { "accountFID", typeof (int) },
                    { "text", typeof (string) },
                    { "freeCode", typeof (string) },
                    { "exchangeRate", typeof (decimal) },
                    { "postingIndex", typeof (int) },
                    { "amount", typeof (decimal) },
                    { "fcAmount", typeof (decimal) },
                    { "postingTypeFID", typeof (int) },
                    { "isDebit", typeof (bool) },
                    { "vatFID", typeof (int) },
                    { "vatAmount", typeof (decimal) },
                    { "vatFcAmount", typeof (decimal) },
                    { "vatAccountFID", typeof (int) },
                    { "vatPercent", typeof (decimal) },
                    { "vatQuote", typeof (decimal) },
                    { "isInclusive", typeof (bool) },
                }
            };
            dt.Columns["postingID"].DefaultValue = -1;
            dt.Columns["transactionFID"].DefaultValue = guidTransactionID;
            dt.Columns["invoiceFID"].DefaultValue = Guid.Empty;
            dt.Columns["vatFID"].DefaultValue = -1;
            dt.Columns["costCenterFID"].DefaultValue = -1;
            dt.Columns["exchangeRate"].DefaultValue = 1;
            dt.Columns["amount"].DefaultValue = 0;
            dt.Columns["fcAmount"].DefaultValue = 0;
            dt.Columns["postingTypeFID"].DefaultValue = TzPostingType.Original;
            dt.Columns["text"].DefaultValue = string.Empty;
            dt.Columns["freeCode"].DefaultValue = string.Empty;
            dt.Columns["postingIndex"].DefaultValue = -1;
            dt.Columns["isDebit"].DefaultValue = false;
            dt.Columns["vatAmount"].DefaultValue = 0;
            dt.Columns["vatFcAmount"].DefaultValue = 0;
            dt.Columns["vatPercent"].DefaultValue = 0;
            dt.Columns["vatAccountFID"].DefaultValue = -1;
            dt.Columns["vatQuote"].DefaultValue = 0;
            dt.Columns["isInclusive"].DefaultValue = true;

            return dt;
        }

        /// <summary>
        /// Creates DataTable Schema for PaymentDetail
        /// </summary>
        private static DataTable CreatePaymentDetailSchema()
        {
            DataTable dt = new DataTable("PaymentDetail")
            {
                Columns =
                {
                    { "paymentDetilID", typeof(Guid) },
                    { "paymentFID", typeof(Guid) },
                    { "invoiceFID", typeof(Guid) },
                    { "text", typeof(string) },
                    { "toPay", typeof(decimal) },
                    { "toPayKC", typeof(decimal) },
                    { "writeOff", typeof(decimal) },
                    { "discount", typeof(decimal) },
                    { "paymentRate", typeof(decimal) },
                }
            };
            dt.Columns["paymentDetilID"].DefaultValue = Guid.Empty;
            dt.Columns["paymentFID"].DefaultValue = Guid.Empty;
            dt.Columns["invoiceFID"].DefaultValue = Guid.Empty;
            dt.Columns["toPay"].DefaultValue = 0;
            dt.Columns["toPayKC"].DefaultValue = 0;
            dt.Columns["writeOff"].DefaultValue = 0;
            dt.Columns["discount"].DefaultValue = 0;
            dt.Columns["paymentRate"].DefaultValue = 1;
            dt.Columns["text"].DefaultValue = string.Empty;

            return dt;
        }

        /// <summary>
        /// Seperates Invoice list by bank account, payment Date and currency
        /// </summary>
        private static void SeparateInvoiceList(int intBankAccountFID, ref DataTable dtNewInvCollection, ref DataTable dtInvoices, out int intCurrencyFID, out DateTime datePayment)
        {
            bool boolSetBankAccount = !(intBankAccountFID == -1);
            DataTable dtResult = dtInvoices.Clone();
            if (!boolSetBankAccount)
                intBankAccountFID = (int)dtInvoices.Rows[0]["bankAccountFID"];

            intCurrencyFID = (int)dtInvoices.Rows[0]["currencyFID"];
            datePayment = ((DateTime)dtInvoices.Rows[0]["paymentDate"]).Date;

            foreach (DataRow drInvoice in dtInvoices.Rows)
            {
                if (boolSetBankAccount)
                    drInvoice["bankAccountFID"] = intBankAccountFID;

                if (intBankAccountFID == (int)drInvoice["bankAccountFID"]
                    && intCurrencyFID == (int)drInvoice["currencyFID"]
                    && datePayment == ((DateTime)drInvoice["paymentDate"]).Date)
                {
                    dtNewInvCollection.ImportRow(drInvoice);
                }
                else
                {
                    dtResult.ImportRow(drInvoice);
                }
            }

            foreach (DataRow drNewInvCollection in dtNewInvCollection.Rows)
            {
                drNewInvCollection["postingNumber"] = dtNewInvCollection.Rows.Count;
            }

            dtInvoices = dtResult;
        }

        private static TzCommandError RecognizeAccount(TzNetClient TZ_CI, ref DataTable dtPayment, ref DataTable dtDetail, bool boolIsConfirmed, int intBankAccount, TzPersonRole personRole)
        {
            TzCommandError ret = TzCommandError.None;

            #region Get Account ID
            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.BankAccount);
            dbm.SelFlt |= TzBankAccountFilter.AccountFID;
            dbm.Criteria.Add(TzBankAccountFilter.ID, TzSQLOperator.Equal, intBankAccount, true);
            DataTable dt;

            if ((ret = dbm.dbSelect(out dt)) != TzCommandError.None)
                return ret;

            if (dt.Rows.Count == 0)
            {
                return TzCommandError.impBankAccountNotFound;
            }

            dtPayment.Rows[0]["accountFID"] = dt.Rows[0]["accountFID"];

            dbm.Table = TzTable.Account;
            dbm.SelFlt |= TzAccountFilter.CurrencyFID;
            dbm.FrnFlt |= TzAccountFrnFilter.IsCreditor;
            dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, (int)dtPayment.Rows[0]["accountFID"], true);

            DataTable dtAccount;
            if ((ret = dbm.dbSelect(out dtAccount)) != TzCommandError.None)
                return ret;

            if (dtAccount.Rows.Count == 0)
            {
                return TzCommandError.impContraAccountNotFound;
            }
            #endregion

            dtPayment.Rows[0]["partyFID"] = -1;
            dtPayment.Rows[0]["personRoleFID"] = personRole;

            return ret;
        }
    }
}
