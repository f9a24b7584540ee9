/*
 * Imports one transaction row into the stored books and writes its postings, any linked invoice or
 * payment data, and the transaction row itself. It first works out the fiscal year, number array,
 * user IDs and posting order. For invoice payments it also checks the linked invoice. It then
 * searches for an already stored transaction and picks a coincidence action: insert as new,
 * replace the matched booking, or leave a validated booking in place. Fiscal-year and
 * document-number rules run before any database write, and all writes happen inside one named save
 * point. The method reads and changes shared manager state: the dbm query builder, the number
 * arrays, the replace counters, the ID sets, the joker caches and the lastTransactionID and
 * isLastInsert fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelbeNix;
using IxtaVik;

namespace JalraRex {
    internal partial class TzTransactionManager : TzBaseManager {

        /// <summary>
        /// Returns None on success, or the first error or skip code it meets. Returns before the
        /// try block never touch the save point, but they may already have changed row_Transaction,
        /// for example its fiscal year, doc date or numbers. Inside the try block, the finally part
        /// commits or rolls back based on the value held in error at the moment of return.
        /// </summary>
        private TzCommandError ImportTransaction(TzDataRow row_Transaction, FY fy) {
            // This is the status the finally block inspects to choose between commit and rollback,
            // so calls inside the try block assign their result here.
            TzCommandError error = TzCommandError.None;

            /*
             *  row_transaction -         Newly added dataRow from import xml
             *  data_transaction_row -    Transaction2 dataRow
             *  data_Invoice_row -        Invoice2 dataRow
             *  coincidence_action -      Action to be performing after finding duplicated row
             *  duplicated_transaction -  Duplicated Transaction2 dataRow
             */

            System.Data.DataRow data_transaction_row = (row_Transaction.Tag as System.Data.DataRow);
            // Filled only for InvoicePayment transactions. Later checks use a null value here to
            // mean that no invoice takes part in this import.
            System.Data.DataRow data_Invoice_row = null;
            // Wrapper over data_Invoice_row. Its Tag keeps the underlying row so both can be
            // updated together.
            TzDataRow row_Invoice = null;

            // Every call uses this same save point name, so each import commits or rolls back only
            // its own work.
            string nameSavePoint = "transactionPoint";
            // Becomes true only when a local import finds an invoice already stored for this
            // transaction GUID. Its negation is passed to ImportInvoiceTransaction for new
            // bookings.
            bool processInvoice = false;

            // The GUID from the import set. It identifies the source row and later keys
            // hashTransactions, whatever GUID the stored row ends up with.
            Guid transactionGuid = row_Transaction.Guid;
            // The GUID the transaction is stored under. It starts fresh and may be replaced by the
            // validation source GUID, an existing invoice's GUID or a duplicate's GUID. Free_ID
            // handling sets a fresh one again.
            Guid transactionMandantGuid = Guid.NewGuid(); //used for Mandant ThereFore always new ID
            int nFiscalYearID = fy.ID;

            // The row is tied to the target fiscal year before any other check, so even rejected
            // rows carry this value afterwards.
            row_Transaction[TzTransactionFilter.FiscalYearFID].Value = nFiscalYearID;

            // The NumberArray column selects the document number range from dictNumbers. A key
            // that is not in dictNumbers stops the import with MissingNumberArray.
            int nAccountingType = row_Transaction[TzTransactionFrnFilter.NumberArray].IntValue;
            if (!dictNumbers.ContainsKey(nAccountingType))
                return TzCommandError.MissingNumberArray;
            TzTransactionNumberArray curr_NumberArray = dictNumbers[nAccountingType];

            // Read once here. It may later be narrowed from InvoiceWithAmountGross to Invoice when
            // there are more than two postings, and it then drives the write dispatch.
            var transactionType = (TzTransactionType)row_Transaction[TzTransactionFilter.TransactionTypeFID].IntValue;

            // Reads the value through DateValue and writes it back, so the column afterwards holds
            // the form that DateValue returns.
            DateTime transactionDate = row_Transaction[TzTransactionFilter.DocDate].DateValue;
            row_Transaction[TzTransactionFilter.DocDate].Value = transactionDate;

            // These imported stamps are used first for the isMandalinkActive skip test. They are
            // reassigned further down before being stored.
            DateTime modifyDate = row_Transaction[TzTransactionFilter.ModifyDate].DateTimeValue;
            DateTime modifyDateTxd = row_Transaction[TzTransactionFilter.ModifyDateTXD].DateTimeValue;
            bool isMandalinkTransaction = row_Transaction[TzTransactionFrnFilter.IsMandalink].BooleanValue;

            // Holds the postings that will be written. They come from the validation source, from
            // the import set, or from the matched duplicate's stored postings.
            TzDataTable tableImportPostings = new TzDataTable(TzTable.Posting2);
            // The stored transaction matched to this import, if any. It decides which soft delete
            // and re-link steps run for MatchID.
            TzDataRow row_duplicated_transaction = null;
            // When true and the import succeeds, the number array's CurrNum is moved to one past
            // the stored document number.
            bool useNewDocNumber = false;
            // None means insert as a new booking. It stays None unless one of the search paths
            // below finds a match.
            TzCoincidenceAction coincidence_action = TzCoincidenceAction.None;

            // --- Mandalink ---
            if (isMandalinkActive && parent.IsLocal) {
                // Local imports with isMandalinkActive skip a transaction when both its doc date
                // and its modify date are not later than the parent's stamps. Example: doc date
                // equal to parent.mandalinkDocDate and a modify date one day older gives
                // SkippedTransaction; a modify date one day newer lets it through.
                if (transactionDate <= parent.mandalinkDocDate && modifyDate <= parent.mandalinkModifyDate) {
                    return TzCommandError.SkippedTransaction;
                }
            }

            // --- Invoice ---
            if (transactionType == TzTransactionType.InvoicePayment) {
                // With no relation set up, the invoice is fetched by the transaction GUID through
                // GetInvoice. Without a result the import stops.
                if (relTransactionInvoice == null) {
                    if (!GetInvoice(row_Transaction.Guid, out data_Invoice_row))
                        return TzCommandError.MissingInvoiceHeader;
                } else {
                    // With a relation, the invoice is the first child row of the import data row.
                    // Any further child rows are ignored.
                    DataRow[] rows = data_transaction_row.GetChildRows(relTransactionInvoice);
                    if (rows.Length == 0) {
                        // In client verify mode a transaction without an invoice header is also
                        // deleted from storage. The method still returns MissingInvoiceHeader
                        // afterwards.
                        if (parent.isClientVerify) {
                            error = DeleteTransaction(row_Transaction.Guid);
                            if (error != TzCommandError.None)
                                return error;
                        }
                        return TzCommandError.MissingInvoiceHeader;
                    } else {
                        data_Invoice_row = rows[0];
                    }
                }

                row_Invoice = new TzDataRow(data_Invoice_row);
                row_Invoice.Tag = data_Invoice_row;

                bool isTransactionDeleted = row_Transaction[TzTransactionFilter.isDeleted].BooleanValue;
                bool isInvoiceDeleted = row_Invoice[TzInvoiceFilter.isDeleted].BooleanValue;
                // Deleted transaction with an active invoice: the transaction is revived under a
                // placeholder document number taken from replaceDocNum, and the real number is
                // kept in replaceDocNums. Example: if replaceDocNum is -5 and docNum is 57, the
                // row gets -5, the counter becomes -6 and replaceDocNums[-5] records 57 with the
                // current array.
                if (isTransactionDeleted && !isInvoiceDeleted) {
                    int nDocNum = (int)data_transaction_row["docNum"];

                    int docNumNew = replaceDocNum;

                    // The decrement right after reading keeps each key distinct within this
                    // counter. This matters because Dictionary.Add below throws on a key that is
                    // already present.
                    replaceDocNum--;

                    NumData numData = new NumData();
                    numData.num = nDocNum;
                    numData.numArray = curr_NumberArray;

                    replaceDocNums.Add(docNumNew, numData);

                    object val;
                    // The chained assignment writes both the wrapper and the underlying import
                    // row, so later code that reads either one sees the placeholder and the
                    // cleared deleted flag.
                    row_Transaction[TzTransactionFilter.DocNum].Value = data_transaction_row["docNum"] = val = docNumNew;
                    row_Transaction[TzTransactionFilter.isDeleted].Value = data_transaction_row["isDeleted"] = val = false;
                    // The invoice's foreign DocNum field shows the real number, so the warning
                    // built from a copy of the invoice row reports 57 and not the placeholder.
                    row_Invoice[TzInvoiceFrnFilter.DocNum].Value = nDocNum;
                    // A non-None result from AddError aborts the import. Otherwise the warning is
                    // only recorded and processing goes on.
                    error = AddError(transactionErrors, new TzWarningItem(TzCommandError.TransactionIsDeleted, new TzDataRow(row_Invoice, false)));
                    if (error != TzCommandError.None)
                        return error;
                } else if (!isTransactionDeleted && isInvoiceDeleted) {
                    TzPersonRole personRole = (TzPersonRole)row_Invoice[TzInvoiceFilter.PersonRoleFID].IntValue;

                    TzNumberArray invoiceNumbers = null;

                    // Customers use the sales number array and vendors the purchase array. Any
                    // other role leaves the array null, and that null is stored in NumData as it
                    // is.
                    if (personRole == TzPersonRole.Customer) {
                        invoiceNumbers = salesInvoiceNumbers;
                    } else if (personRole == TzPersonRole.Vendor) {
                        invoiceNumbers = purchaseInvoiceNumbers;
                    }

                    int nInvoiceNum = (int)data_Invoice_row["invoiceNum"];

                    int invoiceNumNew = replaceInvoiceNum;

                    replaceInvoiceNum--;

                    NumData numData = new NumData();
                    numData.num = nInvoiceNum;
                    numData.numArray = invoiceNumbers;

                    replaceInvoiceNums.Add(invoiceNumNew, numData);

                    object val;
                    row_Invoice[TzInvoiceFilter.InvoiceNum].Value = data_Invoice_row["invoiceNum"] = val = invoiceNumNew;
                    row_Invoice[TzInvoiceFilter.isDeleted].Value = data_Invoice_row["isDeleted"] = val = false;

                    // The transaction's foreign InvoiceNumber field shows the real invoice number
                    // for the warning built below.
                    row_Transaction[TzTransactionFrnFilter.InvoiceNumber].Value = nInvoiceNum;

                    error = AddError(transactionErrors, new TzWarningItem(TzCommandError.InvoiceIsDeleted, new TzDataRow(row_Transaction, false)));
                    if (error != TzCommandError.None)
                        return error;
                }
            }

            // Under Mandalink document handling the imported number is dropped. The -1 counts as
            // empty below, so a fresh number gets assigned.
            if (parent.docHandlingKind == TzDocHandlingKind.Mandalink) {
                row_Transaction[TzTransactionFilter.DocNum].Value = -1;
            }

            int nDocNumber = row_Transaction[TzTransactionFilter.DocNum].IntValue;
            // Zero and negative numbers both count as empty. Int32.MaxValue is turned into -1
            // separately, later on.
            bool docNumberEmpty = nDocNumber <= 0;

            // Local imports stamp the current time. Other modes keep the imported stamps, which
            // are re-read here because the earlier variables may already be out of date.
            if (parent.IsLocal) {
                modifyDate = DateTime.Now;
                modifyDateTxd = DateTime.Now;
            } else {
                modifyDate = row_Transaction[TzTransactionFilter.ModifyDate].DateTimeValue;
                modifyDateTxd = row_Transaction[TzTransactionFilter.ModifyDateTXD].DateTimeValue;
            }


            row_Transaction[TzTransactionFilter.ModifyDate].Value = modifyDate;
            row_Transaction[TzTransactionFilter.ModifyDateTXD].Value = modifyDateTxd;

            //enter
            if (parent.IsLocal) {
                row_Transaction[TzTransactionFilter.UserFID1].Value = parent.userID;
            } else {
                int nUserId = row_Transaction[TzTransactionFilter.UserFID1].IntValue;
                int nId = -1;
                if (nUserId == -1) {
                    nId = parent.userID;
                } else {
                    parent.FindID(TzTable.User, nUserId, ref nId);
                    if (nId == -1) {
                        nId = parent.userID;
                    }
                }
                row_Transaction[TzTransactionFilter.UserFID1].Value = nId;
            }
            //edit           
            if (parent.IsLocal) {
                row_Transaction[TzTransactionFilter.editorID].Value = parent.userID;
            } else {
                int nUserId = row_Transaction[TzTransactionFilter.editorID].IntValue;
                int nId = -1;
                if (nUserId == -1) {
                    nId = parent.userID;
                } else {
                    parent.FindID(TzTable.User, nUserId, ref nId);
                    if (nId == -1) {
                        nId = parent.userID;
                    }
                }
                row_Transaction[TzTransactionFilter.editorID].Value = nId;
            }

            //validatedRowGuid
            if (TzPreValidator.GetValidationSource(data_transaction_row) == TzValidatedFrom.Transaction) {
                coincidence_action = TzCoincidenceAction.MatchValidatedTransaction;
                Guid procFromGuid = (Guid)data_transaction_row["validationRowID"];

                dbm.Table = TzTable.Posting2;
                dbm.SelFlt = TzPostingFilter.All;
                dbm.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equal, procFromGuid, true);
                dbm.Order.Add(TzPostingFilter.ERPPostingOrderNumber);
                error = dbm.dbSelect(out tableImportPostings);
                if (error != TzCommandError.None)
                    return error;

                transactionMandantGuid = procFromGuid;
            } else {
                // isOrderSameAsInXML stays true only if the imported order numbers read exactly 1,
                // 2, 3 and so on. existsERPOrderNumber notes whether any order number is positive.
                bool isOrderSameAsInXML = true;
                bool existsERPOrderNumber = false;

                DataRow[] data_posting_rows = GetPostings(transactionGuid);
                int nOrderNumber = 0;

                // Local imports renumber the postings 1..n in import order. Other modes only
                // compare the existing numbers with the expected running count.
                foreach (DataRow view in data_posting_rows) {
                    TzDataRow row_posting = new TzDataRow(view);
                    if (parent.IsLocal) {
                        row_posting[TzPostingFilter.ERPPostingOrderNumber].Value = ++nOrderNumber;
                    } else {
                        int nERPPostingOrderNumber = row_posting[TzPostingFilter.ERPPostingOrderNumber].IntValue;
                        if (!existsERPOrderNumber && nERPPostingOrderNumber > 0) {
                            existsERPOrderNumber = true;
                        }
                        if (++nOrderNumber != nERPPostingOrderNumber) {
                            isOrderSameAsInXML = false;
                        }
                    }
                    tableImportPostings.Rows.Add(row_posting);
                }

                // When the numbers differ from 1..n, the postings are sorted with postingComparer,
                // but only if some number is positive, and are then renumbered. Example: 2,1,3
                // sorts and becomes 1,2,3; all zeros keep the import order and become 1,2,3.
                if (!isOrderSameAsInXML) {
                    if (existsERPOrderNumber) {
                        tableImportPostings.Rows.Sort(postingComparer);
                    }
                    nOrderNumber = 0;
                    foreach (TzDataRow item in tableImportPostings.Rows) {
                        item[TzPostingFilter.ERPPostingOrderNumber].Value = ++nOrderNumber;
                    }
                }

                // An invoice payment whose DocNum is exactly -1 is searched through its invoice,
                // unless Mandalink handling applies. A DocNum of 0 does not qualify.
                bool useTransactionIDForInvoice = nDocNumber == -1 && transactionType == TzTransactionType.InvoicePayment && !(parent.docHandlingKind == TzDocHandlingKind.Mandalink);
                // Searching a Related Transaction
                if (!docNumberEmpty || useTransactionIDForInvoice) {
                    // Local imports match only a stored transaction with the same GUID. The stored
                    // document number is kept as OriginalDocNum for the numbering check later on.
                    if (parent.IsLocal) {
                        // First of all Searching if exist actual Transaction ID
                        DataTable table_transaction = null;
                        error = parent.FindData(
                            ref table_transaction,
                            TzTable.Transaction2,
                            null,
                            new TzCriteria(TzTransactionFilter.TransactionGuid, TzSQLOperator.Equal, transactionGuid),
                            null,
                            null,
                            null,
                            false);
                        if (error != TzCommandError.None)
                            return error;

                        if (table_transaction.Rows.Count > 0) {
                            TzDataRow row_existing_transaction = new TzDataRow(table_transaction.Rows[0]);
                            int existingDocNum = row_existing_transaction[TzTransactionFilter.DocNum].IntValue;
                            row_Transaction[TzTransactionFrnFilter.OriginalDocNum].Value = existingDocNum;
                            bool isDeleted = row_existing_transaction[TzTransactionFilter.isDeleted].BooleanValue;
                            // A stored deleted transaction is matched only when the invoice is
                            // present and active. A deleted invoice returns
                            // TransactionAlreadyDeleted. With no invoice, the action stays None
                            // and the row is inserted as new.
                            if (isDeleted) {
                                if (data_Invoice_row != null) {
                                    if (!row_Invoice[TzInvoiceFilter.isDeleted].BooleanValue) {
                                        coincidence_action = TzCoincidenceAction.MatchID;
                                        row_duplicated_transaction = row_existing_transaction;
                                    } else {
                                        return TzCommandError.TransactionAlreadyDeleted;
                                    }
                                }
                            } else {
                                coincidence_action = TzCoincidenceAction.MatchID;
                                row_duplicated_transaction = row_existing_transaction;
                            }
                        } else {
                            // With no stored transaction, an invoice payment may still find a
                            // stored invoice that points at this GUID in a fiscal year ending
                            // after parent.DateBegin. That invoice's GUID becomes the target and
                            // processInvoice is set.
                            if (transactionType == TzTransactionType.InvoicePayment) {
                                dbm.Table = TzTable.Invoice2;
                                dbm.SelFlt = TzFilter.EmptyFilter | TzInvoiceFilter.Empty | TzInvoiceFilter.TransactionFID;
                                dbm.Criteria.Add(TzInvoiceFilter.TransactionFID, TzSQLOperator.Equal, transactionGuid, true);
                                dbm.Criteria.Add(TzInvoiceFilter.FiscalYearEndDate, TzSQLOperator.Greater, parent.DateBegin, true);
                                TzDataTable table_invoice = null;
                                error = dbm.dbSelect(out table_invoice);
                                if (error != TzCommandError.None) return error;
                                if (table_invoice.Rows.Count > 0) {
                                    transactionMandantGuid = table_invoice.Rows[0].Guid;
                                    processInvoice = true;
                                }
                            }
                        }
                    } else if (parent.isClientVerify) {
                        dbm.Table = TzTable.Transaction2;
                        dbm.SelFlt = TzTransactionFilter.All;
                        dbm.Criteria.Add(TzTransactionFilter.TransactionGuid, TzSQLOperator.Equal, transactionGuid, true);

                        TzDataTable table_transaction = null;

                        error = dbm.dbSelect(out table_transaction);
                        if (error != TzCommandError.None)
                            return error;

                        if (table_transaction.Rows.Count > 0) {
                            row_duplicated_transaction = table_transaction.Rows[0];
                            transactionMandantGuid = row_duplicated_transaction.Guid;
                        }

                        coincidence_action = TzCoincidenceAction.MatchID;
                    } else {
                        // In the remaining mode, a deleted imported transaction with an active
                        // invoice only records a TransactionIsNew error item. Processing continues
                        // unless AddError itself fails.
                        if (row_Transaction[TzTransactionFilter.isDeleted].BooleanValue) {
                            if (data_Invoice_row != null) {
                                if (!row_Invoice[TzInvoiceFilter.isDeleted].BooleanValue) {
                                    error = AddError(
                                        transactionErrors,
                                        new TzErrorItem(TzCommandError.TransactionIsNew, row_Transaction));
                                    if (error != TzCommandError.None)
                                        return error;
                                }
                            }
                        } else {
                            // For the invoice-based case, the stored invoice is found first. Then
                            // an active transaction of the same type stored under that invoice's
                            // GUID is sought, and its document number is adopted for the import.
                            if (useTransactionIDForInvoice) {
                                TzDataRow stored_Invoice_row = null;
                                error = FindInvoice(row_Invoice, ref stored_Invoice_row);
                                if (error != TzCommandError.None)
                                    return error;

                                if (stored_Invoice_row != null) {
                                    dbm.Table = TzTable.Transaction2;
                                    dbm.SelFlt = TzTransactionFilter.All;
                                    dbm.Criteria.Add(TzTransactionFilter.TransactionGuid, TzSQLOperator.Equal, stored_Invoice_row.Guid, true);
                                    dbm.Criteria.Add(TzTransactionFilter.isDeleted, TzSQLOperator.Equal, false, true);
                                    dbm.Criteria.Add(TzTransactionFilter.TransactionTypeFID, TzSQLOperator.Equal, (int)transactionType, true);
                                    TzDataTable table_transaction = null;
                                    error = dbm.dbSelect(out table_transaction);
                                    if (error != TzCommandError.None)
                                        return error;

                                    if (table_transaction.Rows.Count > 0) {
                                        row_duplicated_transaction = new TzDataRow(table_transaction.Rows[0], false);
                                        nDocNumber = row_duplicated_transaction[TzTransactionFilter.DocNum].IntValue;
                                        row_Transaction[TzTransactionFilter.DocNum].Value = nDocNumber;
                                    }
                                }
                            } else {
                                // Otherwise FindTransaction searches within the target fiscal year
                                // and may set row_duplicated_transaction.
                                error = FindTransaction(row_Transaction, nFiscalYearID, ref row_duplicated_transaction);
                                if (error != TzCommandError.None)
                                    return error;
                            }
                        }

                        // While isMandalinkActive is set, a duplicate listed in
                        // mandalinkTransactionIDs is kept as a booking and any other duplicate is
                        // treated as Free_ID. Otherwise parent.docHandlingKind decides.
                        if (row_duplicated_transaction != null) {
                            TzDocHandlingKind activeDocHandlingKind = parent.docHandlingKind;
                            if (isMandalinkActive) {
                                if (mandalinkTransactionIDs.Contains(row_duplicated_transaction.Guid)) {
                                    activeDocHandlingKind = TzDocHandlingKind.KeepBooking;
                                } else {
                                    activeDocHandlingKind = TzDocHandlingKind.Free_ID;
                                }
                            }
                            switch (activeDocHandlingKind) {
                                // Free_ID ignores the duplicate. The import is inserted as new
                                // under a fresh GUID and a fresh document number, although
                                // row_duplicated_transaction stays set.
                                case TzDocHandlingKind.Free_ID: {
                                        coincidence_action = TzCoincidenceAction.None;
                                        transactionMandantGuid = Guid.NewGuid();
                                        docNumberEmpty = true;
                                    }
                                    break;
                                case TzDocHandlingKind.KeepBooking: {
                                        coincidence_action = TzCoincidenceAction.MatchID;
                                    }
                                    break;
                                // IncreaseDocNum leaves the stored duplicate as the booking and
                                // targets its GUID. In the write phase only invoice payments write
                                // anything.
                                case TzDocHandlingKind.IncreaseDocNum: {
                                        coincidence_action = TzCoincidenceAction.MatchValidatedTransaction;
                                        transactionMandantGuid = row_duplicated_transaction.Guid;
                                    }
                                    break;
                                // Cancel rejects the import as soon as any duplicate is found. Any
                                // handling kind not listed leaves coincidence_action as it was.
                                case TzDocHandlingKind.Cancel: {
                                        return TzCommandError.InvoiceExist;
                                    }
                            }
                            // If the import brought no postings, the duplicate's stored postings
                            // are loaded and used. New clients are the exception.
                            if (!parent.IsNewClient && tableImportPostings.Rows.Count == 0) {
                                dbm.Table = TzTable.Posting2;
                                dbm.SelFlt = TzPostingFilter.All;
                                dbm.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equal, row_duplicated_transaction.Guid, true);
                                error = dbm.dbSelect(out tableImportPostings);
                                if (error != TzCommandError.None)
                                    return error;
                            }
                        }
                    }
                }
            }

            // Postings whose DateTypeFID is 8 are not counted. Example: three postings, one of
            // them with value 8, give 2 and pass; two postings, one with value 8, give 1 and
            // return PostingConstraint.
            int nLength = tableImportPostings.Rows.Cast<TzDataRow>().Count(dr => dr[TzPostingFilter.DateTypeFID].IntValue != 8);

            if (nLength < 2) {
                return TzCommandError.PostingConstraint;
            }

            // A gross-amount invoice with more than two counted postings is stored as a plain
            // Invoice. Example: 3 counted postings change the type; exactly 2 keep it.
            if (transactionType == TzTransactionType.InvoiceWithAmountGross && nLength > 2) {
                transactionType = TzTransactionType.Invoice;
            }

            // The possibly changed type is written back so that the stored row and the dispatch
            // below agree.
            row_Transaction[TzTransactionFilter.TransactionTypeFID].Value = (int)transactionType;

            // The cash book check runs only when the invoice's CashBookType is -1. If the first
            // posting's account differs from the cashbook type of the invoice's payment method,
            // the postings are searched for one that fits the party's methods. When no payment
            // method maps, that cashbook type stays -1.
            if (row_Invoice != null && row_Invoice[TzInvoiceFilter.CashBookType].IntValue == -1) {
                int nPaymentMethodFID = row_Invoice[TzInvoiceFilter.PaymentMethodFID].IntValue;
                int paymentMethodID = -1;
                parent.FindID(TzTable.PaymentMethod, nPaymentMethodFID, ref paymentMethodID);

                int paymentMethodCashBookType = -1;

                TzDataRow row_paymentMethod = null;
                if (paymentMethodID != -1) {
                    row_paymentMethod = parent.FindRow(TzTable.PaymentMethod, TzPayMethodFilter.PaymentMethodID, paymentMethodID);

                    if (row_paymentMethod != null) {
                        paymentMethodCashBookType = row_paymentMethod[TzPayMethodFilter.CashbookType].IntValue;
                    }
                }
                int nAccountFID = tableImportPostings.Rows[0][TzPostingFilter.AccountFID].IntValue;
                int nAccountId = -1;
                // The first posting's account must map to a stored account, or the import fails
                // with MissingPosting.
                if (!parent.FindID(TzTable.Account, nAccountFID, ref nAccountId)) {
                    return TzCommandError.MissingPosting;
                }
                if (nAccountId != paymentMethodCashBookType) {

                    // This holds the absolute AmountBrutto, so a negative invoice total still
                    // matches a positive posting amount.
                    decimal invoiceAmountNet = Math.Abs(row_Invoice[TzInvoiceFilter.AmountBrutto].DecimalValue);
                    TzPersonRole personRole = (TzPersonRole)row_Invoice[TzInvoiceFilter.PersonRoleFID].IntValue;

                    int nPersonFID = row_Invoice[TzInvoiceFilter.PersonFID].IntValue;
                    int personID = -1;
                    if (!parent.FindID(TzTable.Person, nPersonFID, ref personID)) {
                        return TzCommandError.MissingParty;
                    }
                    // Collects the cashbook types of all payment methods that the client holds for
                    // this person and role. Duplicates are dropped below.
                    dbm.Table = TzTable.PaymentMethod;
                    dbm.SelFlt = TzFilter.EmptyFilter | TzPayMethodFilter.Empty | TzPayMethodFilter.PaymentMethodID | TzPayMethodFilter.CashbookType;
                    dbm.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
                    dbm.Criteria.Add(TzPayMethodFilter.PersonFID, TzSQLOperator.Equal, personID, true);
                    dbm.Criteria.Add(TzPayMethodFilter.RoleFID, TzSQLOperator.Equal, (int)personRole, true);

                    TzDataTable table_payment_method = null;
                    error = dbm.dbSelect(out table_payment_method);
                    if (error != TzCommandError.None)
                        return error;

                    if (table_payment_method.Rows.Count > 0) {
                        List<int> methodList = new List<int>();
                        foreach (TzDataRow item in table_payment_method.Rows) {
                            int methodID = item[TzPayMethodFilter.CashbookType].IntValue;
                            if (!methodList.Contains(methodID)) {
                                methodList.Add(methodID);
                            }
                        }
                        // Finds the first posting whose account is among those cashbook types and
                        // whose absolute net amount equals the invoice amount. Example: postings A
                        // 100 and B 250, invoice -250, B's account listed: B moves to the front
                        // and an InvoicePaymentSwitched warning is recorded.
                        for (int i = 0; i < tableImportPostings.Rows.Count; i++) {
                            TzDataRow postingRow = tableImportPostings.Rows[i];
                            decimal postingAmountNet = Math.Abs(postingRow[TzPostingFilter.AmountNetPostL1].DecimalValue);

                            nAccountFID = tableImportPostings.Rows[i][TzPostingFilter.AccountFID].IntValue;
                            nAccountId = -1;
                            if (!parent.FindID(TzTable.Account, nAccountFID, ref nAccountId)) {
                                return TzCommandError.MissingPosting;
                            }
                            if ((methodList.Contains(nAccountId) && (invoiceAmountNet == postingAmountNet))) {
                                if (i == 0) {
                                    break;
                                } else {
                                    // The matching posting moves to index 0. The loop exits right
                                    // after, so the shifted indexes are never visited.
                                    tableImportPostings.Rows.RemoveAt(i);
                                    tableImportPostings.Rows.Insert(0, postingRow);
                                    error = AddError(new TzWarningItem(TzCommandError.InvoicePaymentSwitched, row_Invoice));
                                    if (error == TzCommandError.None) {
                                        break;
                                    } else {
                                        return error;
                                    }
                                }
                            } else if (i == tableImportPostings.Rows.Count - 1) {
                                error = AddError(new TzErrorItem(TzCommandError.InvoicePaymentCashBook, row_Invoice));
                                if (error != TzCommandError.None) {
                                    return error;
                                }
                            }
                        }
                    }
                }
            }

            // The fiscal year and numbering rules apply only to new and replacing bookings. A
            // validated match skips them.
            if (coincidence_action == TzCoincidenceAction.None || coincidence_action == TzCoincidenceAction.MatchID) {
                // A closed fiscal year blocks non-local imports outright. Local imports pass only
                // for rows without the manual setting, with fiscal year update access and with
                // allowBookClosedFY set. New clients and client verify skip this check.
                if (fy.row[TzFiscalYearFilter.IsClosed].BooleanValue && !parent.IsNewClient && !parent.isClientVerify) {
                    if (parent.IsLocal) {
                        if (row_Transaction[TzTransactionFrnFilter.isManualSetting].BooleanValue ||
                            !TZ_CI.SAR.Access(TzAccessArea.FiscalYear, TzAccessMethod.UpdateData) ||
                            allowBookClosedFY == false) {
                            return TzCommandError.FiscalYearIsLocked;
                        }
                    } else {
                        return TzCommandError.FiscalYearIsLocked;
                    }
                }
                if (!parent.isClientVerify && !parent.IsNewClient) {
                    // The allowed range includes the start and excludes the end. Example: if
                    // docDateEnd were the first day of the next year, the last day of the year
                    // passes and that first day is rejected.
                    if (!(transactionDate >= fy.docDateBegin && transactionDate < fy.docDateEnd)) {
                        // Outside the range, local rows pass only when they are not manually set
                        // and the user has fiscal year update access. Non-local rows are always
                        // rejected.
                        if (parent.IsLocal) {
                            if (row_Transaction[TzTransactionFrnFilter.isManualSetting].BooleanValue) {
                                return TzCommandError.PostingDateOutOfRange;
                            } else {
                                if (!TZ_CI.SAR.Access(TzAccessArea.FiscalYear, TzAccessMethod.UpdateData)) {
                                    return TzCommandError.PostingDateOutOfRange;
                                }
                            }
                        } else {
                            return TzCommandError.PostingDateOutOfRange;
                        }
                    }
                }
                // Deleted rows keep their number as it stands. Others get numbered when they are
                // new, or when they are matched but their number differs from the stored
                // OriginalDocNum.
                if (!row_Transaction[TzTransactionFilter.isDeleted].BooleanValue) {
                    if (coincidence_action == TzCoincidenceAction.None ||
                        (row_Transaction[TzTransactionFrnFilter.OriginalDocNum].IntValue > 0 && nDocNumber != row_Transaction[TzTransactionFrnFilter.OriginalDocNum].IntValue)) {
                        // Int32.MaxValue is turned into -1. docNumberEmpty was computed earlier,
                        // so it is not recalculated here.
                        if (nDocNumber == Int32.MaxValue) {
                            nDocNumber = -1;
                        }
                        // A positive number outside the current range moves to the fyNumbers array
                        // whose StartNum is the last one not above it. The walk stops at the first
                        // larger StartNum. Example: ranges starting at 1, 1000 and 5000 with
                        // number 1200 select the range starting at 1000.
                        if (nDocNumber > 0) {
                            if (nDocNumber > curr_NumberArray.StopNum || nDocNumber < curr_NumberArray.StartNum) {
                                List<TzTransactionNumberArray> list = fyNumbers[fy.ID];
                                for (int i = 0; i < list.Count; i++) {
                                    TzTransactionNumberArray arr = list[i];
                                    if (arr.StartNum > nDocNumber) {
                                        break;
                                    }
                                    curr_NumberArray = arr;
                                }
                            }
                        }

                        // A duplicate is a positive number already held by the chosen array.
                        bool containsDupDocNum = nDocNumber > 0 && curr_NumberArray.Contains(nDocNumber);

                        // A local Mandalink duplicate proposes a new number through
                        // curr_NumberArray.Add. Under MatchID a smaller original number wins. The
                        // proposal goes to a "Num" table in TZ_CI.ds_out and the method returns
                        // DocNumISMandalink before any database write. Because
                        // DataTableCollection.Add throws on a table name already present, ds_out
                        // must not already hold "Num".
                        if (parent.IsLocal && isMandalinkTransaction && containsDupDocNum) {
                            int newDocNum = curr_NumberArray.Add(nDocNumber);
                            int originalDocNum = row_Transaction[TzTransactionFrnFilter.OriginalDocNum].IntValue;

                            if (originalDocNum > 0 && coincidence_action == TzCoincidenceAction.MatchID && originalDocNum < newDocNum) {
                                newDocNum = originalDocNum;
                            }

                            DataTable dt = TZ_CI.ds_out.Tables.Add("Num");

                            dt.Columns.Add("currNum", typeof(int));
                            dt.Columns.Add("docNum", typeof(int));
                            dt.Columns.Add("docNumNew", typeof(int));

                            DataRow dr = dt.NewRow();

                            dr["currNum"] = curr_NumberArray.CurrNum;
                            dr["docNum"] = nDocNumber;
                            dr["docNumNew"] = newDocNum;

                            dt.Rows.Add(dr);

                            return TzCommandError.DocNumISMandalink;
                        } else if (docNumberEmpty || containsDupDocNum) {
                            useNewDocNumber = true;
                            row_Transaction[TzTransactionFrnFilter.OriginalDocNum].Value = nDocNumber;

                            if (docNumberEmpty) {
                                nDocNumber = curr_NumberArray.CurrNum;
                            }
                        } else {
                            // A kept number moves the counter forward locally only when it lies
                            // within the array's range. In other modes only -1 draws CurrNum.
                            if (parent.IsLocal) {
                                useNewDocNumber = (nDocNumber >= curr_NumberArray.StartNum && nDocNumber <= curr_NumberArray.StopNum);
                            } else {
                                if (nDocNumber == -1) {
                                    useNewDocNumber = true;
                                    nDocNumber = curr_NumberArray.CurrNum;
                                }
                            }
                        }

                        // The stored number is whatever curr_NumberArray.Add returns, which may
                        // differ from nDocNumber. That is why the success path reads DocNum back
                        // from the row.
                        row_Transaction[TzTransactionFilter.DocNum].Value = curr_NumberArray.Add(nDocNumber);

                        // Non-local imports that reuse a number record a NumberUsed warning and
                        // continue.
                        if (containsDupDocNum && (!parent.IsLocal)) {
                            AddError(transactionErrors, new TzWarningItem(TzCommandError.NumberUsed, row_Transaction));
                        }
                    }
                }
            }


            // Every database write from here on belongs to the save point. balanceManager is
            // cleared first and committed only on success.
            try {
                parent.SavePoint(nameSavePoint);
                balanceManager.Clear();

                switch (coincidence_action) {
                    case TzCoincidenceAction.None:
                        // A new booking writes its postings before the transaction row, both under
                        // transactionMandantGuid.
                        error = ImportPostings(row_Transaction, transactionMandantGuid, tableImportPostings);
                        if (error != TzCommandError.None)
                            return error;

                        if (parent.IsLocal) {
                            // Local imports store new bookings with the approval flag cleared.
                            row_Transaction[TzTransactionFilter.IsSAPApproved].Value = false;
                        }

                        // A copy carries the target GUID into the insert. row_Transaction receives
                        // that GUID only after all type-specific steps have succeeded.
                        dbm.DataRow = new TzDataRow(row_Transaction, false);
                        dbm.DataRow.Guid = transactionMandantGuid;

                        error = dbm.dbInsertWithID();
                        if (error != TzCommandError.None)
                            return error;

                        switch (transactionType) {
                            // A booking on G/L or bank accounts has postings only.
                            case TzTransactionType.GlAccount:
                            case TzTransactionType.BankAccount:
                                break;
                            case TzTransactionType.Invoice:
                            case TzTransactionType.InvoiceWithAmountGross:
                                // For invoices, local imports need import rights. The transaction
                                // editor type decides which access area is checked.
                                if (parent.IsLocal) {
                                    TzTransactionEditorType transactionEditorType =
                                        (TzTransactionEditorType)row_Transaction[TzTransactionFrnFilter.TransactionEditor].IntValue;

                                    if (transactionEditorType == TzTransactionEditorType.SAP_Data) {
                                        if (!TZ_CI.Access(TzAccessArea.SAP_Data, TzAccessMethod.Import))
                                            return error = TzCommandError.AccessDenied;
                                    } else {
                                        if (!TZ_CI.Access(TzAccessArea.Invoice, TzAccessMethod.Import))
                                            return error = TzCommandError.AccessDenied;
                                    }
                                }
                                break;
                            case TzTransactionType.InvoicePayment:
                                // The last argument is true unless a stored invoice for this GUID
                                // was found during the local search.
                                error = ImportInvoiceTransaction(row_Transaction, row_Invoice, tableImportPostings, transactionMandantGuid, !processInvoice);
                                if (error != TzCommandError.None)
                                    return error;
                                break;
                            case TzTransactionType.Payment:
                                // A payment write error aborts only local imports. In other modes
                                // error is reset so that the save point still commits.
                                error = ImportPaymentTransaction(row_Transaction, transactionMandantGuid, true, tableImportPostings);
                                if (error != TzCommandError.None) {
                                    if (parent.IsLocal)
                                        return error;
                                    else
                                        error = TzCommandError.None;
                                }
                                break;
                            default:
                                return error = TzCommandError.Undefined;
                        }

                        // Callers reading row_Transaction afterwards see the GUID it was stored
                        // under.
                        row_Transaction.Guid = transactionMandantGuid;

                        break;
                    case TzCoincidenceAction.MatchID:
                        // Replacing a booking removes the duplicate's postings before the new ones
                        // are written. The order matters because both sets would otherwise exist
                        // side by side.
                        error = DeletePostings(row_duplicated_transaction, parent.isClientVerify);
                        if (error != TzCommandError.None)
                            return error;

                        error = ImportPostings(row_Transaction, transactionMandantGuid, tableImportPostings);
                        if (error != TzCommandError.None)
                            return error;

                        switch (transactionType) {
                            // A booking on G/L or bank accounts has postings only.
                            case TzTransactionType.GlAccount:
                            case TzTransactionType.BankAccount:
                                break;
                            case TzTransactionType.Invoice:
                            case TzTransactionType.InvoiceWithAmountGross:
                                // For replaced invoices, local imports need update rights instead
                                // of import rights. The area is again chosen by editor type.
                                if (parent.IsLocal) {
                                    TzTransactionEditorType transactionEditorType =
                                        (TzTransactionEditorType)row_Transaction[TzTransactionFrnFilter.TransactionEditor].IntValue;

                                    if (transactionEditorType == TzTransactionEditorType.SAP_Data) {
                                        if (!TZ_CI.Access(TzAccessArea.SAP_Data, TzAccessMethod.UpdateData))
                                            return TzCommandError.AccessDenied;
                                    } else {
                                        if (!TZ_CI.Access(TzAccessArea.Invoice, TzAccessMethod.UpdateData))
                                            return TzCommandError.AccessDenied;
                                    }
                                }
                                break;
                            case TzTransactionType.InvoicePayment:
                                error = ImportInvoiceTransaction(row_Transaction, row_Invoice, tableImportPostings, transactionMandantGuid, false);
                                if (error != TzCommandError.None)
                                    return error;
                                break;
                            case TzTransactionType.Payment:
                                error = ImportPaymentTransaction(row_Transaction, transactionMandantGuid, false, tableImportPostings);
                                if (error != TzCommandError.None) {
                                    if (parent.IsLocal)
                                        return error;
                                    else
                                        error = TzCommandError.None;
                                }
                                break;
                            default:
                                return TzCommandError.Undefined;
                        }

                        // Client verify updates the stored row in place by GUID. Every column
                        // except the GUID itself is written.
                        if (parent.isClientVerify) {
                            dbm.DataRow = row_Transaction;
                            dbm.UpdFlt = TzTransactionFilter.All ^ TzTransactionFilter.TransactionGuid;
                            dbm.Criteria.Add(TzTransactionFilter.TransactionGuid, TzSQLOperator.Equal, transactionMandantGuid, true);
                            error = dbm.dbUpdate();
                            if (error != TzCommandError.None)
                                return error;
                        } else {
                            if (row_duplicated_transaction != null) {
                                var type = (TzTransactionType)row_Transaction[TzTransactionFilter.TransactionTypeFID].IntValue;

                                // A linked invoice cannot be replaced. Being the link source gives
                                // TransactionHasLink and being the link target gives
                                // TransactionIsLinked. Local imports query the link table, while
                                // other modes use the in-memory ID sets.
                                if (type == TzTransactionType.Invoice || type == TzTransactionType.InvoiceWithAmountGross) {
                                    if (parent.IsLocal) {
                                        dbm.Table = TzTable.TransactionLink;
                                        TzDataTable table;
                                        dbm.SelFlt = TzTransactionLinkFilter.All;
                                        dbm.Criteria.BeginGroup();
                                        dbm.Criteria.Add(TzTransactionLinkFilter.LinkTransactionGuid, TzSQLOperator.Equal, row_duplicated_transaction.Guid, true);
                                        dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                                        dbm.Criteria.Add(TzTransactionLinkFilter.TransactionGuid, TzSQLOperator.Equal, row_duplicated_transaction.Guid, true);
                                        dbm.Criteria.EndGroup();
                                        error = dbm.dbSelect(out table);
                                        if (error != TzCommandError.None)
                                            return error;
                                        foreach (TzDataRow row in table.Rows) {
                                            if (row[TzTransactionLinkFilter.LinkTransactionGuid].GuidValue == row_duplicated_transaction.Guid) {
                                                error = TzCommandError.TransactionHasLink;
                                                return error;
                                            } else if (row[TzTransactionLinkFilter.TransactionGuid].GuidValue == row_duplicated_transaction.Guid) {
                                                error = TzCommandError.TransactionIsLinked;
                                                return error;
                                            }
                                        }
                                    } else {
                                        if (linkedTransactionIDs.Contains(row_duplicated_transaction.Guid)) {
                                            error = TzCommandError.TransactionIsLinked;
                                        } else if (originTransactionIDs.Contains(row_duplicated_transaction.Guid)) {
                                            error = TzCommandError.TransactionHasLink;
                                        }

                                        if (error != TzCommandError.None)
                                            return error;
                                    }
                                }

                                // The duplicate is soft deleted. Only isDeleted, creator user and
                                // modify date are written on rows with its GUID.
                                dbm.Table = TzTable.Transaction2;
                                dbm.DataRow[TzTransactionFilter.isDeleted].Value = true;
                                dbm.DataRow[TzTransactionFilter.UserFID1].Value = row_Transaction[TzTransactionFilter.UserFID1].Value;
                                dbm.DataRow[TzTransactionFilter.ModifyDate].Value = row_Transaction[TzTransactionFilter.ModifyDate].Value;
                                dbm.UpdFlt = TzFilter.EmptyFilter | TzTransactionFilter.Empty
                                    | TzTransactionFilter.isDeleted
                                    | TzTransactionFilter.UserFID1
                                    | TzTransactionFilter.ModifyDate;
                                dbm.Criteria.Add(TzTransactionFilter.TransactionGuid, TzSQLOperator.Equal, row_duplicated_transaction.Guid, true);
                                error = dbm.dbUpdate();
                                if (error != TzCommandError.None)
                                    return error;

                                // The replacement inherits the duplicate's approval flag.
                                row_Transaction[TzTransactionFilter.IsSAPApproved].Value = row_duplicated_transaction[TzTransactionFilter.IsSAPApproved].Value;

                                // Bank links and recurring postings that pointed at the old GUID
                                // are moved to the new one, so they follow the replacement.
                                if (bankLinkTransactionIDs.Contains(row_duplicated_transaction.Guid)) {
                                    dbm.Table = TzTable.BankLink;
                                    dbm.DataRow[TzBankLinkFilter.TransactionFID].Value = transactionMandantGuid;
                                    dbm.UpdFlt = TzFilter.EmptyFilter | TzBankLinkFilter.Empty | TzBankLinkFilter.TransactionFID;
                                    dbm.Criteria.Add(TzBankLinkFilter.TransactionFID, TzSQLOperator.Equal, row_duplicated_transaction.Guid, true);
                                    error = dbm.dbUpdate();
                                    if (error != TzCommandError.None)
                                        return error;
                                }

                                if (recurrentInvoiceIDs.Contains(row_duplicated_transaction.Guid)) {
                                    dbm.Table = TzTable.RecurrentPosting2;
                                    dbm.DataRow[TzRecurrentPostingFilter.TransactionFID].Value = transactionMandantGuid;
                                    dbm.UpdFlt = TzFilter.EmptyFilter | TzRecurrentPostingFilter.Empty | TzRecurrentPostingFilter.TransactionFID;
                                    dbm.Criteria.Add(TzRecurrentPostingFilter.TransactionFID, TzSQLOperator.Equal, row_duplicated_transaction.Guid, true);
                                    error = dbm.dbUpdate();
                                    if (error != TzCommandError.None)
                                        return error;
                                }
                            }

                            // The replacement is inserted under transactionMandantGuid, which on
                            // these paths is the fresh GUID. The old row therefore remains as a
                            // deleted record.
                            dbm.DataRow = new TzDataRow(row_Transaction, false);
                            dbm.DataRow.Guid = transactionMandantGuid;
                            error = dbm.dbInsertWithID();
                            if (error != TzCommandError.None)
                                return error;
                        }

                        break;
                    case TzCoincidenceAction.MatchValidatedTransaction:
                        // A validated match leaves the stored booking as it is. Only invoice
                        // payments write their invoice data, under the matched GUID.
                        switch (transactionType) {
                            case TzTransactionType.GlAccount:
                            case TzTransactionType.BankAccount:
                            case TzTransactionType.Invoice:
                            case TzTransactionType.InvoiceWithAmountGross:
                            case TzTransactionType.Payment:
                                break;
                            case TzTransactionType.InvoicePayment:
                                error = ImportInvoiceTransaction(row_Transaction, row_Invoice, tableImportPostings, transactionMandantGuid, false);
                                if (error != TzCommandError.None)
                                    return error;
                                break;
                            default:
                                return TzCommandError.Undefined;
                        }
                        break;
                }

                if (error == TzCommandError.None) {
                    // The number is read back because the number array may have altered it.
                    // Example: stored 120 with useNewDocNumber set makes CurrNum 121.
                    nDocNumber = row_Transaction[TzTransactionFilter.DocNum].IntValue;

                    if (useNewDocNumber) {
                        curr_NumberArray.CurrNum = nDocNumber + 1;
                    }

                    // Removing the ID means a later import matching the same stored transaction
                    // falls to Free_ID handling at the isMandalinkActive check.
                    if (isMandalinkActive && row_duplicated_transaction != null && mandalinkTransactionIDs.Contains(row_duplicated_transaction.Guid))
                        mandalinkTransactionIDs.Remove(row_duplicated_transaction.Guid);

                    // Maps the import GUID to the stored GUID in hashTransactions. Its result
                    // replaces error, so a failure here still rolls the save point back.
                    error = AddElement(transactionErrors, hashTransactions, transactionGuid, transactionMandantGuid);

                    bool addBookingText = false;
                    // New and replaced bookings are counted and get fresh booking texts. Validated
                    // matches get neither.
                    switch (coincidence_action) {
                        case TzCoincidenceAction.None: {
                                transactionNewCount++;
                                addBookingText = true;
                            }
                            break;
                        case TzCoincidenceAction.MatchID: {
                                transactionChangedCount++;
                                addBookingText = true;
                            }
                            break;
                    }


                    // When replaceBookingText is set, the stored postings of this transaction are
                    // loaded in posting order. Only those with DTP_TransactionType 3 or 4 that are
                    // not total postings are taken.
                    if (parent.replaceBookingText && addBookingText) {
                        dbm.Table = TzTable.Posting2;
                        dbm.SelFlt = TzFilter.EmptyFilter | TzPostingFilter.Empty
                            | TzPostingFilter.ERPPostingOrderNumber
                            | TzPostingFilter.BookingText
                            | TzPostingFilter.PreviousPostingGuid
                            | TzPostingFilter.guid
                            | TzPostingFilter.TransactionFID;
                        dbm.FrnFlt = TzFilter.EmptyFilter | TzPostingFrnFilter.Empty
                            | TzPostingFrnFilter.FID_VendorNumber
                            | TzPostingFrnFilter.FID_VendorShortName
                            | TzPostingFrnFilter.FID_VendorName
                            | TzPostingFrnFilter.FID_InvoiceNum
                            | TzPostingFrnFilter.DASH
                            | TzPostingFrnFilter.M_InvoiceCurrency
                            | TzPostingFrnFilter.SYS_TotalAmount
                            | TzPostingFrnFilter.AccountPersonRoleFID
                            | TzPostingFrnFilter.Num_PreviousPostingSort
                            | TzPostingFrnFilter.PaymentTransactionType
                            | TzPostingFrnFilter.DTP_TransactionType
                            | TzPostingFrnFilter.Scanned_DocNum;

                        dbm.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equal, transactionMandantGuid, true);
                        dbm.Criteria.Add(TzPostingFrnFilter.DTP_TransactionType, TzSQLOperator.In, new int[] { 3, 4 }, true);
                        dbm.Criteria.Add(TzPostingFrnFilter.IsTotalPosting, TzSQLOperator.Equal, false, true);

                        dbm.Order.Add(TzPostingFrnFilter.Num_PreviousPostingSort);
                        dbm.Order.Add(TzPostingFilter.ERPPostingOrderNumber);

                        DataTable table_posting = null;
                        error = dbm.dbSelect(out table_posting);
                        if (error != TzCommandError.None)
                            return error;

                        if (table_posting.Rows.Count > 0) {
                            int nPostingNumber = 0;

                            // Counts postings that have a previous posting whose GUID is not yet
                            // in the set, adding each counted posting's own GUID. Example: P1 with
                            // previous X, then P2 with previous P1, counts only P1, so
                            // nPostingNumber is 1.
                            HashSet<Guid> hashPostingGuid = new HashSet<Guid>();
                            foreach (DataRow view in table_posting.Rows) {
                                TzDataRow row_posting = new TzDataRow(view);
                                Guid guidPosting = row_posting.Guid;
                                Guid guidPrevPosting = row_posting[TzPostingFilter.PreviousPostingGuid].GuidValue;
                                if (guidPrevPosting != Guid.Empty && !hashPostingGuid.Contains(guidPrevPosting)) {
                                    nPostingNumber++;
                                    hashPostingGuid.Add(guidPosting);
                                }
                            }

                            // dtJoker is a shared scratch table. One row, never added to it, is
                            // refilled for each posting and serves as the joker value source.
                            dtJoker.Rows.Clear();
                            DataRow dataRow = dtJoker.NewRow();


                            foreach (DataRow view in table_posting.Rows) {
                                TzDataRow row_posting = new TzDataRow(view);
                                TzTransactionType transactionTypeFID = (TzTransactionType)row_posting[TzPostingFrnFilter.DTP_TransactionType].IntValue;

                                // Postings that are neither invoice payments nor payments, or
                                // whose payment type is not listed, keep ExportMandator and a null
                                // parameter type.
                                TzJokerType jokerType = TzJokerType.ExportMandator;

                                Type paramType = null;
                                if (transactionTypeFID == TzTransactionType.InvoicePayment) {
                                    // A Scanned_DocNum of -1 selects invoice texts; any other
                                    // value selects prepayment texts.
                                    int invoiceType = row_posting[TzPostingFrnFilter.Scanned_DocNum].IntValue;
                                    jokerType = invoiceType == -1 ? TzJokerType.BookText_Invoices : TzJokerType.Booktext_PrePayments;
                                    paramType = invoiceType == -1 ? typeof(TzInvoiceJokers) : typeof(TzPrePaymentJokers);
                                } else if (transactionTypeFID == TzTransactionType.Payment) {
                                    var paymentTransactionType = (TzPaymentTransactionType)row_posting[TzPostingFrnFilter.PaymentTransactionType].IntValue;
                                    if (paymentTransactionType == TzPaymentTransactionType.bank) {
                                        jokerType = TzJokerType.BookText_Payment;
                                        paramType = typeof(TzPaymentJokers);
                                    } else if (paymentTransactionType == TzPaymentTransactionType.cash) {
                                        jokerType = TzJokerType.BookText_Cash;
                                        paramType = typeof(TzESRJokers);
                                    } else if (paymentTransactionType == TzPaymentTransactionType.esr) {
                                        jokerType = TzJokerType.BookText_ESR;
                                        paramType = typeof(TzPaymentRunJokers);
                                    }
                                }

                                string oldBookingText = row_posting[TzPostingFilter.BookingText].StringTrimValue;
                                int textIndex = row_posting[TzPostingFilter.ERPPostingOrderNumber].IntValue;

                                dataRow["partyNum"] = row_posting[TzPostingFrnFilter.FID_VendorNumber].IntValue;
                                dataRow["partyShortName"] = row_posting[TzPostingFrnFilter.FID_VendorShortName].StringTrimValue;
                                dataRow["partyName"] = row_posting[TzPostingFrnFilter.FID_VendorName].StringTrimValue;
                                dataRow["invoiceNum"] = row_posting[TzPostingFrnFilter.FID_InvoiceNum].IntValue;
                                dataRow["freeInvoiceNum"] = row_posting[TzPostingFrnFilter.DASH].StringTrimValue;
                                dataRow["currencyCode"] = row_posting[TzPostingFrnFilter.M_InvoiceCurrency].StringTrimValue;
                                dataRow["totalAmount"] = row_posting[TzPostingFrnFilter.SYS_TotalAmount].DecimalValue;
                                dataRow["personRoleFID"] = row_posting[TzPostingFrnFilter.AccountPersonRoleFID].IntValue;
                                dataRow["docNum"] = row_posting[TzPostingFrnFilter.Num_PreviousPostingSort].IntValue;
                                dataRow["postingNumber"] = nPostingNumber;

                                DataTable table = null;
                                // Templates are fetched once per joker type through OnDefaultText
                                // and then cached in dictJokers for the following postings.
                                if (dictJokers.ContainsKey(jokerType)) {
                                    table = dictJokers[jokerType];
                                } else {
                                    error = OnDefaultText.GetTextByType(parent.TZ_CI, jokerType, ref table, parent.clientID);
                                    if (error != TzCommandError.None)
                                        return error;
                                    dictJokers.Add(jokerType, table);
                                }

                                string str = string.Empty;
                                // The posting with order number 1 uses template index 1 and every
                                // other posting uses index 2. Example: order number 3 selects
                                // index 2.
                                DataRow[] array = table.Select(string.Format("textIndex = {0}", textIndex == 1 ? 1 : 2));
                                if (array.Length > 0) {
                                    str = array[0]["text"].ToString();
                                }

                                // An empty template leaves the text as it is. The database is
                                // updated only when the generated text differs from the trimmed
                                // stored text.
                                if (!string.IsNullOrEmpty(str)) {
                                    string text = TzJokerManager.GetString(str, paramType, dataRow);
                                    if (text != oldBookingText) {
                                        dbm.Table = TzTable.Posting2;
                                        dbm.UpdFlt = TzFilter.EmptyFilter | TzPostingFilter.Empty
                                            | TzPostingFilter.BookingText;

                                        dbm.Criteria.Add(TzPostingFilter.guid, TzSQLOperator.Equal, row_posting.Guid, true);

                                        dbm.DataRow[TzPostingFilter.BookingText].Value = text;

                                        error = dbm.dbUpdate();
                                        if (error != TzCommandError.None)
                                            return error;
                                    }
                                }
                            }
                        }
                    }
                }
                return error;
            } finally {
                // Runs on every exit from the try block and decides commit or rollback from error
                // alone.
                if (error != TzCommandError.None) {
                    parent.RollbackPoint(nameSavePoint);
                } else {
                    parent.CommitPoint(nameSavePoint);
                    balanceManager.Commit();
                }
                // These are set even when the import failed. isLastInsert is true only for
                // bookings inserted as new.
                lastTransactionID = transactionMandantGuid;
                isLastInsert = coincidence_action == TzCoincidenceAction.None;
            }
        }
    }
}
