/*
 * Builds one payment-order record for a single invoice posting and appends it to alPaymentList.
 * The layout is chosen from the order type (DTA/LSV, EZAG, postal direct debit, Pain001, Pain008)
 * and from the payment type of the invoice's pay method. CreateOrderRecord first loads the pay
 * method, its bank, the party and the default, party and bank countries through one TzDBManager.
 * It checks that combination and composes the sender, receiver and bank address lines. A nested
 * switch then fills the record from those rows, the caller's client and bank account tables and
 * four expanded message lines. Running counters and a total are shared with the caller through ref
 * parameters, and the result is a list of TzCommandError that holds only Succeeded on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using IxtaVik.ESR;
using IxtaVik.IBAN;

namespace JalraRex
{
    partial class OnPayment : SQLTransaction
    {

        /// <summary>
        /// Takes one invoice row with its posting and returns a list of TzCommandError. paymentType
        /// reports the pay method's type, possibly converted to ISO20022 for a EUR postal cheque;
        /// it stays Invalid if the pay method query fails or finds nothing. intRecordNum,
        /// intSequenceNumber and decTotalAmount are running values owned by the caller across
        /// invoices. The DTA/LSV section advances the sequence number and the total for every
        /// record, and the record number for all but the LSV+ record. The Pain sections advance
        /// only the sequence number, and EZAG and postal direct-debit records touch none of them.
        /// isPF is read only by the Pain008 section.
        /// </summary>
        public static List<TzCommandError> CreateOrderRecord(TzNetClient TZ_CI, IxtaVik.PaymentOrder.IPaymentOrderSettings orderSettings, DataTable dtDefaultTexts, DataRow drInvoice, TzPaymentOrderType orderType, ref int intRecordNum, ref int intSequenceNumber, ref decimal decTotalAmount, TzDataRow drPaymentOrder, TzDataRow drPaymentOrderDetail, TzDataRow drPaymentOrderTransaction, ArrayList alPaymentList, DataRow drPosting, Type jokerType, DataTable dtPayment, DataTable dtPaymentRun, DataTable dtDefault, TzDataTable dtClient, TzDataTable dtClientBank, TzDataTable dtBankAccount, DataTable dtCHFCurrency, out TzPaymentType paymentType, bool isPF)
        {
			// Only the settings object that matches orderType is non-null after these casts. Each
			// branch below reads only its own settings variable. The DTA and LSV branch returns an
			// error code when the settings object its payment type needs is missing.
			IxtaVik.PaymentOrder.PayblesOrderSettings_DTA dtaOrderSettings = orderSettings as IxtaVik.PaymentOrder.PayblesOrderSettings_DTA;
			IxtaVik.PaymentOrder.PayblesOrderSettings_EZAG ezagOrderSettings = orderSettings as IxtaVik.PaymentOrder.PayblesOrderSettings_EZAG;
			IxtaVik.PaymentOrder.ReceivablesOrderSettings_LSV lsvOrderSettings = orderSettings as IxtaVik.PaymentOrder.ReceivablesOrderSettings_LSV;
			// pain001OrderSettings is used without a null test, so a Pain001 order needs a
			// PayblesOrderSettings_Pain001 instance. An EZAG order likewise needs
			// PayblesOrderSettings_EZAG for its UseIBAN and FeeChargeType reads.
			IxtaVik.PaymentOrder.PayblesOrderSettings_Pain001 pain001OrderSettings = orderSettings as IxtaVik.PaymentOrder.PayblesOrderSettings_Pain001;
			IxtaVik.PaymentOrder.ReceivablesOrderSettings_Pain008 pain008OrderSettings = orderSettings as IxtaVik.PaymentOrder.ReceivablesOrderSettings_Pain008;

            // An out parameter must be assigned before any return, so paymentType starts as
            // Invalid and keeps that value on the two early returns around the pay method query.
            paymentType = TzPaymentType.Invalid;
            // cmdErrorList stays empty except in the LSV+ (Type5) branch, which collects several
            // validation errors and returns them together.
            List<TzCommandError> cmdErrorList = new List<TzCommandError>();
            TzCommandError cmdError = TzCommandError.Succeeded;

            // One manager instance serves every lookup in this method, one query after another, so
            // each lookup reconfigures it before calling dbSelect.
            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            //
            //get paymentFID
            //
            int paymentFID = (int)drInvoice["payMethodFID"];

            DataTable payMethodTable = null;

            // Reset runs before the first query, which reads the pay method row selected by the
            // invoice's payMethodFID.
            dbManager.Reset();
            dbManager.Table = TzTable.PayMethod;

            // All columns are selected because later sections read payTypeFID, bankFID,
            // accountNum, payslipCode, mandanteID and dateOfSigning from this one row.
            dbManager.SelFlt = dbManager.SelFlt.All;

            dbManager.Criteria.Add(TzPayMethodFilter.payMethodFID, TzSQLOperator.EqualTo, paymentFID, true);

            // A database failure is handed back unchanged as the only entry of the returned list.
            cmdError = dbManager.dbSelect(out payMethodTable);

            if (cmdError != TzCommandError.Succeeded)
            {
                return new List<TzCommandError>() { cmdError };
            }

            // A null or empty result means the invoice's pay method does not exist. Only Rows[0]
            // is used from here on, so any further rows are ignored.
            if (payMethodTable == null || payMethodTable.Rows.Count == 0)
            {
                return new List<TzCommandError> { TzCommandError.PaymentMethodNotFound };
            }

            //
            //get payment type
            //
            paymentType = (TzPaymentType)payMethodTable.Rows[0]["payTypeFID"];

            // The client's own bank row is required before any record is built, except for EZAG
            // orders and the two postal cheque types. Example: a DTA order with Type4 and an empty
            // dtClientBank returns BankAccountNotFound. A DTA order with TypePostCheck continues,
            // and its TA827 record leaves the sender clearing number unset.
            if (orderType != TzPaymentOrderType.EZAG && paymentType != TzPaymentType.PostCheque && paymentType != TzPaymentType.TypePostCheck)
            {
                if (dtClientBank == null || dtClientBank.Rows.Count == 0)
                {
                    return new List<TzCommandError> { TzCommandError.BankAccountNotFound };
                }
            }

            //
            // DTA
            // 
            if (orderType == TzPaymentOrderType.DTA && dtaOrderSettings.UseIBAN)
            {
                // In IBAN mode a DTA order needs a non-blank IBAN on the company bank account. The
                // trimmed IBAN is then assigned to the row's accountNum column, which the DTA
                // records read for AccountFrom.AccountNumber. Only Rows[0] of dtBankAccount is
                // checked or changed.
                if (dtBankAccount.Rows[0]["iban"].ToString().Trim() == string.Empty)
                {
                    return new List<TzCommandError> { TzCommandError.BankAccountIBANMissing };
                }

                //allocate short account number with IBAN
                dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].Value =
                    dtBankAccount.Rows[0][TzBankAccountFilter.iban].StringTrimValue;
            }

            //
            // EZAG
            // 
            if (orderType == TzPaymentOrderType.EZAG && ezagOrderSettings.UseIBAN)
            {
                // In IBAN mode, EZAG checks accountNum rather than the iban column, because every
                // EZAG record takes both its charge and its debit account from accountNum.
                if (dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue == string.Empty)
                {
                    return new List<TzCommandError> { TzCommandError.BankAccountNumMissing };
                }
            }

            //
            // get payment type
            //
            DataTable paymentTypeTable = null;

            // Loads the pay method's bank into paymentTypeTable, from which later code reads code,
            // swift, bankPC, name, address, zipCode, city, countryFID and countryCode. An empty
            // result is not an error at this point; whether it becomes one depends on the payment
            // type checked further down.
            dbManager.Table = TzTable.Bank;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzBankFrnFilter.name | TzBankFrnFilter.countryFID | TzBankFrnFilter.CountryCode | TzBankFrnFilter.swift;

            // The pay method's bankFID selects the bank. A bankFID of -1 also blocks the EUR
            // conversion just below.
            dbManager.Criteria.Add(TzBankFilter.bankFID, TzSQLOperator.EqualTo, (int)payMethodTable.Rows[0]["bankFID"], true);

            cmdError = dbManager.dbSelect(out paymentTypeTable);
            if (cmdError != TzCommandError.Succeeded)
            {
                return new List<TzCommandError> { cmdError };
            }

            // A postal cheque paid in EUR to a real bank is re-routed as ISO20022 for every order
            // type except Pain001. Example: PostCheque, invoice currency " eur" (trimmed and
            // upper-cased to "EUR"), bankFID 17 and order DTA make paymentType ISO20022, and the
            // caller sees that through the out parameter. With bankFID -1 or currency CHF it stays
            // PostCheque.
            if (orderType != TzPaymentOrderType.Pain001 && paymentType == TzPaymentType.PostCheque && drInvoice["currencyCode"].ToString().Trim().ToUpper() == "EUR" && (int)payMethodTable.Rows[0]["bankFID"] != -1)
            {
                paymentType = TzPaymentType.ISO20022;

                // DTA and LSV read the client bank row for this type.
                if ((orderType == TzPaymentOrderType.DTA || orderType == TzPaymentOrderType.LSV) && (dtClientBank == null || dtClientBank.Rows.Count == 0))
                {
                    return new List<TzCommandError> { TzCommandError.BankAccountNotFound };
                }
            }
            
            // Every payment type except Type4, TypePostCheck and PostCheque needs the bank row,
            // because its records read bank columns straight from Rows[0]. The three exempted
            // types are built below without reading the bank row.
            if (paymentType != TzPaymentType.Type4 && paymentType != TzPaymentType.TypePostCheck && paymentType != TzPaymentType.PostCheque)
            {
                if (paymentTypeTable == null || paymentTypeTable.Rows.Count == 0)
                {
                    return new List<TzCommandError> { TzCommandError.BankAccountNotFound };
                }
            }

            // Outside the Pain formats, a payment in a currency other than the default one is
            // allowed only for ISO20022, ISO20022CH, Type4 and Type5. Example: a DTA payment with
            // currencyFID 3, a default of 1 and type TypePost returns
            // FCCurrencyNotAllowedForPaymentMethod. The same payment as a converted EUR postal
            // cheque passes, because it is now ISO20022.
            if (orderType != TzPaymentOrderType.Pain001 && orderType != TzPaymentOrderType.Pain008 && (int)dtPayment.Rows[0]["currencyFID"] != (int)dtDefault.Rows[0]["isDefaultCurrencyFID"])
            {
                if (paymentType != TzPaymentType.ISO20022 && paymentType != TzPaymentType.ISO20022CH && paymentType != TzPaymentType.Type4 && paymentType != TzPaymentType.Type5)
                {
                    return new List<TzCommandError> { TzCommandError.FCCurrencyNotAllowedForPaymentMethod };
                }
            }

            //
            // get party
            //

            DataTable partyTable = null;

            // The party query begins with Reset, as the pay method query did, rather than only
            // switching Table like the country queries.
            dbManager.Reset();
            dbManager.Table = TzTable.Party;
            // The selection is narrowed to the party columns this method reads: name, address1,
            // zip, city and countryFID, plus the countryCode that the Pain sections pass to
            // FillPostalAddress.
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                               TzPartyFilter.name | TzPartyFilter.countryFID | TzPartyFilter.zip |
                               TzPartyFilter.address1 | TzPartyFilter.city | TzPartyFilter.payslipCode |
                               TzPartyFilter.address2;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                               TzPartyFrnFilter.accountNum | TzPartyFrnFilter.iban | TzPartyFrnFilter.CountryCode;

            // The party comes from the invoice's partyFID.
            dbManager.Criteria.Add(TzPartyFilter.partyFID, TzSQLOperator.EqualTo, (int)drInvoice["partyFID"], true);

            // A failed query returns its error. The receiver country lookup below indexes
            // partyTable.Rows[0] directly, so a missing party throws there.
            cmdError = dbManager.dbSelect(out partyTable);

            if (cmdError != TzCommandError.Succeeded)
            {
                return new List<TzCommandError> { cmdError };
            }

            //
            //get sender info
            //
            string senderName = string.Empty;

            // Setting Table resets the criteria before this and the next country lookups, so each
            // one selects by its own countryFID criterion only.
            dbManager.Table = TzTable.Country;
            // Looks up the default country given by defCountryFID in dtDefault. Its row is the
            // reference for the receiver and bank prefixes below, which compare countryID values
            // against defaultCountryTable.Rows[0].
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCountryFilter.code | TzCountryFilter.countryFID;
            dbManager.Criteria.Add(TzCountryFilter.countryFID, TzSQLOperator.EqualTo, (int)dtDefault.Rows[0]["defCountryFID"], true);
            DataTable defaultCountryTable = null;
            cmdError = dbManager.dbSelect(out defaultCountryTable);

            if (cmdError != TzCommandError.Succeeded)
            {
                return new List<TzCommandError> { cmdError };
            }

            if (defaultCountryTable != null && defaultCountryTable.Rows.Count > 0)
            {
                senderName = defaultCountryTable.Rows[0]["code"].ToString().Trim() + " ";
            }

            // senderName serves as AddressLine4 of the sender in the DTA records. It is the
            // client's trimmed zip and city joined by a space; for example, zip "3000" and city
            // "Bern" give "3000 Bern".
            senderName = dtClient.Rows[0][TzClientFilter.zip].StringTrimValue + " " + dtClient.Rows[0][TzClientFilter.city].StringTrimValue;

            // partier becomes the receiver's zip-and-city line, with the party's country code in
            // front only for a party outside the default country.
            string partier = string.Empty;

            //
            // get receiver info
            //
            dbManager.Table = TzTable.Country;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCountryFilter.code | TzCountryFilter.countryFID;
            // The receiver's country is found by the party's countryFID.
            dbManager.Criteria.Add(TzCountryFilter.countryFID, TzSQLOperator.EqualTo, (int)partyTable.Rows[0]["countryFID"], true);
            DataTable partyCountryTable = null;
            cmdError = dbManager.dbSelect(out partyCountryTable);

            if (cmdError != TzCommandError.Succeeded)
            {
                return new List<TzCommandError>() { cmdError };
            }

            // An empty result, or the default country, gives no prefix. The comparison reads
            // defaultCountryTable.Rows[0], so the default country row must exist whenever partyCountryTable
            // has a row.
            if (partyCountryTable == null || partyCountryTable.Rows.Count == 0 || (int)partyCountryTable.Rows[0]["countryID"] == (int)defaultCountryTable.Rows[0]["countryID"])
            {
                partier = string.Empty;
            }
            else
            {
                partier = partyCountryTable.Rows[0]["code"].ToString().Trim() + " ";
            }

            // Example: a party in "DE", not the default country, with zip "10115" and city
            // "Berlin" gives "DE 10115 Berlin". The same party in the default country gives "10115
            // Berlin".
            partier = partier + partyTable.Rows[0]["zip"].ToString().Trim() + " " + partyTable.Rows[0]["city"].ToString().Trim();

            // set bank address
            string empfB = string.Empty;

            // b_Swiss stays true when there is no bank row and turns false only for a bank whose
            // country code is neither CH nor LI. Only the Pain001 ISO20022 and ISO20022CH cases
            // read it, to choose between BIC and Swiss bank code.
            bool b_Swiss = true;

            if (paymentTypeTable != null && paymentTypeTable.Rows.Count > 0)
            {
                // The bank address line empfB is built only when a bank row exists; otherwise it
                // stays empty.
                dbManager.Table = TzTable.Country;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzCountryFilter.code | TzCountryFilter.countryFID;
                // The prefix for the bank address is taken from the bank's own countryFID.
                dbManager.Criteria.Add(TzCountryFilter.countryFID, TzSQLOperator.EqualTo, (int)paymentTypeTable.Rows[0]["countryFID"], true);
                DataTable bankCountryTable = null;
                cmdError = dbManager.dbSelect(out bankCountryTable);

                if (cmdError != TzCommandError.Succeeded)
                {
                    return new List<TzCommandError> { cmdError };
                }

                // Same rule as for the party: the code prefix is left off when the bank's country
                // is the default one or has no country row.
                if (bankCountryTable == null || bankCountryTable.Rows.Count == 0 || (int)bankCountryTable.Rows[0]["countryID"] == (int)defaultCountryTable.Rows[0]["countryID"])
                {
                    empfB = string.Empty;
                }
                else
                {
                    empfB = bankCountryTable.Rows[0]["code"].ToString().Trim() + " ";
                }

                // Example: a bank in "FR" with zipCode "75001" and city "Paris" gives "FR 75001
                // Paris". This line becomes the last bank address line in the TA827 IP and TA830
                // records.
                empfB = empfB + paymentTypeTable.Rows[0]["zipCode"].ToString().Trim() + " " + paymentTypeTable.Rows[0]["city"].ToString().Trim();

                //Bankverbindung im Ausland
                if ((int)paymentTypeTable.Rows[0]["countryFID"] == -1)
                {
                    // A bank with countryFID -1 is rejected here for every order type, even though
                    // its country lookup and address line have already been done.
                    return new List<TzCommandError> { TzCommandError.InvalidPaymentCountry };
                }
                //Kein Auslandsinkasso
                //Rech.Domizilierung, EZ-Reg.-Nr ==> Nur Schweizer Banken
                if (paymentTypeTable.Rows[0]["countryCode"].ToString().Trim().ToUpper() != "CH" && paymentTypeTable.Rows[0]["countryCode"].ToString().Trim().ToUpper() != "LI")
                {
                    // Banks in CH or LI count as Swiss. The code is trimmed and upper-cased before
                    // the comparison, so " ch" matches too.
                    b_Swiss = false;
                }
            }

            // Each of the four default message templates is passed to TzJokerManager.GetString
            // together with jokerType and the invoice row. The results become the reason, purpose,
            // information or remittance lines of the records. Pain001, Pain008 and TA836 records
            // use only some of them, and TA826 and EZAG Type4 records use none.
            string s_Nachricht1 = TzJokerManager.GetString(dtDefaultTexts.Rows[0]["messageLine1"].ToString().Trim(), jokerType, drInvoice);
            string s_Nachricht2 = TzJokerManager.GetString(dtDefaultTexts.Rows[0]["messageLine2"].ToString().Trim(), jokerType, drInvoice);
            string s_Nachricht3 = TzJokerManager.GetString(dtDefaultTexts.Rows[0]["messageLine3"].ToString().Trim(), jokerType, drInvoice);
            string s_Nachricht4 = TzJokerManager.GetString(dtDefaultTexts.Rows[0]["messageLine4"].ToString().Trim(), jokerType, drInvoice);

            // DebitorRechnungsnummer setzen
            bool b_DebFakNum = (bool)dtDefault.Rows[0]["useDebtorFreeInvoiceNum"];

            // These locals are declared before the outer switch. All but currentpaymentType are
            // assigned and read only in the Pain001 section.
            ZALVILIX.ICreditorPaymentDetail creditPaymentDetail;
            bool? SEPA_Candidate;
            bool? DomesticPayment;
			TzISOPaymentTypeAttribute isoPaymentTypeAttr;
            string iban;
            bool hasIBAN;
            TzPaymentType currentpaymentType;

            // Each section below either appends exactly one record to alPaymentList and leaves the
            // switch toward the final Succeeded return, or returns an error list. DTA/LSV builds
            // TA8xx or LSV+ records, EZAG its own payment records, postal direct debit a postal
            // record, and Pain001 and Pain008 ZALVILIX creditor or debtor payment details.
            switch (orderType)
            {
                //
                //DTA
                //
                case TzPaymentOrderType.DTA:
                case TzPaymentOrderType.LSV:
                    // DTA and LSV share one section, and the company bank account must be marked
                    // for the Credit direction. Example: an account whose expectedDirection is
                    // Debit returns InvalidPaymentDirection here, although it would pass the EZAG
                    // check.
                    if (dtBankAccount.Rows[0][TzBankAccountFilter.expectedDirection].IntValue != (int)PaymentDirection.Credit)
                    // PaymentDirection.Credit means Payment
                    {
                        return new List<TzCommandError> { TzCommandError.InvalidPaymentDirection };
                    }

                    currentpaymentType = paymentType;

                    // Type5 builds an LSV+ record and needs the LSV settings. Every other type
                    // reads CreatorID and SenderID from the DTA settings. Example: Type5 with only
                    // DTA settings returns InvalidPaymentType.
                    if (currentpaymentType == TzPaymentType.Type5 ? lsvOrderSettings == null : dtaOrderSettings == null)
                    {
                        return new List<TzCommandError> { TzCommandError.InvalidPaymentType };
                    }

                    // The DTA/LSV records take the beneficiary from the party row and partier, and
                    // the sender from the company bank account, dtClient and senderName. The
                    // amount comes from the posting in the posting's own currency.
                    switch (currentpaymentType)
                    {
                        // TA827 normal record for postal cheques. A EUR postal cheque to a bank
                        // has already become ISO20022, so this case sees only the postal cheques
                        // that were not converted.
                        case TzPaymentType.PostCheque:
                        case TzPaymentType.TypePostCheck:
                            TA827PaymentRecord paymentRecord_TA827_TS = new TA827PaymentRecord();
                            paymentRecord_TA827_TS.InternalPaymentType = TA_827_PAYMENT.NORMAL;

                            // Here and for AccountTo, the pay method's account number passes
                            // through PrepareAccountNum with 9 and "0". The TypePost and Type10
                            // records use it as stored.
                            paymentRecord_TA827_TS.EndBeneficiary.AccountNumber = PrepareAccountNum((string)payMethodTable.Rows[0]["accountNum"], 9, "0");
                            paymentRecord_TA827_TS.EndBeneficiary.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA827_TS.EndBeneficiary.AddressLine2 = string.Empty;
                            paymentRecord_TA827_TS.EndBeneficiary.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA827_TS.EndBeneficiary.AddressLine4 = partier;
                            paymentRecord_TA827_TS.AccountTo.AccountNumber = PrepareAccountNum((string)payMethodTable.Rows[0]["accountNum"], 9, "0");
                            paymentRecord_TA827_TS.AccountTo.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA827_TS.AccountTo.AddressLine2 = string.Empty;
                            paymentRecord_TA827_TS.AccountTo.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA827_TS.AccountTo.AddressLine4 = partier;
                            paymentRecord_TA827_TS.AccountFrom.AccountNumber = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            paymentRecord_TA827_TS.AccountFrom.AddressLine1 = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            paymentRecord_TA827_TS.AccountFrom.AddressLine2 = string.Empty;
                            paymentRecord_TA827_TS.AccountFrom.AddressLine3 = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            paymentRecord_TA827_TS.AccountFrom.AddressLine4 = senderName;
                            // The client bank is optional only for these two types, since the
                            // earlier client bank check skipped them. Without it the sender
                            // clearing number is not set.
                            if (dtClientBank != null && dtClientBank.Rows.Count > 0)
                            {
                                paymentRecord_TA827_TS.AccountFrom.ClearingNumber = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;
                            }
                            paymentRecord_TA827_TS.Currency = (string)drPosting["currencyCode"];
                            // The record takes the posting amount as a double, while
                            // decTotalAmount keeps the exact decimal sum.
                            paymentRecord_TA827_TS.Amount = (double)(decimal)drPosting["fcAmount"];
                            paymentRecord_TA827_TS.CreationDate.DateTime = DateTime.Now;
                            paymentRecord_TA827_TS.ProcessingDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            // The record number is pre-incremented: with intRecordNum at 4 this
                            // record uses "5", and the caller sees 5 afterwards. It is combined
                            // with the payment's paymentNum into the transaction number.
                            paymentRecord_TA827_TS.SetTransactionNumber(dtPayment.Rows[0]["paymentNum"].ToString(), (++intRecordNum).ToString());
                            paymentRecord_TA827_TS.DataFileCreatorID = dtaOrderSettings.CreatorID;
                            paymentRecord_TA827_TS.DataFileSenderID = dtaOrderSettings.SenderID;
                            paymentRecord_TA827_TS.ReasonForPaymentLine1 = s_Nachricht1;
                            paymentRecord_TA827_TS.ReasonForPaymentLine2 = s_Nachricht2;
                            paymentRecord_TA827_TS.ReasonForPaymentLine3 = s_Nachricht3;
                            paymentRecord_TA827_TS.ReasonForPaymentLine4 = s_Nachricht4;
                            // The sequence number is post-incremented: with intSequenceNumber at 7
                            // the record gets 7, and the caller sees 8.
                            paymentRecord_TA827_TS.EntrySequenceNumber = intSequenceNumber++;
                            decTotalAmount += (decimal)drPosting["fcAmount"];
                            alPaymentList.Add(paymentRecord_TA827_TS);
                            break;
                        // TA827 IP payment for Type10. AccountTo is the beneficiary's bank, with
                        // its bankPC, name, address and empfB. EndBeneficiary is the party, with
                        // the account number as stored. Both carry the bank's clearing code, and
                        // the header clearing is switched off for this record.
                        case TzPaymentType.Type10:
                            TA827PaymentRecord paymentRecord_TA827_IP = new TA827PaymentRecord();
                            paymentRecord_TA827_IP.InternalPaymentType = TA_827_PAYMENT.IP_PAYMENT;
                            paymentRecord_TA827_IP.ShowHeaderClearing = false;
                            paymentRecord_TA827_IP.AccountTo.AccountNumber = PrepareAccountNum((string)paymentTypeTable.Rows[0]["bankPC"], 9, "0");
                            paymentRecord_TA827_IP.AccountTo.AddressLine1 = (string)paymentTypeTable.Rows[0]["name"];
                            paymentRecord_TA827_IP.AccountTo.AddressLine2 = string.Empty;
                            paymentRecord_TA827_IP.AccountTo.AddressLine3 = (string)paymentTypeTable.Rows[0]["address"];
                            paymentRecord_TA827_IP.AccountTo.AddressLine4 = empfB;
                            paymentRecord_TA827_IP.AccountTo.ClearingNumber = (string)paymentTypeTable.Rows[0]["code"];
                            paymentRecord_TA827_IP.AccountFrom.AccountNumber = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            paymentRecord_TA827_IP.AccountFrom.AddressLine1 = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            paymentRecord_TA827_IP.AccountFrom.AddressLine2 = string.Empty;
                            paymentRecord_TA827_IP.AccountFrom.AddressLine3 = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            paymentRecord_TA827_IP.AccountFrom.AddressLine4 = senderName;
                            paymentRecord_TA827_IP.AccountFrom.ClearingNumber = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;
                            paymentRecord_TA827_IP.EndBeneficiary.AccountNumber = (string)payMethodTable.Rows[0]["accountNum"];
                            paymentRecord_TA827_IP.EndBeneficiary.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA827_IP.EndBeneficiary.AddressLine2 = string.Empty;
                            paymentRecord_TA827_IP.EndBeneficiary.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA827_IP.EndBeneficiary.AddressLine4 = partier;
                            paymentRecord_TA827_IP.EndBeneficiary.ClearingNumber = (string)paymentTypeTable.Rows[0]["code"];
                            paymentRecord_TA827_IP.Currency = drPosting["currencyCode"].ToString().Trim();
                            paymentRecord_TA827_IP.Amount = (double)(decimal)drPosting["fcAmount"];
                            paymentRecord_TA827_IP.CreationDate.DateTime = DateTime.Now;
                            paymentRecord_TA827_IP.ProcessingDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            paymentRecord_TA827_IP.SetTransactionNumber(dtPayment.Rows[0]["paymentNum"].ToString(), (++intRecordNum).ToString());
                            paymentRecord_TA827_IP.DataFileCreatorID = dtaOrderSettings.CreatorID;
                            paymentRecord_TA827_IP.DataFileSenderID = dtaOrderSettings.SenderID;
                            paymentRecord_TA827_IP.ReasonForPaymentLine1 = s_Nachricht1;
                            paymentRecord_TA827_IP.ReasonForPaymentLine2 = s_Nachricht2;
                            paymentRecord_TA827_IP.ReasonForPaymentLine3 = s_Nachricht3;
                            paymentRecord_TA827_IP.ReasonForPaymentLine4 = s_Nachricht4;
                            paymentRecord_TA827_IP.EntrySequenceNumber = intSequenceNumber++;
                            decTotalAmount += (decimal)drPosting["fcAmount"];
                            alPaymentList.Add(paymentRecord_TA827_IP);
                            break;
                        // TA827 normal record for TypePost. The party is both AccountTo and
                        // EndBeneficiary, each with the bank's clearing code and the account
                        // number as stored.
                        case TzPaymentType.TypePost:
                            TA827PaymentRecord paymentRecord_TA827_PZ = new TA827PaymentRecord();
                            paymentRecord_TA827_PZ.InternalPaymentType = TA_827_PAYMENT.NORMAL;
                            paymentRecord_TA827_PZ.AccountTo.AccountNumber = (string)payMethodTable.Rows[0]["accountNum"];
                            paymentRecord_TA827_PZ.AccountTo.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA827_PZ.AccountTo.AddressLine2 = string.Empty;
                            paymentRecord_TA827_PZ.AccountTo.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA827_PZ.AccountTo.AddressLine4 = partier;
                            paymentRecord_TA827_PZ.AccountTo.ClearingNumber = (string)paymentTypeTable.Rows[0]["code"];
                            paymentRecord_TA827_PZ.AccountFrom.AccountNumber = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            paymentRecord_TA827_PZ.AccountFrom.AddressLine1 = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            paymentRecord_TA827_PZ.AccountFrom.AddressLine2 = string.Empty;
                            paymentRecord_TA827_PZ.AccountFrom.AddressLine3 = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            paymentRecord_TA827_PZ.AccountFrom.AddressLine4 = senderName;
                            paymentRecord_TA827_PZ.AccountFrom.ClearingNumber = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;
                            paymentRecord_TA827_PZ.EndBeneficiary.AccountNumber = (string)payMethodTable.Rows[0]["accountNum"];
                            paymentRecord_TA827_PZ.EndBeneficiary.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA827_PZ.EndBeneficiary.AddressLine2 = string.Empty;
                            paymentRecord_TA827_PZ.EndBeneficiary.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA827_PZ.EndBeneficiary.AddressLine4 = partier;
                            paymentRecord_TA827_PZ.EndBeneficiary.ClearingNumber = (string)paymentTypeTable.Rows[0]["code"];
                            paymentRecord_TA827_PZ.Currency = drPosting["currencyCode"].ToString().Trim();
                            paymentRecord_TA827_PZ.Amount = (double)(decimal)drPosting["fcAmount"];
                            paymentRecord_TA827_PZ.CreationDate.DateTime = DateTime.Now;
                            paymentRecord_TA827_PZ.ProcessingDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            paymentRecord_TA827_PZ.SetTransactionNumber(dtPayment.Rows[0]["paymentNum"].ToString(), (++intRecordNum).ToString());
                            paymentRecord_TA827_PZ.DataFileCreatorID = dtaOrderSettings.CreatorID;
                            paymentRecord_TA827_PZ.DataFileSenderID = dtaOrderSettings.SenderID;
                            paymentRecord_TA827_PZ.ReasonForPaymentLine1 = s_Nachricht1;
                            paymentRecord_TA827_PZ.ReasonForPaymentLine2 = s_Nachricht2;
                            paymentRecord_TA827_PZ.ReasonForPaymentLine3 = s_Nachricht3;
                            paymentRecord_TA827_PZ.ReasonForPaymentLine4 = s_Nachricht4;
                            paymentRecord_TA827_PZ.EntrySequenceNumber = intSequenceNumber++;
                            decTotalAmount += (decimal)drPosting["fcAmount"];
                            alPaymentList.Add(paymentRecord_TA827_PZ);
                            break;
                        // TA830 record, used for genuine ISO20022 pay methods and for converted
                        // EUR postal cheques. The bank row is certain here, because ISO20022 is
                        // not one of the exempted types.
                        case TzPaymentType.ISO20022:
                            TA830PaymentRecord paymentRecord_TA830 = new TA830PaymentRecord();
                            paymentRecord_TA830.AccountTo.AccountNumber = (string)payMethodTable.Rows[0]["accountNum"];
                            paymentRecord_TA830.AccountTo.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA830.AccountTo.AddressLine2 = string.Empty;
                            paymentRecord_TA830.AccountTo.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA830.AccountTo.AddressLine4 = partier;
                            if (paymentTypeTable.Rows.Count > 0)
                            {
                                // With a SWIFT code, the bank is identified by 'A' and given by
                                // its code and SWIFT. Without one, it is identified by 'D' and
                                // given by its name and address, with empfB as the last line.
                                if (paymentTypeTable.Rows[0]["swift"].ToString().Trim() != string.Empty)
                                {
                                    paymentRecord_TA830.IdentificationOfBankAddress = 'A';
                                    paymentRecord_TA830.BeneficiaryBank.AccountNumber = paymentTypeTable.Rows[0]["code"].ToString().Trim();
                                    paymentRecord_TA830.BeneficiaryBank.AddressLine1 = paymentTypeTable.Rows[0]["swift"].ToString().Trim();
                                }
                                else
                                {
                                    paymentRecord_TA830.IdentificationOfBankAddress = 'D';
                                    paymentRecord_TA830.BeneficiaryBank.AccountNumber = paymentTypeTable.Rows[0]["code"].ToString().Trim();
                                    paymentRecord_TA830.BeneficiaryBank.AddressLine1 = paymentTypeTable.Rows[0]["name"].ToString().Trim();
                                    paymentRecord_TA830.BeneficiaryBank.AddressLine2 = string.Empty;
                                    paymentRecord_TA830.BeneficiaryBank.AddressLine3 = paymentTypeTable.Rows[0]["address"].ToString().Trim();
                                    paymentRecord_TA830.BeneficiaryBank.AddressLine4 = empfB;
                                }
                            }
                            paymentRecord_TA830.AccountFrom.AccountNumber = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            // Here the sender's name and street are read by column name: street,
                            // where the TA827 records use the address1 field.
                            paymentRecord_TA830.AccountFrom.AddressLine1 = dtClient.Rows[0]["name"].ToString().Trim();
                            paymentRecord_TA830.AccountFrom.AddressLine2 = string.Empty;
                            paymentRecord_TA830.AccountFrom.AddressLine3 = dtClient.Rows[0]["street"].ToString().Trim();
                            paymentRecord_TA830.AccountFrom.AddressLine4 = senderName;
                            paymentRecord_TA830.AccountFrom.ClearingNumber = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;
                            paymentRecord_TA830.ValueDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            paymentRecord_TA830.Currency = drPosting["currencyCode"].ToString().Trim();
                            paymentRecord_TA830.Amount = (double)(decimal)drPosting["fcAmount"];
                            paymentRecord_TA830.CreationDate.DateTime = DateTime.Now;
                            paymentRecord_TA830.ValueDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            paymentRecord_TA830.SetTransactionNumber(dtPayment.Rows[0]["paymentNum"].ToString(), (++intRecordNum).ToString());
                            paymentRecord_TA830.DataFileCreatorID = dtaOrderSettings.CreatorID;
                            paymentRecord_TA830.DataFileSenderID = dtaOrderSettings.SenderID;
                            paymentRecord_TA830.ReasonForPaymentLine1 = s_Nachricht1;
                            paymentRecord_TA830.ReasonForPaymentLine2 = s_Nachricht2;
                            paymentRecord_TA830.ReasonForPaymentLine3 = s_Nachricht3;
                            paymentRecord_TA830.ReasonForPaymentLine4 = s_Nachricht4;
                            paymentRecord_TA830.EntrySequenceNumber = intSequenceNumber++;
                            // The DTA fee charge type is turned into text for the first bank
                            // instruction line; the other three lines stay blank.
                            paymentRecord_TA830.BankPaymentInstructionLine1 = TzAttributProvider.ToText(dtaOrderSettings.FeeChargeType);
                            paymentRecord_TA830.BankPaymentInstructionLine2 = string.Empty;
                            paymentRecord_TA830.BankPaymentInstructionLine3 = string.Empty;
                            paymentRecord_TA830.BankPaymentInstructionLine4 = string.Empty;
                            decTotalAmount += (decimal)drPosting["fcAmount"];
                            alPaymentList.Add(paymentRecord_TA830);
                            break;
                        // TA836 record for ISO20022CH, with the party's account flagged as an
                        // IBAN. IdentificationOfBankAddress starts as ' ' and becomes 'A' with a
                        // SWIFT code, or 'D' with the bank's name and zip-city line.
                        case TzPaymentType.ISO20022CH:
                            TA836PaymentRecord paymentRecord_TA836 = new TA836PaymentRecord();
                            paymentRecord_TA836.AccountTo.AccountNumber = (string)payMethodTable.Rows[0]["accountNum"];
                            paymentRecord_TA836.AccountTo.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA836.AccountTo.AddressLine2 = string.Empty;
                            paymentRecord_TA836.AccountTo.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA836.AccountTo.AddressLine4 = partier;
                            paymentRecord_TA836.AccountTo.IsIBAN = true;
                            paymentRecord_TA836.AccountFrom.AccountNumber = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            paymentRecord_TA836.AccountFrom.AddressLine1 = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            paymentRecord_TA836.AccountFrom.AddressLine2 = string.Empty;
                            paymentRecord_TA836.AccountFrom.AddressLine3 = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            paymentRecord_TA836.AccountFrom.AddressLine4 = senderName;
                            paymentRecord_TA836.AccountFrom.ClearingNumber = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;
                            paymentRecord_TA836.IdentificationOfBankAddress = ' ';
                            if (paymentTypeTable.Rows.Count > 0)
                            {
                                if (paymentTypeTable.Rows[0]["swift"].ToString().Trim() != string.Empty)
                                {
                                    paymentRecord_TA836.IdentificationOfBankAddress = 'A';
                                    paymentRecord_TA836.BeneficiaryInstitutionLine1 = paymentTypeTable.Rows[0]["swift"].ToString().Trim();
                                }
                                else
                                {
                                    paymentRecord_TA836.IdentificationOfBankAddress = 'D';
                                    paymentRecord_TA836.BeneficiaryInstitutionLine1 = paymentTypeTable.Rows[0]["name"].ToString().Trim();
                                    paymentRecord_TA836.BeneficiaryInstitutionLine2 = paymentTypeTable.Rows[0]["zipCode"].ToString().Trim() + " " + paymentTypeTable.Rows[0]["city"].ToString().Trim();
                                }
                            }
                            // RulesForCharges takes the integer value of the DTA fee charge type,
                            // whereas TA830 uses its text.
                            paymentRecord_TA836.RulesForCharges = Convert.ToInt32(dtaOrderSettings.FeeChargeType);

                            paymentRecord_TA836.Currency = drPosting["currencyCode"].ToString().Trim();
                            if ((int)(drPosting["currencyFID"]) == (int)dtDefault.Rows[0]["isDefaultCurrencyFID"])
                            {
                                paymentRecord_TA836.Amount = (double)(decimal)drPosting["fcAmount"];
                                decTotalAmount += (decimal)drPosting["fcAmount"];
                            }
                            else
                            {
                                paymentRecord_TA836.Amount = (double)(decimal)drPosting["fcAmount"];
                                decTotalAmount += (decimal)drPosting["fcAmount"];
                            }
                            paymentRecord_TA836.CreationDate.DateTime = DateTime.Now;
                            paymentRecord_TA836.ValueDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            paymentRecord_TA836.SetTransactionNumber(dtPayment.Rows[0]["paymentNum"].ToString(), (++intRecordNum).ToString());
                            paymentRecord_TA836.DataFileCreatorID = dtaOrderSettings.CreatorID;
                            paymentRecord_TA836.DataFileSenderID = dtaOrderSettings.SenderID;
                            // The purpose is marked 'U' and gets only the first three message
                            // lines.
                            paymentRecord_TA836.IdentificationPurpose = 'U';
                            paymentRecord_TA836.PurposeLine1 = s_Nachricht1;
                            paymentRecord_TA836.PurposeLine2 = s_Nachricht2;
                            paymentRecord_TA836.PurposeLine3 = s_Nachricht3;
                            paymentRecord_TA836.EntrySequenceNumber = intSequenceNumber++;
                            alPaymentList.Add(paymentRecord_TA836);
                            break;
                        // LSV+ record for Type5 collections, built from the LSV settings. It takes
                        // the current sequence number and advances it, but does not touch
                        // intRecordNum.
                        case TzPaymentType.Type5:
                            string senderID = lsvOrderSettings.SenderID;
                            string creatorID = lsvOrderSettings.CreatorID;
                            DateTime date = DateTime.Now;
                            int lsvPlusSequenceNo = intSequenceNumber++;
                            var lsv = new TzLSVPlus875Record(senderID, creatorID, date, lsvPlusSequenceNo, lsvOrderSettings.IsTest);
                            // The debtor is the party, with the pay method's account and the
                            // bank's code. The creditor is the company, identified by its IBAN.
                            lsv.DebtorAccount = (string)payMethodTable.Rows[0]["accountNum"];
                            lsv.DebtorAddress.Name = (string)partyTable.Rows[0]["name"];
                            lsv.DebtorAddress.Street = (string)partyTable.Rows[0]["address1"];
                            lsv.DebtorAddress.City = (string)partyTable.Rows[0]["city"];
                            lsv.DebtorAddress.PostalCode = (string)partyTable.Rows[0]["zip"];
                            lsv.DebtorBankCode = (string)paymentTypeTable.Rows[0]["code"];

                            // A missing creditor IBAN is collected instead of returned, so the ESR
                            // length and ESR party number checks below can add their errors to the
                            // same list.
                            if (dtBankAccount.Rows[0][TzBankAccountFilter.iban].StringTrimValue == string.Empty)
                            {
                                cmdErrorList.Add(TzCommandError.BankAccountIBANMissing);
                            }

                            lsv.CreditorIBAN = dtBankAccount.Rows[0][TzBankAccountFilter.iban].StringTrimValue;
                            lsv.CreditorAddress.Name = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            lsv.CreditorAddress.PostalCode = dtClient.Rows[0][TzClientFilter.zip].StringTrimValue;
                            lsv.CreditorAddress.City = dtClient.Rows[0][TzClientFilter.city].StringTrimValue;
                            lsv.CreditorAddress.Street = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            lsv.CreditorBankCode = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;

                            if (lsvOrderSettings.PaymentType == TzLSVPPaymentType.Esr9_31)
                            {
                                // For Esr9_31 the trimmed reference must be exactly 27 characters;
                                // a 26-character payslipCode, for example, adds InvalidESRLength.
                                if (drInvoice["payslipCode"].ToString().Trim().Length != 27)
                                {
                                    cmdErrorList.Add(TzCommandError.InvalidESRLength);
                                }
                            }

                            lsv.PaymentType = lsvOrderSettings.PaymentType;
                            // The reference is stored trimmed, as in the length check above.
                            lsv.ReferenceNum = drInvoice["payslipCode"].ToString().Trim();

                            // With useDebtorFreeInvoiceNum on, a non-blank freeInvoiceNum is used.
                            // Otherwise invoiceNum is used, including when the free number is
                            // blank.
                            if (b_DebFakNum && drInvoice["freeInvoiceNum"].ToString().Trim() != string.Empty)
                            {
                                lsv.InvoiceNum = drInvoice["freeInvoiceNum"].ToString().Trim();
                            }
                            else
                            {
                                lsv.InvoiceNum = drInvoice["invoiceNum"].ToString().Trim();
                            }

                            string esrNum = dtBankAccount.Rows[0][TzBankAccountFilter.esrNum].StringTrimValue;
                            // The ESR party number is required only for Esr9_31; other LSV payment
                            // types accept an empty one.
                            if (esrNum == string.Empty && lsvOrderSettings.PaymentType == TzLSVPPaymentType.Esr9_31)
                            {
                                cmdErrorList.Add(TzCommandError.ESRPartyNumMissing);
                            }

                            lsv.EsrPartyNum = esrNum;

                            lsv.Currency = drPosting["currencyCode"].ToString().Trim();
                            lsv.Amount = (decimal)drPosting["fcAmount"];
                            // The due date comes from the payment run's docDate, while the TA8xx
                            // records take their dates from dtPayment.
                            lsv.DueDate = (DateTime)dtPaymentRun.Rows[0]["docDate"];
                            lsv.Message.Message1 = s_Nachricht1;
                            lsv.Message.Message2 = s_Nachricht2;
                            lsv.Message.Message3 = s_Nachricht3;
                            lsv.Message.Message4 = s_Nachricht4;

                            // Any collected error returns the whole list before the amount reaches
                            // decTotalAmount or the record reaches alPaymentList.
                            // intSequenceNumber has already moved on by then.
                            if (cmdErrorList.Count > 0)
                            {
                                return cmdErrorList;
                            }

                            decTotalAmount += (decimal)drPosting["fcAmount"];
                            alPaymentList.Add(lsv);
                            break;
                        case TzPaymentType.Type4:
                            // TA826 record for Type4 ESR payments. The beneficiary account goes
                            // through PrepareAccountNum as in the postal cheque record, and the
                            // ESR reference is the trimmed payslipCode.
                            TA826PaymentRecord paymentRecord_TA826 = new TA826PaymentRecord();
                            paymentRecord_TA826.AccountTo.AccountNumber = PrepareAccountNum((string)payMethodTable.Rows[0]["accountNum"], 9, "0");
                            paymentRecord_TA826.AccountTo.AddressLine1 = (string)partyTable.Rows[0]["name"];
                            paymentRecord_TA826.AccountTo.AddressLine2 = string.Empty;
                            paymentRecord_TA826.AccountTo.AddressLine3 = (string)partyTable.Rows[0]["address1"];
                            paymentRecord_TA826.AccountTo.AddressLine4 = partier;
                            paymentRecord_TA826.AccountFrom.AccountNumber = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            paymentRecord_TA826.AccountFrom.AddressLine1 = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            paymentRecord_TA826.AccountFrom.AddressLine2 = string.Empty;
                            paymentRecord_TA826.AccountFrom.AddressLine3 = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            paymentRecord_TA826.AccountFrom.AddressLine4 = senderName;
                            paymentRecord_TA826.AccountFrom.ClearingNumber = dtClientBank.Rows[0][TzBankFilter.code].StringTrimValue;
                            paymentRecord_TA826.Currency = drPosting["currencyCode"].ToString().Trim();
                            paymentRecord_TA826.Amount = (double)(decimal)drPosting["fcAmount"];
                            paymentRecord_TA826.CreationDate.DateTime = DateTime.Now;
                            paymentRecord_TA826.ProcessingDate.DateTime = (DateTime)dtPayment.Rows[0]["docDate"];
                            paymentRecord_TA826.SetTransactionNumber(dtPayment.Rows[0]["paymentNum"].ToString(), (++intRecordNum).ToString());
                            paymentRecord_TA826.DataFileCreatorID = dtaOrderSettings.CreatorID;
                            paymentRecord_TA826.DataFileSenderID = dtaOrderSettings.SenderID;
                            paymentRecord_TA826.EntrySequenceNumber = intSequenceNumber++;
                            paymentRecord_TA826.ESRReferenceNumber = drInvoice["payslipCode"].ToString().Trim();

                            try
                            {
                                // ESRNumber is built only to validate the reference and is then
                                // discarded. An ESRException supplies the TzCommandError that is
                                // returned as the single entry, after the record and sequence
                                // numbers have already been advanced.
                                new ESRNumber(drInvoice["payslipCode"].ToString().Trim());
                            }
                            catch (ESRException ex)
                            {
                                return new List<TzCommandError> { ex.CommandError };
                            }

                            paymentRecord_TA826.PaymentType = ESRPaymentType.WithAbzugsrecht;
                            decTotalAmount += (decimal)drPosting["fcAmount"];
                            alPaymentList.Add(paymentRecord_TA826);
                            break;

                        default:

                            // Any other payment type, for example TypeOutgoingPostPayment, has no
                            // DTA/LSV layout.
                            return new List<TzCommandError> { TzCommandError.InvalidPaymentType };
                    }
                    break;
                //
                //EZAG
                //
                case TzPaymentOrderType.EZAG:
                    // EZAG requires the company account's expected direction to be Debit, the
                    // reverse of the DTA/LSV rule.
                    if (dtBankAccount.Rows[0][TzBankAccountFilter.expectedDirection].IntValue != (int)PaymentDirection.Debit)
                    {
                        return new List<TzCommandError> { TzCommandError.InvalidPaymentDirection };
                    }

                    // EZAG records take both the charge and the debit account from the company
                    // account, and the currency and amount from the posting. They change neither
                    // counter nor decTotalAmount.
                    currentpaymentType = paymentType;
                    switch (currentpaymentType)
                    {
                        //ez-rec
                        case TzPaymentType.Type10:
                        case TzPaymentType.PostCheque:
                            // PaymentRecord22 covers Type10 and the PostCheque payments that were
                            // not converted to ISO20022.
                            EZAG.PaymentRecord22 payment_EZREC = new EZAG.PaymentRecord22();
                            payment_EZREC.Currency = (string)drPosting["currencyCode"];
                            payment_EZREC.Amount = (decimal)drPosting["fcAmount"];
                            payment_EZREC.ChargeAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            payment_EZREC.DebitAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;

                            // For Type10 the payee is the bank, with its bankPC and address, and
                            // the party is the end beneficiary. For PostCheque the party is the
                            // payee and the end beneficiary account is left empty.
                            if (paymentType == TzPaymentType.Type10)
                            {
                                payment_EZREC.PayeeAccountNum = (string)paymentTypeTable.Rows[0]["bankPC"];
                                FillEZAGBankAddress(payment_EZREC.PayeeAddress, paymentTypeTable);
                                payment_EZREC.EndBeneficiaryAccountNum = (string)payMethodTable.Rows[0]["accountNum"];
                                FillEZAGPartyAddress(payment_EZREC.EndBeneficiaryAddress, partyTable);
                            }
                            else
                            {
                                payment_EZREC.EndBeneficiaryAccountNum = string.Empty;
                                payment_EZREC.PayeeAccountNum = (string)payMethodTable.Rows[0]["accountNum"];
                                FillEZAGPartyAddress(payment_EZREC.PayeeAddress, partyTable);
                            }

                            payment_EZREC.InformationBlock.Block1 = s_Nachricht1;
                            payment_EZREC.InformationBlock.Block2 = s_Nachricht2;
                            payment_EZREC.InformationBlock.Block3 = s_Nachricht3;
                            payment_EZREC.InformationBlock.Block4 = s_Nachricht4;
                            alPaymentList.Add(payment_EZREC);
                            break;
                        //checque
                        case TzPaymentType.TypePostCheck:
                            // The postal cheque record gets the party address as payee, and no
                            // receiver account number.
                            var payment_EZCHQ = new EZAG.PaymentRecord24(false);
                            payment_EZCHQ.Currency = (string)drPosting["currencyCode"];
                            payment_EZCHQ.Amount = (decimal)drPosting["fcAmount"];
                            payment_EZCHQ.ChargeAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            payment_EZCHQ.DebitAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            FillEZAGPartyAddress(payment_EZCHQ.PayeeAddress, partyTable);
                            payment_EZCHQ.InformationBlock.Block1 = s_Nachricht1;
                            payment_EZCHQ.InformationBlock.Block2 = s_Nachricht2;
                            payment_EZCHQ.InformationBlock.Block3 = s_Nachricht3;
                            payment_EZCHQ.InformationBlock.Block4 = s_Nachricht4;
                            alPaymentList.Add(payment_EZCHQ);
                            break;
                        //postanordnung
                        case TzPaymentType.TypePost:
                            var payment_EZPOST = new EZAG.PaymentRecord27();
                            payment_EZPOST.Currency = (string)drPosting["currencyCode"];
                            payment_EZPOST.Amount = (decimal)drPosting["fcAmount"];
                            payment_EZPOST.ChargeAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            payment_EZPOST.DebitAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;

                            // The pay method's payslipCode becomes the clearing number when it has
                            // exactly 9 characters and starts with "08" or "07", as in
                            // "081234567". Anything else, such as "12345" or an empty value, lets
                            // SetClearingNum derive the number from the bank's SWIFT and code.
                            string pofoneClearingNum = payMethodTable.Rows[0]["payslipCode"].ToString().Trim();
                            if (pofoneClearingNum.Length == 9 && ((pofoneClearingNum.Substring(0, 2) == "08") || (pofoneClearingNum.Substring(0, 2) == "07")))
                            {
                                payment_EZPOST.ClearingNumber = pofoneClearingNum;
                            }
                            else
                            {
                                payment_EZPOST.SetClearingNum(paymentTypeTable.Rows[0]["swift"].ToString(), paymentTypeTable.Rows[0]["code"].ToString());
                            }

                            payment_EZPOST.EndBeneficiaryAccountNum = (string)payMethodTable.Rows[0]["accountNum"];
                            FillEZAGPartyAddress(payment_EZPOST.EndBeneficiaryAddress, partyTable);
                            payment_EZPOST.InformationBlock.Block1 = s_Nachricht1;
                            payment_EZPOST.InformationBlock.Block2 = s_Nachricht2;
                            payment_EZPOST.InformationBlock.Block3 = s_Nachricht3;
                            payment_EZPOST.InformationBlock.Block4 = s_Nachricht4;
                            alPaymentList.Add(payment_EZPOST);
                            break;

                        //post-in
                        case TzPaymentType.Type4:
                            var payment_EZPOSTIN = new EZAG.PaymentRecord28();
                            payment_EZPOSTIN.Currency = (string)drPosting["currencyCode"];
                            payment_EZPOSTIN.Amount = (decimal)drPosting["fcAmount"];
                            payment_EZPOSTIN.ChargeAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                            payment_EZPOSTIN.DebitAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;

                            // The reference is validated before any ESR data is filled in, and an
                            // invalid one returns the ESRException's error. The pay method's
                            // account number serves as the ESR customer number.
                            try
                            {
                                new ESRNumber(drInvoice["payslipCode"].ToString().Trim());
                            }
                            catch (ESRException ex)
                            {
                                return new List<TzCommandError> { ex.CommandError };
                            }

                            payment_EZPOSTIN.ESRCustomerNumber = (string)payMethodTable.Rows[0]["accountNum"];
                            payment_EZPOSTIN.ESRReferenceNumber = drInvoice["payslipCode"].ToString().Trim();
                            alPaymentList.Add(payment_EZPOSTIN);
                            break;
                        case TzPaymentType.ISO20022:
                        case TzPaymentType.ISO20022CH:
                            if ((int)paymentTypeTable.Rows[0]["countryFID"] == -1)
                            {
                                return new List<TzCommandError> { TzCommandError.InvalidPaymentCountry };
                            }

                            // ISO payments in EZAG are split by bank country. Banks outside CH and
                            // LI get a PaymentRecord37 with the country, the issuer address and
                            // the EZAG fee setting; Swiss and Liechtenstein banks get a
                            // PaymentRecord27.
                            if (paymentTypeTable.Rows[0]["countryCode"].ToString().Trim().ToUpper() != "CH" && paymentTypeTable.Rows[0]["countryCode"].ToString().Trim().ToUpper() != "LI")
                            {
                                var payment_EZISO = new EZAG.PaymentRecord37();
                                payment_EZISO.Country = paymentTypeTable.Rows[0]["countryCode"].ToString().Trim();
                                payment_EZISO.Currency = (string)drPosting["currencyCode"];
                                payment_EZISO.Amount = (decimal)drPosting["fcAmount"];
                                payment_EZISO.ChargeAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                                payment_EZISO.DebitAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                                payment_EZISO.SetClearingNum(paymentTypeTable.Rows[0]["swift"].ToString(), paymentTypeTable.Rows[0]["code"].ToString());
                                FillEZAGIssuerAddress(payment_EZISO.OrderIssuer, dtClient);
                                FillEZAGBankAddress(payment_EZISO.PayeeAddress, paymentTypeTable);
                                payment_EZISO.EnBeneficiaryAccountNum = (string)payMethodTable.Rows[0]["accountNum"];
                                FillEZAGPartyAddress(payment_EZISO.EndBeneficiaryAddress, partyTable);
                                payment_EZISO.InformationBlock.Block1 = s_Nachricht1;
                                payment_EZISO.InformationBlock.Block2 = s_Nachricht2;
                                payment_EZISO.InformationBlock.Block3 = s_Nachricht3;
                                payment_EZISO.InformationBlock.Block4 = s_Nachricht4;
                                // The fee setting here comes from the EZAG order settings, not
                                // from the DTA settings used by the TA8xx records.
                                payment_EZISO.FeeChargeType = ezagOrderSettings.FeeChargeType;

                                alPaymentList.Add(payment_EZISO);
                            }
                            else
                            {
                                var payment_EZISO = new EZAG.PaymentRecord27();
                                payment_EZISO.Currency = (string)drPosting["currencyCode"];
                                payment_EZISO.Amount = (decimal)drPosting["fcAmount"];
                                payment_EZISO.ChargeAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                                payment_EZISO.DebitAccountNum = dtBankAccount.Rows[0][TzBankAccountFilter.accountNum].StringTrimValue;
                                payment_EZISO.SetClearingNum(paymentTypeTable.Rows[0]["swift"].ToString(), paymentTypeTable.Rows[0]["code"].ToString());

                                // Only ISO20022CH marks the account as an IBAN and adds the bank
                                // as the payee address. ISO20022 to a Swiss bank carries the
                                // clearing number alone.
                                if (paymentType == TzPaymentType.ISO20022CH)
                                {
                                    payment_EZISO.AccountType = JalraRex.EZAG.AccountType.IBAN;

                                    FillEZAGBankAddress(payment_EZISO.PayeeAddress, paymentTypeTable);
                                }

                                payment_EZISO.EndBeneficiaryAccountNum = (string)payMethodTable.Rows[0]["accountNum"];
                                FillEZAGPartyAddress(payment_EZISO.EndBeneficiaryAddress, partyTable);
                                payment_EZISO.InformationBlock.Block1 = s_Nachricht1;
                                payment_EZISO.InformationBlock.Block2 = s_Nachricht2;
                                payment_EZISO.InformationBlock.Block3 = s_Nachricht3;
                                payment_EZISO.InformationBlock.Block4 = s_Nachricht4;
                                alPaymentList.Add(payment_EZISO);
                            }
                            break;
                        default:
                            return new List<TzCommandError> { TzCommandError.InvalidPaymentType };
                    }
                    break;
                //
                //DIRECT DEBIT MODUS 0
                //
                case TzPaymentOrderType.DirectDebitPostal:
                    // Postal direct debit accepts only Type5 and uses no order settings, counters
                    // or running total. The debtor is the party and the orderer is the company.
                    currentpaymentType = paymentType;
                    switch (currentpaymentType)
                    {
                        case TzPaymentType.Type5:
                            TzDirectDebitPostalRecord directDebitPostalRecord = new TzDirectDebitPostalRecord();
                            directDebitPostalRecord.Amount = (decimal)drPosting["fcAmount"];
                            directDebitPostalRecord.Currency = drPosting["currencyCode"].ToString().Trim();
                            directDebitPostalRecord.DebtorAddress.LastFirstName = (string)partyTable.Rows[0]["name"];
                            directDebitPostalRecord.DebtorAddress.Street = (string)partyTable.Rows[0]["address1"];
                            directDebitPostalRecord.DebtorAddress.City = (string)partyTable.Rows[0]["city"];
                            directDebitPostalRecord.DebtorAddress.PostalCode = (string)partyTable.Rows[0]["zip"];
                            // The debtor postal account is the pay method's account passed through
                            // PrepareAccountNum with 9 and "0". The reference number is the
                            // invoice's trimmed payslipCode.
                            directDebitPostalRecord.DebtorPostalAccount = PrepareAccountNum((string)payMethodTable.Rows[0]["accountNum"], 9, "0");
                            directDebitPostalRecord.Message.Message1 = s_Nachricht1;
                            directDebitPostalRecord.Message.Message2 = s_Nachricht2;
                            directDebitPostalRecord.Message.Message3 = s_Nachricht3;
                            directDebitPostalRecord.Message.Message4 = s_Nachricht4;
                            directDebitPostalRecord.OrdererAddress.LastFirstName = dtClient.Rows[0][TzClientFilter.name].StringTrimValue;
                            directDebitPostalRecord.OrdererAddress.PostalCode = dtClient.Rows[0][TzClientFilter.zip].StringTrimValue;
                            directDebitPostalRecord.OrdererAddress.City = dtClient.Rows[0][TzClientFilter.city].StringTrimValue;
                            directDebitPostalRecord.OrdererAddress.Street = dtClient.Rows[0][TzClientFilter.address1].StringTrimValue;
                            directDebitPostalRecord.ReferenceNumber = drInvoice["payslipCode"].ToString().Trim();
                            alPaymentList.Add(directDebitPostalRecord);
                            break;
                        default:
                            return new List<TzCommandError> { TzCommandError.InvalidPaymentType };

                    }
                    break;
                //
                //PAIN 001
                //
                case TzPaymentOrderType.Pain001:
                    // The sequence number is advanced before any check below, so a Pain001 order
                    // that fails one of them has still used up a number.
                    ++intSequenceNumber;

                    // Batch booking may not use cash account type OTHR, and single booking must
                    // provide a cash account type other than NOTPROVIDED.
                    if (pain001OrderSettings.IsBatchBooking && pain001OrderSettings.CashAccountType == ZALVILIX.CashAccountType.OTHR)
                    {
                        return new List<TzCommandError>() { TzCommandError.InvalidCashAccountType };
                    }

                    if (!pain001OrderSettings.IsBatchBooking && pain001OrderSettings.CashAccountType == ZALVILIX.CashAccountType.NOTPROVIDED)
                    {
                        return new List<TzCommandError>() { TzCommandError.CashAccountTypeNotProvided };
                    }

                    creditPaymentDetail = new ZALVILIX.CreditorPaymentDetail();

                    // InstrId and EndToEndId both get the same transaction id, which the helper
                    // derives from the order, detail and transaction rows.
                    creditPaymentDetail.InstrId = IxtaVik.TzPaymentOrderHelper.GetOrderTransactionID(drPaymentOrder, drPaymentOrderDetail, drPaymentOrderTransaction);

                    creditPaymentDetail.EndToEndId = IxtaVik.TzPaymentOrderHelper.GetOrderTransactionID(drPaymentOrder, drPaymentOrderDetail, drPaymentOrderTransaction);

                    // Decimal.Round to two places rounds a midpoint to the even neighbour: 12.345
                    // becomes 12.34, and 12.355 becomes 12.36.
                    creditPaymentDetail.Amount = Decimal.Round((decimal)drPosting["fcAmount"], 2);

                    creditPaymentDetail.CurrencyCode = (string)drPosting["currencyCode"];

                    // SEPA_Candidate and DomesticPayment come from the invoice's trimmed,
                    // upper-cased currency. USD makes both false, which is the case that later
                    // adds the full Swiss bank data.
                    SEPA_Candidate = drInvoice["currencyCode"].ToString().Trim().ToUpper() == "EUR";
                    DomesticPayment = drInvoice["currencyCode"].ToString().Trim().ToUpper() == "CHF";

                    // The charge bearer from the settings stays unless the service level ends up
                    // as SEPA, which forces SLEV after the switch.
                    creditPaymentDetail.ChrgBr = pain001OrderSettings.ChargeBearer;

                    creditPaymentDetail.PurposeType = ZALVILIX.ItemType.DecimalBased;
                    // The purpose is CINV for an invoice total of zero or more, and CREN for a
                    // negative total such as -50.00.
                    creditPaymentDetail.Purpose = (decimal)drInvoice["totalAmount"] >= 0 ? "CINV" : "CREN";

                    // The local instrument comes from a TzISOPaymentTypeAttribute on the payment
                    // type's enum value. It is left unset when that value has no such attribute.
                    isoPaymentTypeAttr = TzAttributProvider.GetAttribute<TzISOPaymentTypeAttribute>(paymentType);

                    if (isoPaymentTypeAttr != null)
                    {
                        creditPaymentDetail.LclInstrm = isoPaymentTypeAttr.Text;
                    }
                    
                    creditPaymentDetail.Cdtr.Nm = (string)partyTable.Rows[0]["name"];
                    FillPostalAddress(true, true, creditPaymentDetail.Cdtr.PstlAdr, (string)partyTable.Rows[0]["address1"],
                                      (string)partyTable.Rows[0]["zip"], (string)partyTable.Rows[0]["city"], (string)partyTable.Rows[0]["countryCode"]);
                    // iban holds the pay method's account number whether or not it is an IBAN.
                    // Spaces are stripped only when CheckIBAN accepts it, so any other account
                    // number keeps its spacing.
                    iban = (string)payMethodTable.Rows[0]["accountNum"];

                    if (IxtaVik.IBAN.IBANNumber.CheckIBAN(iban) == TzCommandError.Succeeded)
                    {
                        // IBAN -> remoove spaces
                        iban = iban.Replace(" ", string.Empty);
                    }
                    
                    currentpaymentType = paymentType;
                    switch (currentpaymentType)
                    {
                        // Postcheque -> PostFinance
                        case TzPaymentType.PostCheque:
                            // PostCheque gives only the creditor account id, with no bank data.
                            creditPaymentDetail.CdtrAcct.Id = iban;
                            break;
                        // Postcheque zugunsten Bankzahlungen -> Swiss SIC
                        case TzPaymentType.TypePost:
                            // TypePost fills the creditor account through FillBankAccount and
                            // names the bank by its Swiss clearing code, with clearing system
                            // "CHBCC".
                            FillBankAccount(creditPaymentDetail.CdtrAcct, iban);

                            creditPaymentDetail.Bank.BC = (string)paymentTypeTable.Rows[0]["code"];
                            creditPaymentDetail.Bank.ClrSysId = "CHBCC";
                            break;
                        // IP-Payment -> Eurosic
                        case TzPaymentType.Type10:
                            // Type10 sets the account id, the bank's bankPC as bank id and the
                            // bank's name.
                            creditPaymentDetail.CdtrAcct.Id = iban;
                            creditPaymentDetail.Bank.Id = (string)paymentTypeTable.Rows[0]["bankPC"];
                            creditPaymentDetail.Bank.Nm = (string)paymentTypeTable.Rows[0]["name"];
                            break;
                        // ISO 20022 -> ISO
                        case TzPaymentType.ISO20022:
                            // FillBankAccount's result is kept in hasIBAN. Together with a EUR
                            // invoice, it decides whether a foreign bank gets the SEPA service
                            // level.
                            hasIBAN = FillBankAccount(creditPaymentDetail.CdtrAcct, iban);

                            // only set BIC if it isn't a swiss account
                            if (!b_Swiss && !string.IsNullOrWhiteSpace(paymentTypeTable.Rows[0]["swift"].ToString()))
                            {
                                // we have a non swiss account -> set BIC
                                creditPaymentDetail.Bank.BICFI = paymentTypeTable.Rows[0]["swift"].ToString();

                                // set ServiceLevel to "SEPA" if Currency is EUR and the account is an IBAN
                                if (SEPA_Candidate == true && hasIBAN == true)
                                {
                                    // Example: a bank in FR with a SWIFT code, a EUR invoice and
                                    // an account that FillBankAccount accepts get SvcLvl "SEPA",
                                    // and ChrgBr then becomes SLEV. The same payment in USD gets
                                    // the BIC but no service level.
                                    creditPaymentDetail.SvcLvl = "SEPA";
                                }
                            }
                            else
                            {
                                // swiss account -> use bank code instead of BIC
                                creditPaymentDetail.Bank.BC = (string)paymentTypeTable.Rows[0]["code"];
                                // A non-Swiss bank without a SWIFT code also ends up in this
                                // branch. It then gets only the clearing code, because the full
                                // address below requires b_Swiss.
                                creditPaymentDetail.Bank.ClrSysId = "CHBCC";

                                // Example: a Swiss bank and an invoice in USD, which is neither
                                // CHF nor EUR, add the bank name and postal address. CHF or EUR
                                // leave them out.
                                if (b_Swiss && DomesticPayment == false && SEPA_Candidate == false)
                                {
                                    // use the complete bank data for domestic payment in other currency than CHF
                                    creditPaymentDetail.Bank.Nm = (string)paymentTypeTable.Rows[0]["name"];
                                    FillPostalAddress(true, true, creditPaymentDetail.Bank.PstlAdr, (string)paymentTypeTable.Rows[0]["address"],
                                    (string)paymentTypeTable.Rows[0]["zipCode"], (string)paymentTypeTable.Rows[0]["city"], (string)paymentTypeTable.Rows[0]["countryCode"]);
                                }
                            }
                            break;
                        // Bankzahlung -> ISR
                        case TzPaymentType.Type4:
                            // Type4 carries the ESR reference as structured remittance: after
                            // validation, a document entry holding the ESRNumber's ReferenceNum is
                            // added. No unstructured message is added for this type after the
                            // switch.
                            creditPaymentDetail.CdtrAcct.Id = iban;

                            ESRNumber esrInfo = null;

                            try
                            {
                                esrInfo = new ESRNumber(drInvoice["payslipCode"].ToString().Trim());
                            }
                            catch (ESRException ex)
                            {
                                return new List<TzCommandError> { ex.CommandError };
                            }

                            ZALVILIX.IDocumentInformation referredDocumentInformation = new ZALVILIX.DocumentInformation();

                            ZALVILIX.IStandartRemittanceInformation standartRemittanceInfo = new ZALVILIX.StandartRemittanceInformation();
                            standartRemittanceInfo.RfrdDocInf.Add(referredDocumentInformation);

                            creditPaymentDetail.RmtInf.Strd.Add(standartRemittanceInfo);

                            referredDocumentInformation.Ref = esrInfo.ReferenceNum;
                            break;
                        case TzPaymentType.ISO20022CH:
                            // ISO20022CH requires FillBankAccount to succeed and returns
                            // BadBankFormat otherwise. So, unlike ISO20022, the SEPA level here
                            // depends only on a EUR invoice and a foreign bank with a SWIFT code.
                            if (FillBankAccount(creditPaymentDetail.CdtrAcct, iban) == false)
                            {
                                return new List<TzCommandError>() { TzCommandError.BadBankFormat };
                            }
                            // only set BIC if it isn't a swiss account
                            if (!b_Swiss && !string.IsNullOrWhiteSpace(paymentTypeTable.Rows[0]["swift"].ToString()))
                            {
                                // we have a non swiss account -> set BIC
                                if (SEPA_Candidate == true)
                                {
                                    creditPaymentDetail.SvcLvl = "SEPA";
                                }

                                creditPaymentDetail.Bank.BICFI = paymentTypeTable.Rows[0]["swift"].ToString();
                            }
                            else
                            {
                                // swiss account -> use bank code instead of BIC
                                creditPaymentDetail.Bank.ClrSysId = "CHBCC";
                                creditPaymentDetail.Bank.BC = (string)paymentTypeTable.Rows[0]["code"];

                                if (b_Swiss && DomesticPayment == false && SEPA_Candidate == false)
                                {
                                    // use the complete bank data for domestic payment in other currency than CHF
                                    creditPaymentDetail.Bank.Nm = (string)paymentTypeTable.Rows[0]["name"];
                                    FillPostalAddress(true, true, creditPaymentDetail.Bank.PstlAdr, (string)paymentTypeTable.Rows[0]["address"],
                                    (string)paymentTypeTable.Rows[0]["zipCode"], (string)paymentTypeTable.Rows[0]["city"], (string)paymentTypeTable.Rows[0]["countryCode"]);
                                }
                            }
                            break;
                        // TypePostCheck adds neither account nor bank data. The record still gets
                        // the amount, the creditor and the message.
                        case TzPaymentType.TypePostCheck:
                            break;
                        default:

                            return new List<TzCommandError> { TzCommandError.InvalidPaymentType };

                    }

                    // A SEPA service level always replaces the configured charge bearer with SLEV.
                    if (creditPaymentDetail.SvcLvl == "SEPA")
                    {
                        creditPaymentDetail.ChrgBr = ZALVILIX.ChargeBearerTypeCode.SLEV;
                    }

                    // All types except Type4 carry the first message line as unstructured
                    // remittance text.
                    if (paymentType != TzPaymentType.Type4)
                    {
                        creditPaymentDetail.RmtInf.Ustrd.Add(s_Nachricht1);
                    }
                    alPaymentList.Add(creditPaymentDetail);
                    break;
                //
                //PAIN 008
                //
                case TzPaymentOrderType.Pain008:
                    currentpaymentType = paymentType;
                    // Pain008 accepts only Type5 and TypeOutgoingPostPayment direct debits; any
                    // other type returns InvalidPaymentType.
                    if (currentpaymentType == TzPaymentType.Type5 || currentpaymentType == TzPaymentType.TypeOutgoingPostPayment)
                    {
                        // Counts the transaction in intSequenceNumber before any check below.
                        intSequenceNumber += 1;

                        var debDetails = new ZALVILIX.DebtorPaymentDetail();

                        debDetails.InstrId = IxtaVik.TzPaymentOrderHelper.GetOrderTransactionID(drPaymentOrder, drPaymentOrderDetail, drPaymentOrderTransaction);

                        // With isPF and TypeOutgoingPostPayment, the EndToEndId is an ISO 11649
                        // creditor reference built from the invoice and party numbers, the same
                        // value later placed in the structured reference. Otherwise it is the
                        // order transaction id, like InstrId.
                        if (isPF && paymentType == TzPaymentType.TypeOutgoingPostPayment)
                        {
                            debDetails.EndToEndId = LanviRa.ISO11649.CreditorReference.CreateInvoiceRfReference((int)drInvoice["invoiceNum"], (int)drInvoice["partyNum"]);
                        }
                        else
                        {
                            debDetails.EndToEndId = IxtaVik.TzPaymentOrderHelper.GetOrderTransactionID(drPaymentOrder, drPaymentOrderDetail, drPaymentOrderTransaction);
                        }
                        debDetails.Amount = Decimal.Round((decimal)drPosting["fcAmount"], 2);

                        debDetails.CurrencyCode = (string)drPosting["currencyCode"];

                        // The mandate id and signing date come from the pay method row.
                        debDetails.MndtId = payMethodTable.Rows[0]["mandanteID"].ToString();
                        debDetails.DtOfSgntr = (DateTime)payMethodTable.Rows[0]["dateOfSigning"];

                        string invoiceCurrency = drInvoice["currencyCode"].ToString().Trim().ToUpper();
                        string bankDDCurrency = dtBankAccount.Rows[0][TzBankAccountFrnFilter.accountCurrency].StringTrimValue;
                        // TypeOutgoingPostPayment gives IPS whatever isPF says. Otherwise isPF
                        // gives ESR9_31, and its absence gives Postal. Example: Type5 with isPF
                        // true is checked as ESR9_31.
                        var ddOrderType = paymentType == TzPaymentType.TypeOutgoingPostPayment ? DDPaymentOrderType.IPS : isPF ? DDPaymentOrderType.ESR9_31 : DDPaymentOrderType.Postal;

                        // CheckDDPayment judges the bank account's currency against the invoice
                        // currency for that order type, and a failure is returned as the only
                        // entry.
                        cmdError = TzPaymentOrderHelper.CheckDDPayment(bankDDCurrency, invoiceCurrency, ddOrderType);
                        if (cmdError != TzCommandError.Succeeded)
                        {
                            return new List<TzCommandError>() { cmdError };
                        }

                        debDetails.Dbtr.Nm = (string)partyTable.Rows[0]["name"];

                        // The debtor address passes false as FillPostalAddress's second flag,
                        // where the Pain001 creditor address passes true.
                        FillPostalAddress(true, false, debDetails.Dbtr.PstlAdr, (string)partyTable.Rows[0]["address1"],
                          (string)partyTable.Rows[0]["zip"], (string)partyTable.Rows[0]["city"], (string)partyTable.Rows[0]["countryCode"]);

                        // The debtor agent gets both the bank's code and its SWIFT, even when
                        // either one is empty.
                        debDetails.DbtrAgt.BC = paymentTypeTable.Rows[0]["code"].ToString();
                        debDetails.DbtrAgt.BICFI = paymentTypeTable.Rows[0]["swift"].ToString();

                        string acctNum = (string)payMethodTable.Rows[0]["accountNum"];
                        // IBANNumber is built from the raw account number, before any spaces are
                        // removed, and its IsCorrect decides which field is used below. CheckIBAN
                        // only decides whether spaces are stripped.
                        var iBANNumber = new IBANNumber(acctNum);

                        if (IxtaVik.IBAN.IBANNumber.CheckIBAN(acctNum) == TzCommandError.Succeeded)
                        {
                            // IBAN -> remove spaces
                            acctNum = acctNum.Replace(" ", string.Empty);
                        }

                        // An account that is not a correct IBAN goes into DbtrAcct.Id.
                        // TypeOutgoingPostPayment is the exception: it needs an IBAN and returns
                        // InvalidAccountNumIban. A correct IBAN goes into DbtrAcct.IBAN.
                        if (!iBANNumber.IsCorrect)
                        {
                            // If it's a postal account the Invoice should be created with an IBAN not the postal account num.
                            if (currentpaymentType == TzPaymentType.TypeOutgoingPostPayment)
                            {
                                return new List<TzCommandError>() { TzCommandError.InvalidAccountNumIban };
                            }

                            debDetails.DbtrAcct.Id = acctNum;
                        }
                        else
                        {
                            debDetails.DbtrAcct.IBAN = acctNum;
                        }
                        
                        // The first message line is always added as unstructured text, alongside
                        // any structured reference added below.
                        debDetails.RmtInf.Ustrd.Add(s_Nachricht1);

                        string refNum = drInvoice["payslipCode"].ToString().Trim();

                        // A Type5 debit without isPF needs a payslip reference. Whitespace alone
                        // counts as missing, so a reference of only spaces returns ESRNumMissing.
                        if (string.IsNullOrWhiteSpace(refNum) && !isPF && currentpaymentType == TzPaymentType.Type5)
                        {
                            return new List<TzCommandError>() { TzCommandError.ESRNumMissing };
                        }


                        // A structured reference block is added when there is a reference, or for
                        // TypeOutgoingPostPayment with isPF, which builds its own reference.
                        // pain008OrderSettings is evaluated only when both of those are false.
                        if ((refNum != string.Empty) || (isPF && currentpaymentType == TzPaymentType.TypeOutgoingPostPayment) || (currentpaymentType == TzPaymentType.Type5 && !isPF && pain008OrderSettings.DebtorInstrument == ZALVILIX.DebtorInstrument.Mixed))
                        {
                            ZALVILIX.IDocumentInformation referredDocumentInformation = new ZALVILIX.DocumentInformation();

                            ZALVILIX.IStandartRemittanceInformation standartRemittanceInfo = new ZALVILIX.StandartRemittanceInformation();
                            standartRemittanceInfo.RfrdDocInf.Add(referredDocumentInformation);

                            debDetails.RmtInf.Strd.Add(standartRemittanceInfo);

                            // With isPF and TypeOutgoingPostPayment the reference is the ISO 11649
                            // creditor reference. Without isPF, the reference is validated as ESR
                            // and tagged "ESR". With isPF and Type5, a non-empty reference adds
                            // the block without setting its Ref.
                            if (isPF && currentpaymentType == TzPaymentType.TypeOutgoingPostPayment)
                            {
                                // PostFinance
                                referredDocumentInformation.Ref = LanviRa.ISO11649.CreditorReference.CreateInvoiceRfReference((int)drInvoice["invoiceNum"], (int)drInvoice["partyNum"]);
                            }
                            else if (!isPF)
                            {
                                // ISR
                                ESRNumber esrInfo = null;

                                try
                                {
                                    esrInfo = new ESRNumber(refNum);
                                    referredDocumentInformation.Ref = esrInfo.ReferenceNum;
                                    referredDocumentInformation.Prtry = "ESR";
                                }
                                catch (ESRException ex)
                                {
                                    return new List<TzCommandError>() { ex.CommandError };
                                }
                            }
                        }

                        // Reached only after every check has passed; the debtor detail is the
                        // single record for this invoice.
                        alPaymentList.Add(debDetails);
                    }
                    else
                    {
                        return new List<TzCommandError> { TzCommandError.InvalidPaymentType };
                    }
                    break;
                // An order type without a section here returns InvalidPaymentType.
                default:
                    return new List<TzCommandError> { TzCommandError.InvalidPaymentType };
            }

            // Success is a list holding one Succeeded entry rather than an empty list, so callers
            // must test the entries, not the count.
            return new List<TzCommandError>() { TzCommandError.Succeeded };
        }

    }
}
