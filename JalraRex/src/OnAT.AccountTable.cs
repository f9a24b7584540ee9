using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    partial class OnAT
    {
        /// <summary>
        /// The accounts of the client (clientFID; -1: the session's client) ordered by code, with
        /// their balance columns (balance, balanceFC) for the callers to fill, through
        /// DBManager (its table set to Account, its criteria kept): of the account types accTypes (every type without
        /// them or with Full), only money accounts when onlyMoney, closed accounts only when
        /// withInactive. The accounts the postings of dt_Posting use (accountFID, vatAccountFID) are
        /// in the list whatever they are, so a stored transaction always finds its accounts. The
        /// list is the same for every transaction type.
        /// </summary>
        internal static TzCommandError GetAccountTable(
            TzNetClient TZ_CI,
            TzDBManager DBManager,
            TzTransactionType type,
            TzAccountTypeEnum[] accTypes,
            bool onlyMoney,
            bool withInactive,
            DataTable dt_Posting,
            ref DataTable dtAccount,
            int clientFID = -1)
        {
            int clientID = clientFID == -1 ? TZ_CI.ClientID : clientFID;
            SetAccountSelect(DBManager, clientID);
            if (accTypes != null && accTypes.Length > 0 && !accTypes.Contains(TzAccountTypeEnum.Full))
                DBManager.Criteria.Add(TzAccountFilter.AccTypeFID, TzSQLOperator.In, accTypes.Select(t => (int)t).Distinct().ToList());
            if (onlyMoney)
                DBManager.Criteria.Add(TzAccountFilter.IsMoneyAcc, TzSQLOperator.Equal, true);
            if (!withInactive)
                DBManager.Criteria.Add(TzAccountFilter.IsClosed, TzSQLOperator.Equal, false);
            TzCommandError err = DBManager.dbSelect(out dtAccount);
            if (err != TzCommandError.OK)
                return err;
            foreach (string column in new[] { "balance", "balanceFC" })
                dtAccount.Columns.Add(column, typeof(decimal));
            if (dt_Posting == null)
                return err;

            HashSet<int> listed = new HashSet<int>(dtAccount.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["accountID"])));
            List<int> missing = new List<int>();
            foreach (string column in new[] { "accountFID", "vatAccountFID" })
                if (dt_Posting.Columns.Contains(column))
                    foreach (DataRow posting in dt_Posting.Rows)
                        if (posting.RowState != DataRowState.Deleted && !posting.IsNull(column))
                        {
                            int accountID = Convert.ToInt32(posting[column]);
                            if (accountID != -1 && !listed.Contains(accountID) && !missing.Contains(accountID))
                                missing.Add(accountID);
                        }
            if (missing.Count == 0)
                return err;

            SetAccountSelect(DBManager, clientID);
            DBManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.In, missing);
            DataTable dtUsed;
            err = DBManager.dbSelect(out dtUsed);
            if (err != TzCommandError.OK)
                return err;
            dtAccount.Merge(dtUsed);
            dtAccount.DefaultView.Sort = "code ASC";
            dtAccount = dtAccount.DefaultView.ToTable(dtAccount.TableName);
            return err;
        }

        private static void SetAccountSelect(TzDBManager DBManager, int clientID)
        {
            // Setting the table starts the select over: the caller's conditions (a data view's
            // filter) stay.
            TzCriteria given = DBManager.Criteria;
            DBManager.Table = TzTable.Account;
            DBManager.Criteria = given;
            DBManager.SelFlt = DBManager.SelFlt.All;
            DBManager.FrnFlt = DBManager.FrnFlt.Empty | TzAccountFrnFilter.CurrencyCode;
            DBManager.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, clientID);
            DBManager.Order.Add(TzAccountFrnFilter.Code);
        }
    }
}
