/*
 * Imports one invoice row from an exchange file into the local client's invoice table. Before
 * writing, it maps each foreign reference in the row to a local ID: party, payment method, pay
 * term, reminder, users and prepayment account. The method first checks the role and dates, then
 * maps references and normalizes the amounts and rate against the payment account's currency. It
 * then chooses to insert, update or replace by looking for an existing invoice, records the
 * mapping from the old Guid to the new one, and may regenerate the booking text. It shares the
 * manager's state: the dbm command object, which is reconfigured before each query, plus the
 * per-role number arrays, the duplicate-number map, the template cache, counters and the warning
 * list.
 */
using System;
using System.Data;
using System.Text;
using IxtaVik;
namespace JalraRex
{
	partial class TzTransactionManager : TzBaseManager
	{
		/// <summary>
		/// Returns keNoError or the first error met, and adds warnings to invoiceErrors as it goes.
		/// row_Invoice is rewritten in place field by field, so after an early return it is partly
		/// converted. A non-empty transactionID_New forces that Guid on the invoice.
		/// row_Transaction may be null. When it is not null and the payment method resolves, the
		/// first row of dt_CurrPostings is read.
		/// </summary>
		private TzCommandError ImportInvoice(TzDataRow row_Invoice, TzDataRow row_Transaction, TzDataTable dt_CurrPostings, Guid transactionID_New, bool isNew)
		{
			TzCommandError ZErr = TzCommandError.keNoError;
			// True when the caller supplies the Guid. This also clears the reminder link and skips
			// the checks of the invoice date against parent.DateBegin further down.
			bool yForceToDetermineID = (transactionID_New != Guid.Empty);
			// The Guid from the file is kept so AddElement can pair it with the final invoiceID at
			// the end.
			Guid invoiceID_Old = row_Invoice.Guid;
			Guid invoiceID = yForceToDetermineID ? transactionID_New : Guid.NewGuid();
			TzPersonRole personRole = (TzPersonRole)row_Invoice[TzInvoiceFilter.cePersonRoleFID].IntValue;
			// Only debtor (sales) and creditor (purchase) invoices are accepted, and any other
			// role is rejected before any field is rewritten.
			if ((personRole != TzPersonRole.cePersonRoleDebtor) && (personRole != TzPersonRole.cePersonRoleCreditor)) { return TzCommandError.cke_IMP2_WRONG_INVOICE_TYPE; }
			// If an earlier step recorded this invoice's number as a duplicate, the replacement
			// number goes into the row first, so every later number step works with it.
			if (this.dict_DuplicatedInvoiceNum.ContainsKey(row_Invoice.Guid))
			{
				NumData invoiceDuplicatedNum = dict_DuplicatedInvoiceNum[row_Invoice.Guid];
				row_Invoice[TzInvoiceFilter.ceInvoiceNum].Value = invoiceDuplicatedNum.numNew;
			}
			int currInvoiceNum = row_Invoice[TzInvoiceFilter.ceInvoiceNum].IntValue;
			string currFreeInvoiceNum = row_Invoice[TzInvoiceFilter.ceInvoiceFreeNum].StringTrimValue;
			DateTime currInvoiceDate = row_Invoice[TzInvoiceFilter.ceInvoiceDate].DateValue;
			DateTime currDueDate = row_Invoice[TzInvoiceFilter.ceDueDate].DateTimeValue;
			// True for an existing invoice from a non-local import. It is used only in the update
			// branch, together with a Closing import kind.
			bool isFromAccountConvert = (!isNew) && (!parent.IsLocal);
			// A due date on or before the invoice date counts as unset and is recomputed from the
			// pay term's day count further down.
			bool shouldResetDueDate = (currDueDate <= currInvoiceDate);
			int accountFIDOld = -1;
			// Decides whether the free-form invoice number is drawn from the role's free-number
			// array, using separate flags for sales and purchase.
			bool shouldUseTaxFreeRange = ((personRole == TzPersonRole.cePersonRoleDebtor) && this.incSalesInvFreeNumber) || ((personRole == TzPersonRole.cePersonRoleCreditor) && this.incPurchaseInvFreeNumber);
			int payMethodNum = row_Invoice[TzInvoiceFilter.cePayMethodFID].IntValue;
			int payMethodFID = -1;
			// Maps the imported payment-method number to a local FID. If there is no mapping,
			// payMethodFID stays -1, row_CurrPayMethod stays null, and the repair path below runs.
			parent.FindID(TzTable.cePaymentMethod, payMethodNum, ref payMethodFID);
			TzDataRow row_CurrPayMethod = null;
			if (payMethodFID != -1)
			{
				row_CurrPayMethod = parent.FindRow(TzTable.cePaymentMethod, TzPayMethodFilter.ceFID, payMethodFID);
			}
			#region Transaction
			if (row_Transaction != null)
			{
				DateTime transactionDate = row_Transaction[TzTransactionFilter.ceTransactionDate].DateValue;
				// A transaction and its invoice must fall in the same fiscal year. Local imports
				// reject a mismatch. Other imports move the invoice onto the transaction date and
				// add a warning.
				if (this.GetFiscalYearIDByDate(transactionDate) != this.GetFiscalYearIDByDate(currInvoiceDate))
				{
					if (parent.IsLocal)
					{
						return TzCommandError.cke_IMP_WRONG_POST_DATE;
					}
					// The tax date is also set to the transaction date.
					row_Invoice[TzInvoiceFrnFilter.ceInvoiceDateTax].Value = transactionDate;
					ZErr = AddError(invoiceErrors, new TzWarningItem(TzCommandError.cke_IMP2_DOC_INVCONT_DATE_CHANGED, row_Invoice));
					if (ZErr != TzCommandError.keNoError) { return ZErr; }

					currInvoiceDate = currDueDate = transactionDate; // Change both dates to the document date
					// With the due date now equal to the invoice date, forcing the reset gives a
					// due date of transaction date plus pay days.
					shouldResetDueDate = true;
				}
				// The short-circuit means the first posting is read only when a payment method was
				// found. If there is no method, or its account differs from that posting's
				// account, the invoice account from the postings is kept for the payment-method
				// checks below.
				if ((row_CurrPayMethod == null) || (row_CurrPayMethod[TzPayMethodFilter.ceAccountFID].IntValue != dt_CurrPostings.Rows[0][TzPostingFilter.ceAccountFID].IntValue))
				{
					accountFIDOld = GetInvoiceAccountFID(dt_CurrPostings, row_Invoice);
				}
			}
			#endregion Transaction
			row_Invoice[TzInvoiceFilter.ceInvoiceDate].Value = currInvoiceDate;
			row_Invoice[TzInvoiceFilter.ceDueDate].Value = currDueDate;
			// Local imports stamp the current time as both creation and change date, while other
			// imports keep the dates carried in the file.
			DateTime createDate = DateTime.Now;
			DateTime changeDate = DateTime.Now;
			if (!parent.IsLocal)
			{
				createDate = row_Invoice[TzInvoiceFilter.ceCreateDate].DateTimeValue;
				changeDate = row_Invoice[TzInvoiceFilter.ceChangeDate].DateTimeValue;
			}
			// Creation date
			row_Invoice[TzInvoiceFilter.ceCreateDate].Value = createDate;
			// Last Changed date
			row_Invoice[TzInvoiceFilter.ceChangeDate].Value = changeDate;
			// Created by user
			if (parent.IsLocal)
			{
				// Local imports always record the current user as creator.
				row_Invoice[TzInvoiceFilter.ceCreatedByUserFID].Value = parent.userID;
			}
			else
			{
				// A foreign creator ID is mapped to a local user. Both -1 and an unmapped ID fall
				// back to the current user, so the field never keeps a foreign ID.
				int userFIDSource = row_Invoice[TzInvoiceFilter.ceCreatedByUserFID].IntValue;
				int userFIDLoc = -1;
				if (userFIDSource == -1) { userFIDLoc = parent.userID; }
				else
				{
					parent.FindID(TzTable.ceLocalUser, userFIDSource, ref userFIDLoc);
					if (userFIDLoc == -1) { userFIDLoc = parent.userID; }
				}
				row_Invoice[TzInvoiceFilter.ceCreatedByUserFID].Value = userFIDLoc;
			}
			// Last Changed by user
			if (parent.IsLocal)
			{
				row_Invoice[TzInvoiceFilter.ceChangedByUserFID].Value = parent.userID;
			}
			else
			{
				// Same mapping and fallback as for the creator, applied to the last-changed user.
				int userFIDSource = row_Invoice[TzInvoiceFilter.ceChangedByUserFID].IntValue;
				int userFIDLoc = -1;
				if (userFIDSource == -1) { userFIDLoc = parent.userID; }
				else
				{
					parent.FindID(TzTable.ceLocalUser, userFIDSource, ref userFIDLoc);
					if (userFIDLoc == -1) { userFIDLoc = parent.userID; }
				}
				row_Invoice[TzInvoiceFilter.ceChangedByUserFID].Value = userFIDLoc;
			}
			#region Invoice Number
			// Picks the number arrays by role: debtors use the sales arrays and creditors the
			// purchase arrays, although the variables are named for sales. The else branch cannot
			// be reached because of the role check at the top.
			TzNumberArray salesInvoiceNumbersCurr = null;
			TzCharacterNumberArray salesInvoiceFreeNumbersCurr = null;
			if (personRole == TzPersonRole.cePersonRoleDebtor)
			{
				salesInvoiceNumbersCurr = this.salesInvoiceNumbers;
				salesInvoiceFreeNumbersCurr = this.salesInvoiceFreeNumbers;
			}
			else if (personRole == TzPersonRole.cePersonRoleCreditor)
			{
				salesInvoiceNumbersCurr = this.purchaseInvoiceNumbers;
				salesInvoiceFreeNumbersCurr = this.purchaseInvoiceFreeNumbers;
			}
			else
			{
				return TzCommandError.cke_IMP2_WRONG_INVOICE_TYPE;
			}
			#endregion Invoice Number
			#region Party
			// The party number in the file must map to a local party. That party must also exist
			// as a debtor or creditor matching the invoice role.
			int currPartyNum = row_Invoice[TzInvoiceFilter.cePartyNum].IntValue;
			int currPartyFID = -1;
			bool partyFound = parent.FindID(TzTable.cePartyName, currPartyNum, ref currPartyFID);
			if (!partyFound) { return TzCommandError.cke_IMP2_WRONG_PARTY_NUM; }
			TzDataRow row_Party = parent.FindRow(TzTable.cePartyName, TzPartyFilter.ceLocalFID, currPartyFID);
			switch (personRole)
			{
				case TzPersonRole.cePersonRoleDebtor: bool exDebtor = parent.FindRow(TzTable.ceDebtor, TzDebtorFilter.cePartyFID, currPartyFID) != null; if (!exDebtor) { return TzCommandError.cke_IMP2_DOC_DEBTOR_NOT_FOUND; } break;
				case TzPersonRole.cePersonRoleCreditor: bool exCreditor = parent.FindRow(TzTable.ceCreditor, TzCreditorFilter.cePartyFID, currPartyFID) != null; if (!exCreditor) { return TzCommandError.cke_IMP2_DOC_CREDITOR_NOT_FOUND; } break;
				default: return TzCommandError.cke_IMP2_WRONG_PERSON_CATEGORY;
			}
			// The row stores the local party FID, and the party's local number, short name and
			// notation go into the display fields that the booking-text step reads later.
			row_Invoice[TzInvoiceFilter.cePartyNum].Value = currPartyFID;
			row_Invoice[TzInvoiceFrnFilter.cePartyNumFrn].Value = row_Party[TzPartyFilter.ceLocalNum].Value;
			row_Invoice[TzInvoiceFrnFilter.cePartyShortName].Value = row_Party[TzPartyFilter.ceShortName].Value;
			row_Invoice[TzInvoiceFrnFilter.cePartyName].Value = row_Party[TzPartyFilter.ceTechNotation].Value;
			#endregion Party
			#region Payment Method
			// Checks the resolved method in order: it exists, belongs to this party, has this
			// role, and, if a postings account was recorded, uses that account. Only the first
			// failed check is kept.
			TzCommandError ZErr_PayMethodError = TzCommandError.keNoError;
			if (row_CurrPayMethod == null)
			{
				ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_NOT_FOUND;
			}
			else if (row_CurrPayMethod[TzPayMethodFilter.cePartyFID].IntValue != currPartyFID)
			{
				ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_FROM_OTHER_PARTY;
			}
			else if (row_CurrPayMethod[TzPayMethodFilter.cePersonRoleFID].IntValue != (int)personRole)
			{
				ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_OTHER_PERSON_ROLE;
			}
			else if ((accountFIDOld != -1) && (row_CurrPayMethod[TzPayMethodFilter.ceAccountFID].IntValue != accountFIDOld))
			{
				ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_ACCOUNTS_ARE_DIFFERENT;
			}
			// An invalid method is repaired rather than rejected. The invoice account is taken
			// from the postings if it is not yet known. Then a method of this party, role and
			// account is searched for, and if none exists, one is created. Either way a warning
			// naming the original failure is added.
			if (ZErr_PayMethodError != TzCommandError.keNoError) // Payment method is invalid
			{
				if (accountFIDOld == -1)
				{
					accountFIDOld = GetInvoiceAccountFID(dt_CurrPostings, row_Invoice);
					// Without an account, no method can be searched for or created, so the import
					// stops here.
					if (accountFIDOld == -1) { return TzCommandError.cke_IMP2_DOC_PM_ACCOUNTS_ARE_DIFFERENT; }
				}
				// Search for a valid Payment method
				dbm.Table = TzTable.cePaymentMethod;
				// Only the FID and account are selected. The three criteria fix party, role and
				// account, and the first row returned is used.
				dbm.SelFlt = dbm.SelFlt.Empty | TzPayMethodFilter.ceFID | TzPayMethodFilter.ceAccountFID;
				dbm.Criteria.Add(TzPayMethodFilter.cePartyFID, TzSQLOperator.seEqual, currPartyFID, true);
				dbm.Criteria.Add(TzPayMethodFilter.cePersonRoleFID, TzSQLOperator.seEqual, (int)personRole, true);
				dbm.Criteria.Add(TzPayMethodFilter.ceAccountFID, TzSQLOperator.seEqual, accountFIDOld, true);
				TzDataTable dt_CurrPayMethods = null;
				ZErr = dbm.dbSelect(out dt_CurrPayMethods);
				if (ZErr != TzCommandError.keNoError) { return ZErr; }
				if (dt_CurrPayMethods.Rows.Count > 0)
				{
					row_CurrPayMethod = dt_CurrPayMethods.Rows[0];
					payMethodFID = row_CurrPayMethod.ID;
					// Each of the four check failures becomes its matching "changed" warning. The
					// default case cannot occur, because ZErr_PayMethodError holds one of those
					// four codes here.
					switch (ZErr_PayMethodError)
					{
						case TzCommandError.cke_IMP2_DOC_PM_NOT_FOUND: ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_CHANGED_NOT_FOUND; break;
						case TzCommandError.cke_IMP2_DOC_PM_FROM_OTHER_PARTY: ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_CHANGED_OTHER_PARTY; break;
						case TzCommandError.cke_IMP2_DOC_PM_OTHER_PERSON_ROLE: ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_CHANGED_OTHER_PERSON_ROLE; break;
						case TzCommandError.cke_IMP2_DOC_PM_ACCOUNTS_ARE_DIFFERENT: ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_CHANGED_ACCOUNT_NOT_FOUND; break;
						default: return TzCommandError.keError;
					}
					AddError(invoiceErrors, new TzWarningItem(ZErr_PayMethodError, row_Invoice));
				}
				else // Payment method not found
				{
					// The role is debtor or creditor here, so this starting value is replaced by
					// the parent's default payment type for that role.
					int black13FID = 6; // Bar
					switch (personRole)
					{
						case TzPersonRole.cePersonRoleDebtor: black13FID = parent.defDebitPaymentTypeFID; break;
						case TzPersonRole.cePersonRoleCreditor: black13FID = parent.defCreditPaymentTypeFID; break;
						case TzPersonRole.cePersonRoleNone: return TzCommandError.cke_IMP2CV2_CLIENT_IS_NO_CLIENT;
					}
					TzPayMethodManager payMethodManager = parent.GetManager(TzTable.cePaymentMethod) as TzPayMethodManager;
					dbm.Table = TzTable.cePaymentMethod;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.DataRow[TzPayMethodFilter.cePartyFID].Value = currPartyFID;
					dbm.DataRow[TzPayMethodFilter.ceEROBlackindex].Value = black13FID;
					dbm.DataRow[TzPayMethodFilter.ceAccountFID].Value = accountFIDOld;
					dbm.DataRow[TzPayMethodFilter.cePersonRoleFID].Value = (int)personRole;
					// The new method's name is built by the payment-method manager from the
					// payment type and the account.
					dbm.DataRow[TzPayMethodFilter.ceName].Value = payMethodManager.CreateName(black13FID, accountFIDOld);
					TzDataTable dt_Inserted = null;
					ZErr = dbm.dbInsert(out dt_Inserted);
					if (ZErr != TzCommandError.keNoError) { return ZErr; }
					// dbInsert returns the inserted row, and its ID becomes the invoice's payment
					// method.
					row_CurrPayMethod = dt_Inserted.Rows[0];
					payMethodFID = row_CurrPayMethod.ID;
					ZErr_PayMethodError = TzCommandError.cke_IMP2_DOC_PM_CREATED;
					AddError(invoiceErrors, new TzWarningItem(ZErr_PayMethodError, row_Invoice));
				}
			}
			// The invoice must end this section with a local payment-method FID, which is then
			// written into the row.
			if (payMethodFID == -1) { return TzCommandError.cke_IMP2_WRONG_PAY_METHOD_NUM; }
			row_Invoice[TzInvoiceFilter.cePayMethodFID].Value = payMethodFID;
			#endregion Payment Method
			#region Pay Term
			// A pay term given in the file must map to a local default pay term, or the import
			// fails. If none is given, the party's default pay term as debtor or creditor is used.
			int payTermFU = row_Invoice[TzInvoiceFilter.cePayTermFID].IntValue;
			int payTermFID = -1;
			if (payTermFU != -1)
			{
				if (parent.FindID(TzTable.ceDefaultPayTerm, payTermFU, ref payTermFID))
				{
					row_Invoice[TzInvoiceFilter.cePayTermFID].Value = payTermFID;
					payTermFU = payTermFID;
				}
				else
				{
					return TzCommandError.cke_IMP2_DOC_PT_NOT_FOUND;
				}
			}
			else
			{
				switch (personRole)
				{
					case TzPersonRole.cePersonRoleDebtor:
						TzDataRow row_Debtor = parent.FindRow(TzTable.ceDebtor, TzDebtorFilter.cePartyFID, currPartyFID);
						if (row_Debtor == null) { return TzCommandError.cke_IMP2_DOC_DEBTOR_NOT_FOUND; }
						payTermFID = row_Debtor[TzDebtorFilter.ceDefaultPayTermFID].IntValue;
						break;
					case TzPersonRole.cePersonRoleCreditor:
						TzDataRow row_Creditor = parent.FindRow(TzTable.ceCreditor, TzCreditorFilter.cePartyFID, currPartyFID);
						if (row_Creditor == null) { return TzCommandError.cke_IMP2_DOC_CREDITOR_NOT_FOUND; }
						payTermFID = row_Creditor[TzCreditorFilter.ceDefaultPayTermFID].IntValue;
						break;
					default: return TzCommandError.cke_IMP2_WRONG_PERSON_CATEGORY;
				}
				row_Invoice[TzInvoiceFilter.cePayTermFID].Value = payTermFID;
				payTermFU = payTermFID;
			}
			if (yForceToDetermineID)
			{
				// With a caller-supplied Guid the reminder link is cleared before mapping, so such
				// invoices carry no reminder.
				row_Invoice[TzInvoiceFilter.ceReminderFID].Value = -1;
			}
			// A reminder given in the file must map to a local default reminder, or the import
			// fails.
			int reminderFU = row_Invoice[TzInvoiceFilter.ceReminderFID].IntValue;
			int reminderFID = -1;
			if (reminderFU != -1)
			{
				if (parent.FindID(TzTable.ceDefaultReminder, reminderFU, ref reminderFID))
				{
					row_Invoice[TzInvoiceFilter.ceReminderFID].Value = reminderFID;
				}
				else
				{
					return TzCommandError.cke_IMP2_DOC_REMINDER_NOT_FOUND;
				}
			}
			// Responsible user
			int responsibleUserFU = row_Invoice[TzInvoiceFilter.ceResponsibleUserFID].IntValue;
			// The responsible user is mapped like the others. However, an unmapped or missing ID
			// falls back to the UserID of TZ_CI rather than to parent.userID.
			int responsibleUserFID = -1;
			if (responsibleUserFU != -1)
			{
				parent.FindID(TzTable.ceLocalUser, responsibleUserFU, ref responsibleUserFID);
			}
			if (responsibleUserFID == -1) { responsibleUserFID = ((IDBInfo)TZ_CI).UserID; }
			row_Invoice[TzInvoiceFilter.ceResponsibleUserFID].Value = responsibleUserFID;
			// The invoice is always assigned to the importing client.
			row_Invoice[TzInvoiceFilter.ceClientFID].Value = parent.clientID;
			// Prepayment account
			int prePaymentAccountFU = row_Invoice[TzInvoiceFilter.cePrePaymentAccountFID].IntValue;
			// A prepayment account, if set, must map to a local account. In the booking-text step
			// this FID chooses between the invoice and prepayment templates.
			int prePaymentAccountFID = -1;
			if (prePaymentAccountFU != -1)
			{
				if (parent.FindID(TzTable.ceAccountName, prePaymentAccountFU, ref prePaymentAccountFID))
				{
					row_Invoice[TzInvoiceFilter.cePrePaymentAccountFID].Value = prePaymentAccountFID;
				}
				else
				{
					return TzCommandError.cke_IMP2_DOC_PREPAYMENT_ACCOUNT_NOT_FOUND;
				}
			}
			if (shouldResetDueDate)
			{
				// Due date = invoice date + the pay term's pay days. For example, 30 pay days puts
				// the due date 30 days after the invoice date. The pay term found above must exist
				// as a default pay term.
				TzDataRow row_DefaultPayTerm = parent.FindRow(TzTable.ceDefaultPayTerm, TzPayTermFilter.cePayTermFID, payTermFID);
				if (row_DefaultPayTerm == null) { return TzCommandError.cke_IMP2_DOC_PT_NOT_FOUND; }
				int payDays = row_DefaultPayTerm[TzPayTermFilter.cePayDays].IntValue;
				row_Invoice[TzInvoiceFilter.ceDueDate].Value = currInvoiceDate.AddDays(payDays);
			}
			if (parent.IsLocal) // If this file is a converted exported file confirmations must be checked, otherwise not.
			{
				// For local imports with a non-empty list field, the chosen payment method must be
				// found exactly once, and the trimmed field length must be one of the three
				// lengths in the switch. Any other length fails.
				int payMethodSelectedFu = row_Invoice[TzInvoiceFilter.cePayMethodFID].IntValue;
				int blackBox13Length = row_Invoice[TzInvoiceFilter.ceEROBlackBoxList].StringTrimValue.Length;
				if (blackBox13Length != 0)
				{
					dbm.Table = TzTable.cePaymentMethod;
					dbm.SelFlt = dbm.SelFlt.Empty | TzPayMethodFilter.ceFID;
					dbm.Criteria.Add(TzPayMethodFilter.ceFID, TzSQLOperator.seEqual, payMethodSelectedFu, true);
					DataTable dt_CurrPM = null;
					ZErr = dbm.dbSelect(out dt_CurrPM);
					if (ZErr != TzCommandError.keNoError) { return ZErr; }
					if (dt_CurrPM.Rows.Count != 1) { return TzCommandError.cke_ERROR_FINDING_PM; }
					switch (blackBox13Length)
					{
						case 15: break;
						case 16: break;
						case 27: break;
						default: return TzCommandError.cke_IMP2_DOC_PM_EXCEEED_LENGTH_13;
					}
				}
			}
			#endregion Payment Method
			#region Currency
			// The currency comes from the account of the final payment method, which may have been
			// replaced or created above. That account must exist locally.
			accountFIDOld = row_CurrPayMethod[TzPayMethodFilter.ceAccountFID].IntValue;
			TzDataRow row_Currency = parent.FindRow(TzTable.ceAccountName, TzAccountFilter.ceAccountFID, accountFIDOld);
			if (row_Currency == null) { return TzCommandError.cke_IMP2_DOC_CURRENCY_NOT_FOUND; }
			int currencyAccFIDOld = row_Currency[TzAccountFilter.ceCurrencyFID].IntValue;
			int currencyAccFIDDefault = parent.defCurrencyFID;
			bool isSameCurrencyAsDefault = (currencyAccFIDOld == currencyAccFIDDefault);
			decimal baseAmount = row_Invoice[TzInvoiceFilter.ceBaseAmount].DecimalValue;
			decimal docAmount = row_Invoice[TzInvoiceFilter.ceDocAmount].DecimalValue;
			decimal rate = row_Invoice[TzInvoiceFilter.ceCurrencyRate].DecimalValue;
			// In the default currency the rate is forced to 1 and the two amounts are made equal.
			// A non-zero base amount wins, and otherwise the document amount fills it. For
			// example, base 0 with doc 120 gives 120 for both, and base 100 with doc 120 gives 100
			// for both.
			if (isSameCurrencyAsDefault)
			{
				rate = 1.0M; // Force rate to be 1
				if (baseAmount == 0 && docAmount != 0) // Force to fill baseAmount the doc amount if the doc amount is != 0
				{
					baseAmount = docAmount;
				}
				else if (baseAmount != 0) // If the amount is changed, copy the amount to currAmount.
				{
					docAmount = baseAmount;
				}
			}
			else
			{
				// In a foreign currency, a missing rate becomes 1. Then the two amounts and the
				// currency's rounding unit are passed to TzFormat.CalcRate, which works on a copy
				// so the imported rate stays available for comparison.
				if (rate == 0.0M) // Default rate is 1, otherwise there can not be a re-calculation if the amounts are changed.
				{
					rate = 1.0M;
				}
				decimal roundingUnit = parent.FindRow(TzTable.ceCurrency, TzCurrencyFilter.ceFID, currencyAccFIDOld)[TzCurrencyFilter.ceLocRoundingUnit].DecimalValue;
				decimal calcRate = rate;
				TzFormat.CalcRate(baseAmount, docAmount, roundingUnit, ref calcRate);
				// A rate of 1 with two different non-zero amounts is treated as unset and takes
				// the calculated rate.
				if ((rate == 1) && (baseAmount != 0) && (docAmount != 0) && (baseAmount != docAmount))
				{
					rate = calcRate;
				}
				else if (calcRate != rate)
				{
					bool greater = rate > calcRate;
					decimal divider1 = greater ? decimal.Round(rate / calcRate, 0) : decimal.Round(calcRate / rate, 0);
					if (divider1 != 1.0M)
					{
						rate = greater ? rate / divider1 : rate * divider1;
					}
				}
				// If the rate is 1, the base amount is forced (the two amounts are the same)
				if (rate == 1 && docAmount != 0)
				{
					docAmount = baseAmount;
				}
			}
			// The normalized amounts and rate are written back before any insert or update, so
			// both write paths store them.
			row_Invoice[TzInvoiceFilter.ceBaseAmount].Value = baseAmount;
			row_Invoice[TzInvoiceFilter.ceDocAmount].Value = docAmount;
			row_Invoice[TzInvoiceFilter.ceCurrencyRate].Value = rate;
			// The invoice's currency is this client's copy, where the import holds it.
			MapImportedID(row_Invoice, TzInvoiceFilter.CurrencyFID, TzTable.Currency);
			#endregion Currency

			#region Invoice Check
			// Chooses how the invoice is written. Insert is the default. Replace applies when the
			// pre-validator marks the import row as coming from the transfer manager, and its
			// validation row ID then becomes the Guid. Update applies when an existing invoice is
			// found for the imported Guid.
			TzCoincidenceAction validationKind = TzCoincidenceAction.Insert; // Default
			TzDataRow row_CurrInvoice = null;
			// The Tag carries the raw import row read by the pre-validator, and it may be null.
			DataRow row_CurrImportRow = (DataRow)row_Invoice.Tag;
			if ((row_CurrImportRow != null) && (TzPreValidator.GetValidationSource(row_CurrImportRow) == TzValidatedFrom.TrfManag))
			{
				validationKind = TzCoincidenceAction.Replace;
				invoiceID = (Guid)row_CurrImportRow["validationRowID"];
			}
			else if (!isNew && (invoiceID_Old != Guid.Empty))
			{
				#region Checks if the invoice still exists
				// For a local import, the same Guid is looked up within this client. If the found
				// row has ceIsTempID set, the import stops with a booked error; otherwise the row
				// is updated.
				if (parent.IsLocal)
				{
					dbm.Table = TzTable.ceInvoice;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzInvoiceFilter.ceClientFID,
						TzSQLOperator.seEqual, parent.clientID, true);
					dbm.Criteria.Add(TzInvoiceFilter.ceFID,
										TzSQLOperator.seEqual, invoiceID_Old, true);
					TzDataTable dt_CurrInvoiceList = null;
					ZErr = dbm.dbSelect(out dt_CurrInvoiceList);
					if (ZErr != TzCommandError.keNoError) { return ZErr; }
					if (dt_CurrInvoiceList.Rows.Count > 0) // Invoice found
					{
						row_CurrInvoice = dt_CurrInvoiceList.Rows[0];
						if (row_CurrInvoice[TzInvoiceFilter.ceIsTempID].BooleanValue)
						{
							return TzCommandError.cke_IMP2_DOC_ISBOOKED;
						}
						// Exists an invoice with the same fid and not booked, then update it
						validationKind = TzCoincidenceAction.Update;
					}
				}
				else if (parent.isClientVerify)
				{
					// In client-verify mode the Guid is looked up across all clients, and the
					// found row's Guid becomes the target of the update.
					dbm.Table = TzTable.ceInvoice;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID_Old, true);
					TzDataTable dt_CurrInvoiceList = null;
					ZErr = dbm.dbSelect(out dt_CurrInvoiceList);
					if (ZErr != TzCommandError.keNoError) { return ZErr; }
					if (dt_CurrInvoiceList.Rows.Count > 0) // Invoice found
					{
						row_CurrInvoice = dt_CurrInvoiceList.Rows[0];
						invoiceID = row_CurrInvoice.Guid;
						validationKind = TzCoincidenceAction.Update;
					}
				}
				else
				{
					row_CurrInvoice = null;
					// Otherwise FindInvoice matches the invoice, unless the import row itself has
					// ceIsTempID set, in which case it is inserted.
					if (!row_Invoice[TzInvoiceFilter.ceIsTempID].BooleanValue)
					{
						ZErr = this.FindInvoice(row_Invoice, ref row_CurrInvoice);
						if (ZErr != TzCommandError.keNoError) { return ZErr; }
						if (row_CurrInvoice != null) // Invoice found
						{
							validationKind = TzCoincidenceAction.Update;
						}
					}
				}
				#endregion Checks if the invoice still exists
			}
			// This access area is used only by the permission checks of local imports. The role is
			// debtor or creditor at this point.
			TzAccessArea dataAccess = (personRole == TzPersonRole.cePersonRoleDebtor) ? TzAccessArea.ceDebitInvoice : TzAccessArea.ceCreditInvoice;
			// Set by the insert and update branches, and only then is the booking text regenerated
			// at the end. Replace leaves it false.
			bool yDbOperationDone = false;
			switch (validationKind)
			{
				#region Insert
				case TzCoincidenceAction.Insert:
					{
						yDbOperationDone = true;
						if (parent.IsLocal) // If this file is a converted exported file confirmations must be checked, otherwise not.
						{
							if (!TZ_CI.Access(dataAccess, TzAccessMethod.ceInsert)) { return TzCommandError.keAccessDenied; }
						}
						if (!yForceToDetermineID && (currInvoiceDate.Date >= parent.DateBegin))
						{
							return TzCommandError.cke_IMP2_DOC_IN_PREVIOS_PERIOD;
						}
						// A non-new invoice that has a caller Guid and was not matched for update
						// is reported as already existing instead of being inserted.
						if (!isNew && yForceToDetermineID)
						{
							return TzCommandError.cke_IMP2_DOC_INVCONT_EXISTS;
						}
						// The new row is inserted under invoiceID: the caller's Guid, or a fresh
						// one created at the start.
						row_Invoice[TzInvoiceFilter.ceFID].Value = invoiceID;
						switch (personRole)
						{
							case TzPersonRole.cePersonRoleDebtor:
								// A number of zero or less asks for the next number. The parent's
								// receivables or payables counter is used when it is positive, and
								// otherwise the running sales or purchase counter. The counter is
								// post-incremented, so a ReceivablesNum of 500 gives this invoice
								// 500 and leaves 501 for the next.
								if (currInvoiceNum <= 0) // For the invoice number is proposed the next one
								{
									if (parent.ReceivablesNum > 0)
									{
										currInvoiceNum = parent.ReceivablesNum++;
									}
									else
									{
										currInvoiceNum = parent.currSalesInvoiceNum++;
									}
								}
								break;
							case TzPersonRole.cePersonRoleCreditor:
								if (currInvoiceNum <= 0) // For the invoice number is proposed the next one
								{
									if (parent.PayablesNum > 0)
									{
										currInvoiceNum = parent.PayablesNum++;
									}
									else
									{
										currInvoiceNum = parent.currPurchaseInvoiceNum++;
									}
								}
								break;
							default:
								break;
						}
						// Rows with ceIsTempID set skip numbering. yExists is computed before Add
						// registers the number, because afterwards the number would always be
						// present. The requested number goes to the display field, and the invoice
						// stores whatever Add returns.
						if (!row_Invoice[TzInvoiceFilter.ceIsTempID].BooleanValue)
						{
							bool yExists = ((currInvoiceNum != -1) && salesInvoiceNumbersCurr.Contains(currInvoiceNum));
							row_Invoice[TzInvoiceFrnFilter.ceInvoiceNumFrn].Value = currInvoiceNum;
							int numberCurr = salesInvoiceNumbersCurr.Add(currInvoiceNum);
							row_Invoice[TzInvoiceFilter.ceInvoiceNum].Value = numberCurr;
							// Non-local imports warn when the requested number was already taken.
							// The single & evaluates both sides, and the result is the same as
							// with &&.
							if ((!parent.IsLocal) & yExists)
							{
								AddError(invoiceErrors, new TzWarningItem(TzCommandError.cke_IMP2_DOC_INVCONT_NUMERICAL_EXISTING_REPLACED, row_Invoice));
							}
							if (shouldUseTaxFreeRange)
							{
								row_Invoice[TzInvoiceFilter.ceInvoiceFreeNum].Value = salesInvoiceFreeNumbersCurr.Add(currFreeInvoiceNum);
							}
						}
						dbm.DataRow = row_Invoice;
						// The insert keeps the Guid already set in ceFID, and invoiceNewCount
						// counts each insert.
						ZErr = dbm.dbInsertWithID();
						if (ZErr != TzCommandError.keNoError) { return ZErr; }
						invoiceNewCount++;
						break;
					}
				#endregion Insert
				#region Update
				case TzCoincidenceAction.Update:
					{
						yDbOperationDone = true;
						if (parent.IsLocal) // If this file is a converted exported file confirmations must be checked, otherwise not.
						{
							if (!TZ_CI.Access(dataAccess, TzAccessMethod.ceUpdate)) { return TzCommandError.keAccessDenied; }
						}
						// Without a caller Guid, an invoice dated before parent.DateBegin first
						// has the transaction under its old Guid deleted.
						if (!yForceToDetermineID && (currInvoiceDate < parent.DateBegin))
						{
							ZErr = this.DeleteTransaction(invoiceID_Old);
							if (ZErr != TzCommandError.keNoError) { return ZErr; }
						}
						if (!row_Invoice[TzInvoiceFilter.ceIsTempID].BooleanValue)
						{
							// On update, -1 keeps the stored number. A different number is
							// registered in the array, the old number is shown in the display
							// field, and non-local imports warn unless replaceInvoiceNums lists
							// the number.
							int numberOld = row_CurrInvoice[TzInvoiceFilter.ceInvoiceNum].IntValue;
							if (currInvoiceNum == -1)
							{
								currInvoiceNum = numberOld;
								row_Invoice[TzInvoiceFilter.ceInvoiceNum].Value = currInvoiceNum;
							}
							else if (currInvoiceNum != numberOld)
							{
								int numberCurr = salesInvoiceNumbersCurr.Add(currInvoiceNum);
								row_Invoice[TzInvoiceFrnFilter.ceInvoiceNumFrn].Value = numberOld;
								row_Invoice[TzInvoiceFilter.ceInvoiceNum].Value = numberCurr;
								if ((!parent.IsLocal) & (!replaceInvoiceNums.ContainsKey(currInvoiceNum)))
								{
									ZErr = AddError(invoiceErrors, new TzWarningItem(TzCommandError.cke_IMP2_DOC_INVCONT_NUMERICAL_EXISTING_REPLACED, row_Invoice));
									if (ZErr != TzCommandError.keNoError) { return ZErr; }
								}
							}
							// The free number is drawn again only when it is already in the array
							// and the database holds another invoice of this client and role with
							// the same free number and ceIsTempID false.
							if (shouldUseTaxFreeRange)
							{
								if (salesInvoiceFreeNumbersCurr.Contains(currFreeInvoiceNum))
								{
									dbm.Table = TzTable.ceInvoice;
									dbm.Criteria.Add(TzInvoiceFilter.cePersonRoleFID, TzSQLOperator.seEqual, (int)personRole, true);
									dbm.Criteria.Add(TzInvoiceFilter.ceIsTempID, TzSQLOperator.seEqual, false, true);
									dbm.Criteria.Add(TzInvoiceFilter.ceInvoiceFreeNum, TzSQLOperator.seEqual, currFreeInvoiceNum, true);
									dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seDifferent, invoiceID_Old, true);
									dbm.Criteria.Add(TzInvoiceFilter.ceClientFID, TzSQLOperator.seEqual, parent.clientID, true);
									int currCount = 0;
									ZErr = dbm.dbCount(out currCount);
									if (ZErr != TzCommandError.keNoError) { return ZErr; }
									if (currCount > 0)
									{
										row_Invoice[TzInvoiceFilter.ceInvoiceFreeNum].Value = salesInvoiceFreeNumbersCurr.Add(currFreeInvoiceNum);
									}
								}
							}
						}
						if (parent.isClientVerify)
						{
							// Client-verify mode updates every column except the Guid, in place.
							dbm.DataRow = row_Invoice;
							dbm.UpdFlt = dbm.UpdFlt.All ^ TzInvoiceFilter.ceFID;
							dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID, true);
							ZErr = dbm.dbUpdate();
							if (ZErr != TzCommandError.keNoError) { return ZErr; }
						}
						else
						{
							TzDataRow row_Invoice_TZ = row_CurrInvoice;
							Guid invoiceID_TZ = row_Invoice_TZ.Guid;
							bool show_del = false;
							// For a Closing import of an existing foreign invoice, the stored
							// amounts and rate overwrite the imported ones, which undoes the
							// currency normalization above for this row.
							if ((parent.ImportKind == TzImportKind.Closing) & isFromAccountConvert)
							{
								show_del = true;
								TzDataTable dt_CurrInvoice = null;
								dbm.Table = TzTable.ceInvoice;
								dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.ceBaseAmount
									| TzInvoiceFilter.ceDocAmount | TzInvoiceFilter.ceCurrencyRate;
								dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID_TZ, true);
								ZErr = dbm.dbSelect(out dt_CurrInvoice);
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
								row_Invoice[TzInvoiceFilter.ceBaseAmount].Value = dt_CurrInvoice.Rows[0][TzInvoiceFilter.ceBaseAmount].Value;
								row_Invoice[TzInvoiceFilter.ceDocAmount].Value = dt_CurrInvoice.Rows[0][TzInvoiceFilter.ceDocAmount].Value;
								row_Invoice[TzInvoiceFilter.ceCurrencyRate].Value = dt_CurrInvoice.Rows[0][TzInvoiceFilter.ceCurrencyRate].Value;
							}
							bool yDeleteOld = true;
							if (yDeleteOld)
							{
								// Search for a transaction with the same fid
								if ((row_Transaction == null) & show_del)
								{
									dbm.Table = TzTable.ceTransaction;
									dbm.SelFlt = dbm.SelFlt.Empty | TzTransactionFilter.ceFID;
									dbm.Criteria.Add(TzTransactionFilter.ceFID, TzSQLOperator.seEqual, invoiceID_TZ, true);
									TzDataTable dt_CurrTransaction = null;
									ZErr = dbm.dbSelect(out dt_CurrTransaction);
									if (ZErr != TzCommandError.keNoError) { return ZErr; }
									if (dt_CurrTransaction.Rows.Count > 0) // Transaction found
									{
										invoiceID = invoiceID_TZ;
									}
								}
								yDeleteOld = (invoiceID != invoiceID_TZ);
								if (yDeleteOld)
								{
									dbm.Table = TzTable.ceInvoice;
									// The old row is marked deleted (ceIsTempID), not removed.
									// Its creation date and user are copied from the import row so
									// both rows carry the same values.
									dbm.DataRow[TzInvoiceFilter.ceIsTempID].Value = true;
									dbm.DataRow[TzInvoiceFilter.ceCreateDate].Value = row_Invoice[TzInvoiceFilter.ceCreateDate].Value;
									dbm.DataRow[TzInvoiceFilter.ceCreatedByUserFID].Value = row_Invoice[TzInvoiceFilter.ceCreatedByUserFID].Value;
									dbm.UpdFlt = dbm.UpdFlt.Empty | TzInvoiceFilter.ceIsTempID | TzInvoiceFilter.ceCreateDate | TzInvoiceFilter.ceCreatedByUserFID;
									dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID_TZ, true);
									ZErr = dbm.dbUpdate();
									if (ZErr != TzCommandError.keNoError) { return ZErr; }
								}
							}
							if (yDeleteOld)
							{
								#region Older invoice Guid has been changed, so update all references in other tables to the new Guid
								// A new Guid was chosen, so the invoice is inserted under it and
								// keeps the old row's last reminder text. Postings, invoice
								// balances, reminder details and payment-order links are then
								// moved from the old Guid to the new one, in that order after the
								// insert.
								row_Invoice[TzInvoiceFilter.ceLastReminderText].Value = row_CurrInvoice[TzInvoiceFilter.ceLastReminderText].Value;
								row_Invoice[TzInvoiceFilter.ceFID].Value = invoiceID;
								dbm.DataRow = row_Invoice;
								dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID, true);
								ZErr = dbm.dbInsertWithID();
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
								// Update posting invoice FIDs
								dbm.Table = TzTable.cePosting;
								dbm.DataRow[TzPostingFilter.ceInvoice_FID].Value = invoiceID;
								dbm.UpdFlt = dbm.UpdFlt.Empty | TzPostingFilter.ceInvoice_FID;
								dbm.Criteria.Add(TzPostingFilter.ceInvoice_FID, TzSQLOperator.seEqual, invoiceID_TZ, true);
								dbm.Criteria.Add(TzPostingFilter.ceInvoice_FID, TzSQLOperator.seDifferent, TzPostingFilter.ceTransactionFID, true);
								ZErr = dbm.dbUpdate();
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
								// Update invoice balance FIDs
								dbm.Table = TzTable.ceInvoiceBalance;
								dbm.DataRow[TzInvoiceBalanceFilter.ceInvoiceFID].Value = invoiceID;
								dbm.UpdFlt = dbm.UpdFlt.Empty | TzInvoiceBalanceFilter.ceInvoiceFID;
								dbm.Criteria.Add(TzInvoiceBalanceFilter.ceInvoiceFID, TzSQLOperator.seEqual, invoiceID_TZ, true);
								ZErr = dbm.dbUpdate();
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
								// Update reminder detail FIDs
								dbm.Table = TzTable.ceReminderDetail;
								dbm.DataRow[TzReminderDetailFilter.ceInvoiceFID].Value = invoiceID;
								dbm.UpdFlt = dbm.UpdFlt.Empty | TzReminderDetailFilter.ceInvoiceFID;
								dbm.Criteria.Add(TzReminderDetailFilter.ceInvoiceFID, TzSQLOperator.seEqual, invoiceID_TZ, true);
								ZErr = dbm.dbUpdate();
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
								// Update payment order invoice FIDs
								dbm.Table = TzTable.cePaymentOrderInvoice;
								dbm.DataRow[TzPaymentOrderInvoiceFilter.ceInvoiceFID].Value = invoiceID;
								dbm.UpdFlt = dbm.UpdFlt.Empty | TzPaymentOrderInvoiceFilter.ceInvoiceFID;
								dbm.Criteria.Add(TzPaymentOrderInvoiceFilter.ceInvoiceFID, TzSQLOperator.seEqual, invoiceID_TZ, true);
								ZErr = dbm.dbUpdate();
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
								#endregion Older invoice Guid has been changed, so update all references in other tables to the new Guid
							}
							else
							{
								// Update invoices
								dbm.DataRow = row_Invoice;
								// With the same Guid, the row is updated in place, and the Guid,
								// last reminder text and creation date and user keep their stored
								// values.
								dbm.UpdFlt = dbm.UpdFlt.All ^ TzInvoiceFilter.ceFID ^ TzInvoiceFilter.ceLastReminderText ^ TzInvoiceFilter.ceCreateDate ^ TzInvoiceFilter.ceCreatedByUserFID;
								dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID, true);
								ZErr = dbm.dbUpdate();
								if (ZErr != TzCommandError.keNoError) { return ZErr; }
							}
						}
						// invoiceChangedCount counts every update, whether done in place or by
						// re-inserting under a new Guid.
						invoiceChangedCount++;
						break;
					}
				#endregion Update
				case TzCoincidenceAction.Replace:
					{
						// Replace writes no invoice here. It only deletes the transaction under
						// the pre-validated Guid when the invoice date lies before
						// parent.DateBegin.
						if (!yForceToDetermineID && (currInvoiceDate.Date < parent.DateBegin))
						{
							ZErr = this.DeleteTransaction(invoiceID);
							if (ZErr != TzCommandError.keNoError) { return ZErr; }
						}
						break;
					}
			}
			#endregion Invoice Check
			// The pair of old and final Guid is stored in hashInvoices, and lastInvoiceID keeps
			// the final one for the caller's next steps.
			ZErr = this.AddElement(this.invoiceErrors, this.hashInvoices, invoiceID_Old, invoiceID); // Save the Guide even if the validation is not OK
			lastInvoiceID = invoiceID;
			#region Text Block
			// Rereads the stored, non-temporary invoice with its display fields, fills a
			// placeholder row from it and rebuilds the booking text from the template with
			// textIndex 1. The text is written only if the result differs from what is stored.
			if ((parent.replaceBookingText) & yDbOperationDone)
			{
				dbm.Table = TzTable.ceInvoice;
				dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.ceBookingText
					| TzInvoiceFilter.ceBaseAmount | TzInvoiceFilter.cePersonRoleFID | TzInvoiceFilter.ceInvoiceNum
					| TzInvoiceFilter.ceInvoiceFreeNum | TzInvoiceFilter.cePrePaymentAccountFID;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.cePartyNumFrn
					| TzInvoiceFrnFilter.cePartyShortName | TzInvoiceFrnFilter.cePartyName
					| TzInvoiceFrnFilter.ceInvoiceCurrency | TzInvoiceFrnFilter.ceDocNum;
				dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID, true);
				dbm.Criteria.Add(TzInvoiceFilter.ceIsTempID, TzSQLOperator.seEqual, false, true);
				DataTable currInvoiceDT = null;
				ZErr = dbm.dbSelect(out currInvoiceDT);
				if (ZErr != TzCommandError.keNoError) { return ZErr; }
				if (currInvoiceDT.Rows.Count > 0)
				{
					// dtJoker is shared and cleared on each call. The row from NewRow only carries
					// the values and is never added to the table.
					dtJoker.Rows.Clear();
					DataRow row_Joker = dtJoker.NewRow();
					TzDataRow row_Invoice_TZ = new TzDataRow(currInvoiceDT.Rows[0]);
					int prePaymentFID = row_Invoice_TZ[TzInvoiceFilter.cePrePaymentAccountFID].IntValue;
					// A prepayment account switches both the template type and the placeholder
					// enum used to fill it.
					TzJokerType jokerType = (prePaymentFID == -1) ? TzJokerType.ceJokerInvoice : TzJokerType.ceJokerPrePayment;
					Type jokerEnumType = (prePaymentFID == -1) ? typeof(TzInvoiceJokers) : typeof(TzPrePaymentJokers);
					string bookingText = row_Invoice_TZ[TzInvoiceFilter.ceBookingText].StringTrimValue;
					row_Joker["partyNum"] = row_Invoice_TZ[TzInvoiceFrnFilter.cePartyNumFrn].IntValue;
					row_Joker["partyShortName"] = row_Invoice_TZ[TzInvoiceFrnFilter.cePartyShortName].StringTrimValue;
					row_Joker["partyName"] = row_Invoice_TZ[TzInvoiceFrnFilter.cePartyName].StringTrimValue;
					row_Joker["invoiceNum"] = row_Invoice_TZ[TzInvoiceFilter.ceInvoiceNum].IntValue;
					row_Joker["freeInvoiceNum"] = row_Invoice_TZ[TzInvoiceFilter.ceInvoiceFreeNum].StringTrimValue;
					row_Joker["currencyCode"] = row_Invoice_TZ[TzInvoiceFrnFilter.ceInvoiceCurrency].StringTrimValue;
					row_Joker["totalAmount"] = row_Invoice_TZ[TzInvoiceFilter.ceBaseAmount].DecimalValue;
					row_Joker["personRoleFID"] = row_Invoice_TZ[TzInvoiceFilter.cePersonRoleFID].IntValue;
					row_Joker["docNum"] = row_Invoice_TZ[TzInvoiceFrnFilter.ceDocNum].IntValue;
					row_Joker["postingNumber"] = 0;

					DataTable dt_Joker = null;
					// Templates are loaded once per type through OnDefaultText and cached in
					// dictJokers for the rest of the import.
					if (this.dictJokers.ContainsKey(jokerType))
					{
						dt_Joker = this.dictJokers[jokerType];
					}
					else
					{
						ZErr = OnDefaultText.GetTextByType(parent.TZ_CI, jokerType, ref dt_Joker, parent.clientID);
						if (ZErr != TzCommandError.keNoError) { return ZErr; }
						this.dictJokers.Add(jokerType, dt_Joker);
					}
					string temp_Joker = String.Empty;
					// Only the first template row with textIndex 1 is used, and an empty template
					// leaves the stored booking text untouched.
					DataRow[] rows_Joker = dt_Joker.Select(String.Format("textIndex = {0}", 1));
					if (rows_Joker.Length > 0) { temp_Joker = rows_Joker[0]["text"].ToString(); }
					if (!String.IsNullOrEmpty(temp_Joker))
					{
						string bookingText_Old = TzJokerManager.GetString(temp_Joker, jokerEnumType, row_Joker);
						if (bookingText_Old != bookingText)
						{
							dbm.Table = TzTable.ceInvoice;
							dbm.UpdFlt = dbm.UpdFlt.Empty | TzInvoiceFilter.ceBookingText;
							dbm.Criteria.Add(TzInvoiceFilter.ceFID, TzSQLOperator.seEqual, invoiceID, true);
							dbm.DataRow[TzInvoiceFilter.ceBookingText].Value = bookingText_Old;
							ZErr = dbm.dbUpdate();
							// Returns straight after the text update. Otherwise the result of
							// AddElement, or of the reread query, reaches the final return.
							return ZErr;
						}
					}
					#endregion Text Block
				}
			}
			return ZErr;
		}
	}
}
