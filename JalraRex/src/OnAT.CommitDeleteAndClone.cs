using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxtaVik;


namespace JalraRex
{
    /// <summary>
    /// OBBENIX - Accounting transactions
    /// </summary>
    internal partial class OnAT : TransactionCommon
    {
         // OnAT
        internal static TzCommandError bllPrepareCommitDeleteTransaction(TzNetClient TZ_CI)
        {
            TzCommandError retValue = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1,
                "dateFrom", "System.DateTime",
                "dateUntil", "System.DateTime");
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

            DataTable ds = TZ_CI.ds_in.Tables["Settings"];
            DateTime dateFrom = (DateTime)ds.Rows[0]["dateFrom"];
            DateTime dateUntil = (DateTime)ds.Rows[0]["dateUntil"];

            var clientList = TZ_CI.sqlHelper.UserClientCache.FindUserClients(TZ_CI.Login).OrderBy(x => x[TzUserClientFrnFilter.uIDSName].StringTrimValue);

            TzDataTable result = new TzDataTable(TzTable.TzSettingsDel);
            Dictionary<string, List<TzDataRow>> mandantList = new Dictionary<string, List<TzDataRow>>();
            Dictionary<Guid, TzDataRow> clientIDList = new Dictionary<Guid, TzDataRow>();
            foreach (TzDataRow clientRow in clientList)
            {
                TzDataRow tzRow = new TzDataRow(TZ_CI.sqlHelper.ClientCache[clientRow[TzUserClientFrnFilter.clientGuid].GuidValue], false);
                result.Rows.Add(tzRow);

                string mandantName = tzRow[TzClientFrnFilter.mandantName].StringTrimValue;
                List<TzDataRow> clientEntryList;

                if ( mandantList.ContainsKey( mandantName ) )
                {
                    clientEntryList = mandantList[mandantName];
                }
                else
                {
                    clientEntryList = new List<TzDataRow>();
                    mandantList.Add(mandantName, clientEntryList);
                }

                clientEntryList.Add(tzRow);
                clientIDList.Add(tzRow[TzClientFilter.clientGuid].GuidValue, tzRow);

            }


            foreach(string mandantName in mandantList.Keys )
            {
                List<TzDataRow> clientEntryList = mandantList[mandantName];
                int[] clientFIDList = clientEntryList.Select( c => c.ID ).ToArray();

                retValue = TZ_CI.sqlHelper.InitSQL(null, mandantName, true, true, false, false, true, null, true, false);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }

                TzDBManager dbm = TZ_CI.sqlHelper.DBM;

                dbm.Table = TzTable.TzTransaction;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzTransactionFrnFilter.Client;
                dbm.CountFlt = dbm.CountFlt.Empty | TzTransactionFilter.Id;

                if (clientFIDList.Length == 1)
                {
                    dbm.Criteria.Add(TzTransactionFrnFilter.Client, TzSQLOperator.Equal, clientFIDList, true);
                }
                else
                {
                    dbm.Criteria.Add(TzTransactionFrnFilter.Client, TzSQLOperator.In, clientFIDList, true);
                }

                dbm.Criteria.Add(TzTransactionFilter.DeletedFlag, TzSQLOperator.Equal, true, true);
                dbm.Criteria.Add(TzTransactionFilter.Date, TzSQLOperator.GreaterEqual, dateFrom, true);
                dbm.Criteria.Add(TzTransactionFilter.Date, TzSQLOperator.LessEqual, dateUntil, true);
                dbm.GrpFlt = dbm.GrpFlt.Empty | TzTransactionFrnFilter.Client;

                DataTable resultTable = null;

                retValue = dbm.dbSelect(out resultTable);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }

                foreach (DataRow dr in resultTable.Rows)
                {
                    clientEntryList.Find(c => c.ID == (int)dr["clientFID"] )[TzClientFrnFilter.countDeletedTransactions].Value = (int)dr["transactionID"];
                }
            }

            DataTable retTable = result.Export(TzFilter.EmptyFilter | TzClientFilter.id | TzClientFilter.mandantID | TzClientFilter.uIDDSN | TzClientFilter.clientGuid | TzClientFrnFilter.mandantName | TzClientFrnFilter.countDeletedTransactions);

            retTable.Columns["countDeletedTransactions"].ColumnName = "count";
            retTable.Columns.Remove("clientID");

            TZ_CI.AddOutTable(retTable);
            return TzCommandError.TzOK;
        }
        internal static TzCommandError bllCommitDeleteTransaction(TzNetClient TZ_CI)
        {
            TzCommandError retValue = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", -1,
                "dateFrom", "System.DateTime",
                "dateUntil", "System.DateTime",
                "clientGUID", "System.Guid");
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }


            TzErrorProtocol errorProtocol = new TzErrorProtocol(TzTable.TzTransaction) ;

            foreach (DataRow dr in TZ_CI.ds_in.Tables["Settings"].Rows)
            {
                DateTime dateFrom = (DateTime)dr["dateFrom"];
                DateTime dateUntil = (DateTime)dr["dateUntil"];

                Guid clientGUID = (Guid)dr["clientGUID"];
                TzDataRow clientData = TZ_CI.sqlHelper.ClientCache.FindClient(clientGUID);
                if (clientData == null)
                {
                    return TzCommandError.TzClientNotFound;
                }

                retValue = TZ_CI.sqlHelper.InitSQL(null, clientData[TzClientFrnFilter.mandantName].StringTrimValue, true, true, false, false, true, null, true, false);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }

                retValue = CommitDeleted(TZ_CI, dateFrom, dateUntil, clientData.ID, errorProtocol);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }
            }


            if (errorProtocol.Count > 0)
            {
                TZ_CI.AddOutTable( errorProtocol.ToDataTable());
                return TzCommandError.TzErrorWithErrorProtocol;
            }
            return TzCommandError.TzOK;
        }





        internal static TzCommandError CommitDeleted( TzNetClient TZ_CI, DateTime dateFrom, DateTime dateUntil, int clientFID, TzErrorProtocol errProtocol )
        {
            TzCommandError retValue = TzCommandError.TzOK;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            dbm.Table = TzTable.TzTransaction;
            dbm.SelFlt = dbm.SelFlt.All;

            if (clientFID != -1 )
            {
                dbm.Criteria.Add(TzTransactionFrnFilter.Client, TzSQLOperator.Equal, clientFID, true);
            }

            TzDataTable tableT = null;
            dbm.Criteria.Add(TzTransactionFilter.Date, TzSQLOperator.GreaterEqual, dateFrom, true);
            dbm.Criteria.Add(TzTransactionFilter.Date, TzSQLOperator.LessEqual, dateUntil, true);
            dbm.Criteria.Add(TzTransactionFilter.DeletedFlag, TzSQLOperator.Equal, true, true);

            dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
            
            dbm.Criteria.BeginGroup();
            dbm.Criteria.Add(TzTransactionFilter.Type, TzSQLOperator.NotEqual, (int)TzTransactionType.Warehouse, true);
            
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            
            dbm.Criteria.BeginGroup();
            dbm.Criteria.Add(TzTransactionFilter.Type, TzSQLOperator.Equal, (int)TzTransactionType.Warehouse, true);
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
            
            dbm.Criteria.Add(TzTransactionFrnFilter.Payment, TzSQLOperator.Equal, System.DBNull.Value, true);
            
            dbm.Criteria.EndGroup();

            dbm.Criteria.EndGroup();

            retValue = dbm.dbSelect(out tableT);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

             foreach (TzDataRow tzRow in tableT.Rows)
             {
                 retValue = DeleteTransactionByID(TZ_CI, clientFID, tzRow.Guid, true );
                 if (retValue != TzCommandError.TzOK)
                 {
                     errProtocol.Add(new TzErrorItem(retValue, tzRow));
                     continue;
                 }

                 if ( tzRow[TzTransactionFilter.Type].IntValue == (int)TzTransactionType.Payment )
                 {
                     retValue = OnPayment.DeletePaymentByID(TZ_CI, tzRow.Guid, true);
                     if (retValue != TzCommandError.TzOK)
                     {
                         errProtocol.Add(new TzErrorItem(retValue, tzRow));
                     }
                 }
             }

            dbm.Table = TzTable.TzInvoice;
            dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.InvoiceID | TzInvoiceFilter.Active | TzInvoiceFilter.AccessArea | TzInvoiceFilter.Id | TzInvoiceFilter.DeletedFlag;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.Report | TzInvoiceFrnFilter.Products | TzInvoiceFrnFilter.Customer | TzInvoiceFrnFilter.Contact;


            if (clientFID != -1)
            {
                dbm.Criteria.Add(TzInvoiceFilter.Client, TzSQLOperator.Equal, clientFID, true);
            }

            TzDataTable tableI = null;
            dbm.Criteria.Add(TzInvoiceFilter.Date, TzSQLOperator.GreaterEqual, dateFrom, true);
            dbm.Criteria.Add(TzInvoiceFilter.Date, TzSQLOperator.LessEqual, dateUntil, true);
            dbm.Criteria.Add(TzInvoiceFilter.DeletedFlag, TzSQLOperator.Equal, true, true);
            
            retValue = dbm.dbSelect(out tableI);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

            foreach (TzDataRow tzRow in tableI.Rows)
            {
                if ( tzRow[TzInvoiceFrnFilter.Report].BooleanValue )
                {
                    errProtocol.Add(new TzErrorItem(TzCommandError.TzInvoiceDunningHasReport, tzRow));
                    continue;
                }


                retValue = OnInvoice.DeleteInvoiceByID( TZ_CI, clientFID, tzRow.Guid, true);

                if (retValue != TzCommandError.TzOK)
                {
                    errProtocol.Add(new TzErrorItem(retValue, tzRow));
                        continue;
                }
            }

            return TzCommandError.TzOK;
        }



        /// <summary>
        /// Clone a transaction
        /// </summary>
        /// <param name="TZ_CI">Context</param>
        internal static TzCommandError bllCloneTransaction(TzNetClient TZ_CI)
        {
            TzCommandError retValue = TzCommandError.TzOK;
            retValue = TzDataManager.CheckInputValues(TZ_CI,
                TzTable.TzTransaction, 1,
                 TzFilter.EmptyFilter | TzTransactionFilter.Id | TzTransactionFilter.Type);

            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

            TzDataRow orgTransaction = new TzDataTable(TzTable.TzTransaction, TZ_CI.ds_in).Rows[0];

            Guid tempGuid = orgTransaction.Guid;
            Guid newGuid = System.Guid.NewGuid();

            TzTransactionType transType = (TzTransactionType)orgTransaction[TzTransactionFilter.Type].IntValue;
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            dbm.Table = TzTable.TzTransaction;
            dbm.SelFlt = dbm.SelFlt.Empty | TzTransactionFilter.Id | TzTransactionFilter.Type;
            dbm.Criteria.Add(TzTransactionFilter.Id, TzSQLOperator.Equal, tempGuid);
            dbm.Criteria.Add(TzTransactionFrnFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID);
            TzDataTable TZ_transTable = null;
            retValue = dbm.dbSelect(out TZ_transTable);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

            DataSet netDataSet = TZ_CI.ds_out;

            if (TZ_transTable.Rows.Count > 0)
            {
                orgTransaction = new TzDataRow(TZ_transTable.Rows[0], false);
                transType = (TzTransactionType)orgTransaction[TzTransactionFilter.Type].IntValue;
            }

            if (transType != TzTransactionType.Offer &&
                transType != TzTransactionType.Invoice &&
                transType != TzTransactionType.Warehouse)
            {
                return TzCommandError.TzTransactionTypeWrong;
            }

            DateTime dateFrom = DateTime.Now, dateUntil = DateTime.Now;
            retValue = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            if (transType == TzTransactionType.Warehouse)
            {
                dbm.Table = TzTable.TzInvoice;
                dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.Id | TzInvoiceFilter.AccessArea;
                dbm.Criteria.Add(TzInvoiceFilter.Id, TzSQLOperator.Equal, tempGuid);
                dbm.Criteria.Add(TzInvoiceFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID);
                TzDataTable TZ_invoiceTable = null;
                retValue = dbm.dbSelect(out TZ_invoiceTable);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }

                if (TZ_invoiceTable.Rows.Count == 0)
                {
                    return TzCommandError.TzDBInvoiceRecordNotFound;
                }

                TzAccessArea areaClone = ( TzAccessArea ) TZ_invoiceTable.Rows[0][TzInvoiceFilter.AccessArea].IntValue == TzAccessArea.TzAccArea_De_Invoice ? TzAccessArea.TzAccArea_De_Invoice_Clone : TzAccessArea.TzAccArea_De_Offer_Clone;
                if ( !TZ_CI.Access( areaClone ,TzAccessMethod.CreateOrDelete) )
                {
                    return TzCommandError.TzNoAccessRights;
                }

                TzDataRow invoiceData = TZ_invoiceTable.Rows[0];
                retValue = OnInvoice.GetInvoice(TZ_CI, invoiceData, true);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }
                invoiceData = new TzDataTable(TzTable.TzInvoice, netDataSet).Rows[0];
                invoiceData.Guid = newGuid;

                DateTime prevDateFrom = invoiceData[TzInvoiceFilter.Date].DateValue;
                DateTime prevDateUntil = invoiceData[TzInvoiceFilter.DateUntil].DateValue;
                DateTime currentDate = DateTime.Now;
                if (currentDate > dateUntil)
                {
                    currentDate = dateUntil;
                }
                else if (currentDate < dateFrom)
                {
                    currentDate = dateFrom;
                }
                invoiceData[TzInvoiceFilter.Date].Value = currentDate;
                invoiceData[TzInvoiceFilter.DateUntil].Value = invoiceData[TzInvoiceFilter.Date].DateValue.Add((prevDateUntil - prevDateFrom));
                invoiceData[TzInvoiceFilter.Creator].Value = TZ_CI.UserID;
                invoiceData[TzInvoiceFilter.CreationTime].Value = System.DateTime.Now;
                invoiceData[TzInvoiceFrnFilter.Report].Value = false;
                invoiceData[TzInvoiceFrnFilter.Dunnings].Value = false;
                invoiceData[TzInvoiceFilter.ChangedBy].Value = TZ_CI.UserID;
                invoiceData[TzInvoiceFilter.Template].Value = false;
                invoiceData[TzInvoiceFrnFilter.State].Value = 0;
                invoiceData[TzInvoiceFrnFilter.DunningState].Value = false;

                DataTable invoiceTable = netDataSet.Tables[invoiceData.TableName];
                invoiceTable.Clear();
                invoiceData.ExportToDataRow(invoiceTable);
            }
            else
            {
                if ( !TZ_CI.Access( TzAccessArea.TzAccArea_De_Trans_Clone, TzAccessMethod.CreateOrDelete) )
                {
                    return TzCommandError.TzNoAccessRights;
                }

                retValue = GetTransaction(TZ_CI, orgTransaction);
                if (retValue != TzCommandError.TzOK)
                {
                    return retValue;
                }
                if (netDataSet.Tables.Contains("TransactionLink"))
                {
                    netDataSet.Tables.Remove("TransactionLink");
                }
            }

            DataTable transactionTable = netDataSet.Tables[orgTransaction.TableName];
            if (transactionTable != null && transactionTable.Rows.Count > 0)
            {
                orgTransaction = new TzDataRow(transactionTable.Rows[0]);
                orgTransaction.Guid = newGuid;
                DateTime date = System.DateTime.Now;
                if (date > dateUntil)
                {
                    date = dateUntil;
                }
                else if (date < dateFrom)
                {
                    date = dateFrom;
                }
                orgTransaction[TzTransactionFilter.Priority].Value = 0;
                orgTransaction[TzTransactionFilter.Date].Value = date;
                orgTransaction[TzTransactionFilter.Creator].Value = TZ_CI.UserID;
                orgTransaction[TzTransactionFilter.Year].Value = TZ_CI.FiscalYearID;
                orgTransaction[TzTransactionFilter.CreationTime].Value = System.DateTime.Now;
                orgTransaction[TzTransactionFilter.ChangedTime].Value = System.DateTime.Now;
                orgTransaction[TzTransactionFilter.DeletedFlag].Value = false;
                orgTransaction[TzTransactionFilter.Emitted].Value = false;
                orgTransaction[TzTransactionFrnFilter.Report].Value = false;

                transactionTable.Clear();
                orgTransaction.ExportToDataRow(transactionTable);

                TzDataTable posting = new TzDataTable(TzTable.TzPosting, netDataSet);
                DataTable pp = netDataSet.Tables[posting.TableName];
                pp.Clear();
                foreach (TzDataRow item in posting.Rows)
                {
                    item[TzPostingFilter.Transaction].Value = newGuid;
                    item[TzPostingFilter.LockFlag].Value = false;
                    if (transType == TzTransactionType.Warehouse)
                    {
                        item[TzPostingFilter.Invoice].Value = newGuid;
                    }
                    item.ExportToDataRow(pp);
                }
                return AnalizeDefNumRange(TZ_CI);
            }
            return retValue;
        }





        internal static TzCommandError bllGetMoneyInfo(TzNetClient TZ_CI)
        {
            TzCommandError retValue = TzCommandError.TzGeneralError;
            DataSet TZ_inDataSet = TZ_CI.ds_in;
            DataSet TZ_outDataSet = TZ_CI.ds_out;
            TzDBManager sqlHelper = new TzDBManager(TZ_CI, false);
            DataTable accListTable = null;
            retValue = OnAT.GetAccountTable(TZ_CI, TzTransactionType.None, null, true, true, null, ref accListTable, -1);

            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            if (accListTable == null)
            {
                return TzCommandError.TzGeneralError;
            }

            //Correct Table Name
            accListTable.TableName = "MoneyAccount";
            DateTime fyStart = System.DateTime.Now;
            DateTime fyEnd = System.DateTime.Now;

            retValue = SQLTransaction.GetDates(TZ_CI, ref fyStart, ref fyEnd);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

            DataTable resultTable = new DataTable("Period");
            resultTable.Columns.Add("periodID", typeof(int));
            resultTable.Columns.Add("name", typeof(string));
            resultTable.Columns.Add("dateFrom", typeof(System.DateTime));
            resultTable.Columns.Add("dateUntil", typeof(System.DateTime));

            int period = 1;
            DataRow dr = resultTable.NewRow();
            dr["periodID"] = period;
            dr["name"] = "FiscalYear";
            dr["dateFrom"] = fyStart;
            dr["dateUntil"] = fyEnd;
            resultTable.Rows.Add(dr);
            while (fyEnd.CompareTo(fyStart) >= 0)
            {
                period++;
                dr = resultTable.NewRow();
                dr["periodID"] = period;
                dr["name"] = fyStart.ToString("y");
                dr["dateFrom"] = fyStart.Date;
                fyStart = fyStart.AddDays(-fyStart.Day + 1).AddMonths(1);
                dr["dateUntil"] = fyStart.AddDays(-1);
                resultTable.Rows.Add(dr);
            }

            resultTable.Rows[resultTable.Rows.Count - 1]["dateUntil"] = fyEnd;

            TZ_CI.AddOutTable(accListTable);
            TZ_CI.AddOutTable(resultTable);
            return TzCommandError.TzOK;
        }

        internal static TzCommandError bllOnGetTemplate(TzNetClient TZ_CI)
        {
            TzCommandError retValue = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Template", 1, "templateID", "System.Guid");
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            string table = TzTableProvider.Instance.GetTableName(TzTable.TzTemplate);
            DataTable dt = TZ_CI.ds_in.Tables[table];
            TzDataRow dr = new TzDataRow(dt.Rows[0]);
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.TzTemplate;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzTemplateFilter.ID, TzSQLOperator.Equal, dr.PKey.GuidValue);
            dbm.Criteria.Add(TzTemplateFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            retValue = dbm.dbSelect(out dt);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }

            DataTable templateRecordTable = null;
            dbm.Table = TzTable.TzTemplateRecord;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzTemplateRecordFilter.TemplateGUID, TzSQLOperator.Equal, dr.PKey.GuidValue);
            retValue = dbm.dbSelect(out templateRecordTable);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            if (dt.Rows.Count == 0)
            {
                templateRecordTable.Clear();
            }
            TZ_CI.AddOutTable(dt);
            TZ_CI.AddOutTable(templateRecordTable);
            return retValue;
        }

        internal static TzCommandError bllOnGetTemplateList(TzNetClient TZ_CI)
        {
            TzCommandError retValue = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Template", 1, "transactionTypeFID", "System.Int32");
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            string table = TzTableProvider.Instance.GetTableName(TzTable.TzTemplate);
            DataTable dt = TZ_CI.ds_in.Tables[table];
            TzDataRow dr = new TzDataRow(dt.Rows[0]);
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzTransactionType type = (TzTransactionType)dr[TzTemplateFilter.TransactionTypeFID].IntValue;
            dbm.Table = TzTable.TzTemplate;
            dbm.SelFlt = dbm.SelFlt.All;
            if (type != TzTransactionType.None)
            {
                dbm.Criteria.Add(TzTemplateFilter.TransactionTypeFID, TzSQLOperator.Equal, (int)type);
            }
            dbm.Criteria.Add(TzTemplateFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Order.Add(TzTemplateFilter.Name);
            retValue = dbm.dbSelect(out dt);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            DataTable templateRecordTable = null;
            dbm.Table = TzTable.TzTemplateRecord;
            dbm.SelFlt = dbm.SelFlt.All;
            if (type != TzTransactionType.None)
            {
                dbm.Criteria.Add(TzTemplateRecordFrnFilter.TransactionTypeFID, TzSQLOperator.Equal, (int)type);
            }
            Guid[] templateIDList = dt.Rows.Cast<DataRow>().Select(r => new TzDataRow(r).PKey.GuidValue).ToArray();
            // An empty list selects no record (an empty IN list is written 1 = 0).
            dbm.Criteria.Add(TzTemplateRecordFilter.TemplateGUID, TzSQLOperator.In, templateIDList);
            dbm.Order.Add(TzTemplateRecordFilter.Name);
            retValue = dbm.dbSelect(out templateRecordTable);
            if (retValue != TzCommandError.TzOK)
            {
                return retValue;
            }
            TZ_CI.AddOutTable(dt);
            TZ_CI.AddOutTable(templateRecordTable);
            return retValue;
        }
    }
}
