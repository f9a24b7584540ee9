/*
 * Sets the confirmation flag on payment runs and rebuilds their posting texts, prepares the detail
 * data of an incoming payment, and deletes payments. SetIsConfirmed loads the runs named in the
 * input together with their postings, payments and bank lines. It rewrites the posting texts from
 * text templates filled with invoice data, writes all four tables back in one import, and returns
 * the stored flags. PreparePayment validates the request, merges detail lines per invoice and day
 * through GenerateInvoiceList, and may split them by bank account. It saves a split-off part first
 * and leaves the prepared detail table in ds_in for the caller. GenerateInvoiceList and
 * SetIsConfirmed both load invoice data through SelectInvoicesForJoker, which rejects the whole
 * list when one invoice is blocked for payment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    internal partial class OnPayment : SQLTransaction
    {
        /// <summary>
        /// Flow: validate the "PaymentRun" input, load the matching runs, their postings, payments
        /// and run bank lines, and copy isConfirmed from the input onto each run. Then rebuild each
        /// posting's text, import the four tables as updates, and map the run IDs through the
        /// import's transaction table. Finally it reads back Fk1 and IsConfirmed and adds them to
        /// the output as a "PaymentRun" table whose key column is renamed paymentRunID. Any non-OK
        /// result from a step is returned at once, and later steps are skipped.
        /// </summary>
        internal static TzCommandError SetIsConfirmed(TzNetClient TZ_CI)
        {
            TzCommandError eCmdError;

            // Every input row must carry a paymentRunID Guid and an isConfirmed Boolean; if the
            // check fails, its error is returned unchanged.
            eCmdError = CheckOnInputValues(TZ_CI.ds_in, "PaymentRun", -1, new object[]
			{
                "paymentRunID",     "System.Guid",
                "isConfirmed",      "System.Boolean"
            });
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            DataTable dtPar = TZ_CI.ds_in.Tables["PaymentRun"];

            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            DataTable dtPaymentRun = null;

            dbm.Table = TzTable.DocmItemsPayment;
            dbm.SelFlt = dbm.SelFlt.All;
            // All four selects below filter on the same list, built from the input rows with
            // TableColumnToArray, so only runs named in the input and the rows that belong to them
            // are loaded.
            dbm.Criteria.Add(TzTransactionFilter.Fk1, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dtPar, TzPaymentRunFilter.Fk1)
                , true);
            // This extra condition narrows the runs only; the postings, payments and bank lines
            // below are selected by the input IDs alone.
            dbm.Criteria.Add(TzTransactionFilter.Fd0, TzSQLOperator.EQ, false
                , true);
            eCmdError = dbm.dbSelect(out dtPaymentRun);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            } 

            // lstID records the loaded run IDs in row order; after the import, each entry is
            // replaced in place by its mapped ID.
            List<System.Guid> lstID = new List<System.Guid>();
            foreach (DataRow drRun in dtPaymentRun.Rows)
            {
                lstID.Add((System.Guid)drRun["transactionID"]);
                // The run came from the input ID list, so a matching input row is looked up; if an
                // ID appears twice in the input, only the first row's flag is used.
                DataRow[] drPaymentRunUpdates = dtPar.Select(string.Format("paymentRunID = '{0}'", drRun["transactionID"].ToString()));

                drRun["isConfirmed"] = drPaymentRunUpdates[0]["isConfirmed"];
            }

            DataTable dtPostings = null;
            dbm.Table = TzTable.DocmItemsPosting;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPostingFilter.Transaction, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dtPar, TzPaymentRunFilter.Fk1)
                , true);
            eCmdError = dbm.dbSelect(out dtPostings);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            } 

            DataTable dtPayments = null;
            dbm.Table = TzTable.DocmItemPayment;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPaymentFilter.PaymentRun, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dtPar, TzPaymentRunFilter.Fk1)
                , true);
            eCmdError = dbm.dbSelect(out dtPayments);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            DataTable dtPaymentRunBanks = null;
            dbm.Table = TzTable.DocmItemPaymentRun;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPaymentRunFilter.Transaction, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dtPar, TzPaymentRunFilter.Fk1)
                , true);
            eCmdError = dbm.dbSelect(out dtPaymentRunBanks);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            // The enum type is handed to the joker manager for every text built below.
            System.Type enu = typeof(TzPaymentRunJokers);
            DataTable dtTextBlocksPayment = null;
            eCmdError = OnDefaultText.GetTextByType(TZ_CI, TzJokerType.PaymentRun, ref dtTextBlocksPayment);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }
            string strPaymentRunJokerTextMany = string.Empty;
            string strPaymentRunJokerTextSingle = string.Empty;
            // If several template rows share an index, the last one wins; if a template is
            // missing, its text stays empty.
            foreach (DataRow drTextBlocks in dtTextBlocksPayment.Rows)
            {
                if ((int)drTextBlocks["textIndex"] == (int)(TzTextBlockPaymentRun.PaymentRunText))
                {
                    strPaymentRunJokerTextMany = drTextBlocks["text"].ToString();
                }
                if ((int)drTextBlocks["textIndex"] == (int)(TzTextBlockPaymentRun.PaymentText))
                {
                    strPaymentRunJokerTextSingle = drTextBlocks["text"].ToString();
                }
            }
            foreach (DataRow drPaymentRun in dtPaymentRun.Rows)
            {
                List<System.Guid> lstInvoice = new List<Guid>();
                // The postings of this run are taken in postingIndex order, so index 0 in the loop
                // below is the run's first posting.
                DataRow[] drPosting = dtPostings.Select(string.Format("transactionFID = '{0}'", drPaymentRun["transactionID"]),"postingIndex");

                DataTable dtInvoice = null;
                
                // Collects the distinct non-empty invoice IDs; for example, three postings naming
                // invoices A, A and B give the list [A, B].
                foreach (DataRow drPost in drPosting)
                {
                    System.Guid invoiceID = (System.Guid)drPost["invoiceFID"];
                    if (invoiceID != System.Guid.Empty)
                    {
                        if (!lstInvoice.Contains(invoiceID))
                            lstInvoice.Add(invoiceID);
                    }
                }

                // Invoice data is evaluated at the run's document date; one blocked invoice ends
                // the whole command with PaymentCannotBePaid.
                eCmdError = SelectInvoicesForJoker(TZ_CI, (System.Guid)drPaymentRun["transactionID"], lstInvoice, (DateTime)drPaymentRun["docDate"], out dtInvoice);
                if (eCmdError != TzCommandError.OK)
                {
                    return eCmdError;
                }

                dtInvoice.Columns.Add("postingNumber", typeof(int));
                dtInvoice.Columns.Add("paymentDate", typeof(System.DateTime));
                foreach (DataRow drInvoice in dtInvoice.Rows)
                {
                    // postingNumber is the count of distinct invoices in the run, the same on
                    // every row: with [A, B] each invoice row gets 2.
                    drInvoice["postingNumber"] = lstInvoice.Count;
                    drInvoice["paymentDate"] = ((DateTime)drPaymentRun["docDate"]);
                }
                for (int i = 0; i < drPosting.Length; i++)
                {
                    DataRow drPost = drPosting[i];
                    System.Guid invoiceID = (System.Guid)drPost["invoiceFID"];
                    if (invoiceID != System.Guid.Empty)
                    {
                        // A posting tied to an invoice gets the single-payment template filled
                        // from that invoice's row alone; this needs the invoice to be among the
                        // loaded rows.
                        drPost["text"] = TzJokerManager.GetString(strPaymentRunJokerTextSingle, enu, dtInvoice.Select(string.Format("invoiceID = '{0}'", invoiceID))[0]);
                    }
                    else
                    {
                        // A posting without an invoice gets the many-invoice template when it is
                        // first by postingIndex; later ones get the single template, both filled
                        // from the whole invoice table.
                        if (i == 0)
                        {
                            drPost["text"] = TzJokerManager.GetString(strPaymentRunJokerTextMany, enu, dtInvoice);
                        }
                        else
                        {
                            drPost["text"] = TzJokerManager.GetString(strPaymentRunJokerTextSingle, enu, dtInvoice);
                        }
                    }
                }
            }

            DataSet dsImp = new DataSet();
            // A DataTable can belong to only one DataSet, so this needs the selected tables to be
            // outside any other DataSet.
            dsImp.Tables.Add(dtPaymentRun);
            dsImp.Tables.Add(dtPostings);
            dsImp.Tables.Add(dtPayments);
            dsImp.Tables.Add(dtPaymentRunBanks);

            TzDataManager in_ImportManager = new TzDataManager(TZ_CI, true);

            // The four edited tables go to the database in one update import rooted at the
            // payment-run table.
            eCmdError = in_ImportManager.Import((TzImportKind)(TzImportType.Update | TzImportType.BatchFlushing)
                                    , TzFilter.EmptyFilter | TzTable.DocmItemsPayment, dsImp, false);


            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            // The import's transaction manager maps each loaded run ID to the ID it holds after
            // the import; every entry in lstID must be present in that map.
            TzTransactionManager tm = (TzTransactionManager)in_ImportManager.GetManager(TzTable.DocmItemsPayment);
            for (int i = 0; i < lstID.Count; i++)
            {
                lstID[i] = (System.Guid)tm.hashTransactions[lstID[i]];
            }
            
            TzDataTable dtConfirmedRuns = null;
            dbm.Table = TzTable.DocmItemsPayment;
            // Only the key and the confirmation flag are read back, because the output reports
            // nothing else.
            dbm.SelFlt = dbm.SelFlt.Empty | TzTransactionFilter.Fk1 | TzTransactionFilter.IsConfirmed;
            dbm.Criteria.Add(TzTransactionFilter.Fk1, TzSQLOperator.IN, lstID
                , true);
            eCmdError = dbm.dbSelect(out dtConfirmedRuns);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            } 

            // The output takes the name and key column of the input table, so a caller reads
            // results under the same names it sent.
            DataTable dtImport = dtConfirmedRuns.Export(TzFilter.EmptyFilter | TzTransactionFilter.Fk1 | TzTransactionFilter.IsConfirmed);
            dtImport.TableName = "PaymentRun";
            dtImport.Columns["transactionID"].ColumnName = "paymentRunID";
            TZ_CI.AddOutTable(dtImport);
            return TzCommandError.OK;
        }

        /// <summary>
        /// The payment rows are deleted first, then the payment-run rows with the same key; the
        /// second delete runs only if the first returned OK.
        /// </summary>
        internal static TzCommandError DeletePaymentByID(TzNetClient TZ_CI, System.Guid guidPaymentID, bool deletePhysically)
        {
            TzCommandError eCmdError = TzCommandError.OK;

            TzDBManager dbm;
            // Rows are only removed when deletePhysically is set. Otherwise nothing changes and OK
            // is returned.
            if (deletePhysically)
            {
                dbm = new TzDBManager(TZ_CI, TzTable.DocmItemPayment);
                dbm.Criteria.Add(TzPaymentFilter.Pk0, TzSQLOperator.EQ, guidPaymentID);
                eCmdError = dbm.dbDelete();
                if (eCmdError != TzCommandError.OK)
                {
                    return eCmdError;
                } 

                dbm.Table = TzTable.DocmItemPaymentRun;
                dbm.Criteria.Add(TzPaymentRunFilter.Pk0, TzSQLOperator.EQ, guidPaymentID);
                eCmdError = dbm.dbDelete();
                // The result of the second delete is the method's result.
                return eCmdError;
            }
            return eCmdError;
        }

        /// <summary>
        /// Returns the prepared detail lines as a "PaymentDetail" table in ds_in, with the key
        /// column renamed invoiceID. For posting types, the bank account comes from the first
        /// prepared row, and the value date comes from the input or from the split. For Clearing,
        /// the out values keep their defaults of -1 and DateTime.Now.
        /// </summary>
        private static TzCommandError PreparePayment(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI, out int retBankAccountFID, out DateTime dateValueDate)
        {
            retBankAccountFID = -1;
            dateValueDate = DateTime.Now;
            int iBankAccountFid;

            // Exactly one "Payment" row is required, and its five ID fields are checked for type
            // before any of them is read.
            TzCommandError eCmdError = CheckInputValues(ds_in, "Payment", 1, new TzParameter[]
			{
                new TzParameter("paymentID", typeof(System.Guid)),
                new TzParameter("accountFID", typeof(int)),
                new TzParameter("personRoleFID", typeof(int)),
                new TzParameter("partyFID", typeof(int)),
                new TzParameter("paymentTransactionTypeFID", typeof(int)),
            });
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            eCmdError = CheckInputValues(ds_in, "PaymentDetail", -1, new TzParameter[]
			{
                new TzParameter("invoiceFID", typeof(System.Guid)),
                new TzParameter("text"		, typeof(string), 255),
                new TzParameter("paymentRate", typeof(decimal)),
                new TzParameter("toPayKC", typeof(decimal)),
                new TzParameter("toPay", typeof(decimal)),
                new TzParameter("writeOff", typeof(decimal)),
                new TzParameter("discount", typeof(decimal)),
			});
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            DataTable dtDetail = ds_in.Tables["PaymentDetail"];

            if (dtDetail.Rows.Count == 0)
            {
                // A payment without detail lines is rejected before anything is generated or
                // saved.
                return TzCommandError.PaymentMissingDetails; 
            }

            TzPaymentTransactionType paymentType = (TzPaymentTransactionType)(int)ds_in.Tables["Payment"].Rows[0]["paymentTransactionTypeFID"];
            // A null paymentID becomes Guid.Empty; it is passed on to the invoice select as the
            // other operation's ID.
            System.Guid paymentID = ds_in.Tables["Payment"].Rows[0].IsNull("paymentID")?  System.Guid.Empty : (System.Guid)ds_in.Tables["Payment"].Rows[0]["paymentID"];
            TzPersonRole iPersonRole = (TzPersonRole)(int)ds_in.Tables["Payment"].Rows[0]["personRoleFID"];

            // The detail table is taken out of ds_in so that the rebuilt table can be added later
            // under the same name; a DataSet rejects two tables with the same name.
            ds_in.Tables.Remove(dtDetail);
            DateTime payDate = ((DateTime)ds_in.Tables["Transaction"].Rows[0]["docDate"]).Date;

            // The empty "NotGenerate" table marks ds_in as already merged, so a later pass over
            // the same dataset, such as through the SavePayment call below, uses the details as
            // they stand.
            if (!ds_in.Tables.Contains("NotGenerate"))
            {
                eCmdError = GenerateInvoiceList(TZ_CI, paymentID, payDate, ref dtDetail);
                if (eCmdError != TzCommandError.OK)
                {
                    return eCmdError;
                }
                ds_in.Tables.Add(new DataTable("NotGenerate"));
            }

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            DataTable dtTable = null;

            switch (paymentType)
            {
                case TzPaymentTransactionType.PostingIn:
                case TzPaymentTransactionType.PostingOut:
                    int iBankFID = -1;
                    eCmdError = CheckOnInputValues(ds_in, "PaymentRun", 1, new object[]
					{
                        "bankAccountFID",   "System.Int32"
                    });
                    if (eCmdError != TzCommandError.OK)
                    {
                        return eCmdError;
                    }

                    // The value date starts as the full document date; PostingOut replaces it with
                    // the valueDate it requires, and PostingIn replaces it after the split.
                    dateValueDate = (DateTime)ds_in.Tables["Transaction"].Rows[0]["docDate"];
                    if (paymentType == TzPaymentTransactionType.PostingOut)
                    {
                        eCmdError = CheckOnInputValues(ds_in, "PaymentRun", 1, new object[]
                        {
                            "valueDate",    "System.DateTime"
                        });
                        if (eCmdError != TzCommandError.OK)
                        {
                            return eCmdError;
                        }
                        dateValueDate = (DateTime)ds_in.Tables["PaymentRun"].Rows[0]["valueDate"];
                    }

                    iBankFID = (int)ds_in.Tables["PaymentRun"].Rows[0]["bankAccountFID"];

                    // dtTable starts as an empty copy of the detail schema and is filled by the
                    // split.
                    dtTable = dtDetail.Clone();
                    if (dtDetail.Rows.Count == 0)
                    {
                        // The merged list can be empty, because invoices missing from the invoice
                        // select drop out; this is reported as missing payments.
                        return TzCommandError.PaymentMissingPayments;
                    }

                    // After the split, dtTable holds the rows this call returns and the rows left
                    // in dtDetail are saved below as a payment of their own.
                    SeparateInvoiceList(iBankFID, ref dtTable, ref dtDetail, out iBankAccountFid, out payDate);

                    if (paymentType == TzPaymentTransactionType.PostingIn)
                    {
                        dateValueDate = payDate;
                    }

                    // The leftover rows are saved under the column name invoiceFID, the reverse of
                    // the rename applied to the returned table at the end.
                    if (dtDetail.Rows.Count > 0)
                    {
                        dtDetail.TableName = "PaymentDetail";
                        if (dtDetail.Columns.Contains("invoiceID"))
                        {
                            dtDetail.Columns["invoiceID"].ColumnName = "invoiceFID";
                        }
                        ds_in.Tables.Add(dtDetail);

                        eCmdError = SavePayment(ds_in, ds_out, TZ_CI);

                        if (eCmdError != TzCommandError.OK)
                        {
                            return eCmdError;
                        }
                        //Increment the posting number
                        DataTable dt = ds_in.Tables["Transaction"];
                        // Clearing the transaction ID and incrementing docNum makes the next save
                        // a new document: if the leftover payment was saved as number 17, the
                        // returned part goes on as number 18.
                        dt.Rows[0]["transactionID"] = System.Guid.Empty;
                        int docNum = (int)dt.Rows[0]["docNum"];
                        docNum++;
                        dt.Rows[0]["docNum"] = docNum;
                    }
                    // RecognizeAccount takes the flag as a bool; a missing column defaults to
                    // false so that the read below has a value.
                    if (!ds_in.Tables["Transaction"].Columns.Contains("isConfirmed"))
                    {
                        ds_in.Tables["Transaction"].Columns.Add("isConfirmed", typeof(bool));
                        ds_in.Tables["Transaction"].Rows[0]["isConfirmed"] = false;
                    }
                    // The bank account is read from the first prepared row; DataTable column
                    // lookup ignores case when no exact match exists, so this finds
                    // bankAccountFID.
                    retBankAccountFID = (int)dtTable.Rows[0]["bankaccountFID"];
                    DataTable dtImatieneOut = ds_in.Tables["Payment"];
                    eCmdError = RecognizeAccount(TZ_CI, ref dtImatieneOut, ref dtTable,
                                             (bool)ds_in.Tables["Transaction"].Rows[0]["isConfirmed"], retBankAccountFID, iPersonRole);

                    if (eCmdError != TzCommandError.OK)
                    {
                        return eCmdError;
                    }

                    break;
                case TzPaymentTransactionType.Clearing:
                    // Clearing needs a partner (-1 means none) and uses the whole merged list,
                    // with no bank split.
                    if ((int)ds_in.Tables["Payment"].Rows[0]["partyFID"] == -1)
                    {
                        return TzCommandError.PaymentWithoutPartner;
                    }
                    dtTable = dtDetail;
                    break;
                default:
                    return TzCommandError.PaymentInvalidTransactionType;
            }

            dtTable.TableName = "PaymentDetail";
            if (dtTable.Columns.Contains("invoiceFID"))
            {
                // The returned table uses the invoice key name invoiceID, matching the invoice
                // rows it was built from.
                dtTable.Columns["invoiceFID"].ColumnName = "invoiceID";
            }
            ds_in.Tables.Add(dtTable);

            return TzCommandError.OK;
        }

        /// <summary>
        /// Merges the payment details per invoice and payment day, completes them with the
        /// invoice data and orders them by payment date, latest first.
        /// </summary>
        private static TzCommandError GenerateInvoiceList(TzNetClient TZ_CI,
            System.Guid paymentID,
            DateTime paymentDate,
            ref DataTable dtDetail)
        {
            TzCommandError eCmdError = TzCommandError.SQLError;
            //resort before the import
            Hashtable htInvoices = new Hashtable();
            bool dateIsInput = true;

            // paymentDate is filled with the run's date when the caller did not send the
            // column at all, or left it empty on a line. Other supplied values are kept per line.
            if (!dtDetail.Columns.Contains("paymentDate"))
            {
                dtDetail.Columns.Add("paymentDate", typeof(DateTime));
                dateIsInput = false;
            }

            List<System.Guid> invoicesIdList = new List<System.Guid>();

            foreach (DataRow dr in dtDetail.Rows)
            {
                if (!dateIsInput || dr.IsNull("paymentDate"))
                {
                    dr["paymentDate"] = paymentDate;
                }
                // Lines of the same invoice on the same calendar day are summed into the first
                // such row. For example, toPay 100 and 50 on one day give 150, and a line on the
                // next day stays separate. The later line's text and paymentRate are dropped, and
                // all four amounts must be non-null.
                if (!invoicesIdList.Contains((System.Guid)dr["invoiceFID"]))
                {
                    List<DataRow> drList = new List<DataRow>();
                    drList.Add(dr);
                    invoicesIdList.Add((System.Guid)dr["invoiceFID"]);
                    htInvoices.Add(((System.Guid)dr["invoiceFID"]), drList);
                }
                else
                {
                    List<DataRow> drList = (List<DataRow>)htInvoices[(System.Guid)dr["invoiceFID"]];
                    bool found = false;
                    foreach (DataRow dr2 in drList)
                    {
                        if (((DateTime)dr["paymentDate"]).Date == ((DateTime)dr2["paymentDate"]).Date)
                        {
                            dr2["discount"] = (decimal)dr2["discount"] + (decimal)dr["discount"];
                            dr2["writeOff"] = (decimal)dr2["writeOff"] + (decimal)dr["writeOff"];
                            dr2["toPay"] = (decimal)dr2["toPay"] + (decimal)dr["toPay"];
                            dr2["toPayKC"] = (decimal)dr2["toPayKC"] + (decimal)dr["toPayKC"];

                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        drList.Add(dr);
                    }

                }
            }
            
            DataTable dtInvoices = null;
            // The invoices are read as of the run's payment date; one blocked invoice makes the
            // whole generation fail.
            eCmdError = SelectInvoicesForJoker(TZ_CI, paymentID, invoicesIdList, paymentDate, out dtInvoices);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            }

            dtInvoices.Columns.Add("toPayKC", typeof(decimal));
            dtInvoices.Columns.Add("toPay", typeof(decimal));
            dtInvoices.Columns.Add("discount", typeof(decimal));
            dtInvoices.Columns.Add("writeOff", typeof(decimal));
            dtInvoices.Columns.Add("paymentRate", typeof(decimal));
            dtInvoices.Columns.Add("postingNumber", typeof(int));
            dtInvoices.Columns.Add("paymentDate", typeof(System.DateTime));

            // The result takes the invoice schema plus the payment columns added above, so detail
            // columns outside that schema are lost; bankAccountFID is copied only when the details
            // have it.
            dtDetail = dtInvoices.Clone();


            // Every output row gets the number of invoices found: with 3 invoices, each row gets
            // postingNumber 3.
            int iPostingNumber = dtInvoices.Rows.Count;


            // The loop covers the loaded invoices only, so detail lines whose invoice was not
            // returned drop out without an error.
            foreach (DataRow dr in dtInvoices.Rows)
            {
                List<DataRow> drList = (List<DataRow>)htInvoices[(System.Guid)dr["invoiceID"]];
                // The same invoice row is overwritten with each day's values and copied with
                // ImportRow each time, which gives one output row per invoice and payment day.
                foreach (DataRow drInvoice in drList)
                {
                    //When the detail has no paymentRate or it is 0, the invoice exchange rate is taken
                    if (Convert.IsDBNull(drInvoice["paymentRate"]) || (decimal)drInvoice["paymentRate"] == 0)
                    {
                        drInvoice["paymentRate"] = dr["exchangeRate"];
                    }
                    dr["discount"] = (decimal)drInvoice["discount"];
                    dr["writeOff"] = (decimal)drInvoice["writeOff"];
                    dr["toPay"] = (decimal)drInvoice["toPay"];
                    dr["toPayKC"] = (decimal)drInvoice["toPayKC"];
                    dr["text"] = drInvoice["text"];
                    dr["paymentRate"] = drInvoice["paymentRate"];
                    dr["paymentDate"] = drInvoice["paymentDate"];
                    if (drInvoice.Table.Columns.Contains("bankAccountFID"))
                    {
                        dr["bankAccountFID"] = drInvoice["bankAccountFID"];
                    }
                    dr["postingNumber"] = iPostingNumber;
                    dtDetail.ImportRow(dr);
                }
            }

            DataTable dtDetailOrdered = dtDetail.Clone();
            // Select returns a sorted array but leaves the table's own row order unchanged, so the
            // rows are copied into a fresh clone in sorted order.
            DataRow[] drInvo = dtDetail.Select("", "paymentDate DESC");
            foreach (DataRow dr in drInvo)
            {
                dtDetailOrdered.ImportRow(dr);
            }
            dtDetail = dtDetailOrdered;

            // eCmdError holds the OK returned by the invoice select at this point.
            return (eCmdError);
        }


        /// <summary>
        /// Loads every invoice in the list with its own columns plus the extra amount, date, rate,
        /// bank and balance fields listed below. The values are worked out for the given date,
        /// payment and the client's fiscal year.
        /// </summary>
        private static TzCommandError SelectInvoicesForJoker(TzNetClient TZ_CI, System.Guid paymentId, List<System.Guid> alInvoices, System.DateTime paymentDate, out DataTable dtInvoices)
        {
            TzCommandError eCmdError = TzCommandError.OK;
            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.DocmInvoice);

            dtInvoices = null;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty
                | TzInvoiceFrnFilter.TotalAmt | TzInvoiceFrnFilter.ExchangeRate
                | TzInvoiceFrnFilter.PaidAmt | TzInvoiceFrnFilter.PayCurFN | TzInvoiceFrnFilter.headerText
                | TzInvoiceFrnFilter.MarginDN | TzInvoiceFrnFilter.DurationDN | TzInvoiceFrnFilter.DurationFN | TzInvoiceFrnFilter.PctToDurDN | TzInvoiceFrnFilter.PctFromDurFN
                | TzInvoiceFrnFilter.OpenVAmtKC | TzInvoiceFrnFilter.ValueDate | TzInvoiceFrnFilter.PaymentMethod | TzInvoiceFrnFilter.BankAccountFID
                | TzInvoiceFrnFilter.customNotConfirmedBalance | TzInvoiceFrnFilter.customNotConfirmedBalanceFC | TzInvoiceFrnFilter.fiscalYearFID | TzInvoiceFrnFilter.payMethodCurrencyUnit;

            dbm.Criteria.Add(TzInvoiceFilter.Pk1, TzSQLOperator.IN, alInvoices
                , true);
            dbm.SetParam(TzFieldParam.InputDate, paymentDate.Date);	// For the interests / discounts
            dbm.SetParam(TzFieldParam.OtherOperationID, paymentId);
            dbm.SetParam(TzFieldParam.fiscalYearID, TZ_CI.FiscalYearID);
            eCmdError = dbm.dbSelect(out dtInvoices);
            if (eCmdError != TzCommandError.OK)
            {
                return eCmdError;
            } 

            // an invoice that is blocked for the payment cannot be paid
            TzDataRow drInvo;
            foreach (DataRow dr in dtInvoices.Rows)
            {
                // The check is all-or-nothing: one row with Fd4 true rejects the whole list, and
                // dtInvoices still holds the loaded rows.
                drInvo = new TzDataRow(dr);
                if (drInvo[TzInvoiceFilter.Fd4].BooleanValue == true)
                {
                    return TzCommandError.PaymentCannotBePaid;
                }
            }

            return TzCommandError.OK;
        }
    }
}
