/*
 * Builds and runs two account balance reports against the ledger database. Each report method
 * assembles a T-SQL SELECT over Account whose correlated subqueries sum Posting rows of
 * non-deleted Transactions in a date range, then fills a DataTable named Balance through
 * TzDBManager. Account filters arrive as a comma list, and AccountIdParameters turns them into
 * numbered parameters on the same TzDBManager whose command text it extends. The dates and the
 * sign switch are bound last, just before dbFill runs the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
    #region CLASS ACCOUNT

    internal class Account : SQLTransaction
    {

        #region STATIC METHODS

        private static string AccountIdParameters(TzDBManager tzDB, string strAccountID)
        {
            List<string> names = new List<string>();
            foreach (string part in strAccountID.Split(','))
            {
                string value = part.Trim();
                if (value.Length == 0) continue;
                // A lone ' has the same first and last character, so without the length test
                // Substring(1, -1) would throw.
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                // Names are numbered from the count already added, so skipped empty items leave no
                // gaps in the numbering.
                string name = "@accountID" + names.Count;
                tzDB.CommandParameters.AddWithValue(name, value);
                names.Add(name);
            }
            // With no usable items the list becomes IN ( NULL ), which matches no account and
            // still parses as SQL.
            return names.Count > 0 ? string.Join(", ", names) : "NULL";
        }

        // <SELECT ACCOUNTS>

        static internal TzCommandError SelectAccountsBalanceByDate(TzNetClient TZ_CI, ref DataTable dt, DateTime dateFrom, DateTime dateUntil, bool boolApplyAccType, bool boolIsConfirmed, string strAccountID, int costCenterFID)
        {
            TzDBManager tzDB = new TzDBManager(TZ_CI, false);
            // (isDebit*2 - 1) gives +1 for debits and -1 for credits. The net amount is counted
            // whenever accountFID matches, and vatAmount only when just the VAT account matches.
            // Example: a debit of 100 and a credit of 30 give 70, or -70 when @applyType = 1 and
            // accTypeFID is 2 or 3. Dates run from dateFrom inclusive to dateUntil exclusive. A
            // costCenterFID of -1 keeps all cost centers but drops postingTypeFID 8; any other
            // value restricts the sum to that cost center.
            tzDB.CommandText = "SELECT Account.*,\tIsNull((SELECT SUM (CASE \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN accountFID    = Acc.accountID AND vatAccountFID     = Acc.accountID THEN (isDebit*2 - 1)*amount \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN accountFID    = Acc.accountID AND NOT(vatAccountFID = Acc.accountID) THEN (isDebit*2 - 1)*amount \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN vatAccountFID = Acc.accountID AND NOT(accountFID    = Acc.accountID) THEN (isDebit*2 - 1)*vatAmount \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\tEND)* (CASE \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN Account.accTypeFID = 2 AND @applyType = 1  THEN -1  \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN Account.accTypeFID = 3 AND @applyType = 1  THEN -1 \r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tELSE 1 END)\r\n" +
                "\t\t\t\t\t\t\t\t\t\tFROM Posting\r\n" +
                "\t\t\t\t\t\t\t\t\t\tJOIN Account AS Acc ON Acc.accountID = Account.accountID\r\n" +
                "\t\t\t\t\t\t\t\t\t\tJOIN [Transaction] ON [Transaction].transactionID = Posting.transactionFID\r\n" +
                //v37
                //v3.7 bug when same account booked on credit and debit
                "\t\t\t\t\t\t\t\t\t\tWHERE [Transaction].docDate >= @dateFrom AND [Transaction].docDate < @dateUntil AND [Transaction].isDeleted = 0\r\n" +
                "\t\t\t\t\t\t\t\t\t\t\t  AND (Posting.accountFID = Account.accountID OR  Posting.vatAccountFID = Account.accountID)"
                + (costCenterFID == -1 ? string.Format(" AND postingTypeFID != {0} ", 8) : string.Format(" AND Posting.costCenterFID = {0} ", costCenterFID));

            // This filter must be appended before the closing ),0) so that the posted-only test
            // lands in the subquery's WHERE clause.
            if (boolIsConfirmed)
            {
                tzDB.CommandText = tzDB.CommandText + " AND [Transaction].isPosted = 1 ";
            }
            // balanceFC is 0 when the account's currency equals the default currency of the client
            // that owns the COA reached through one COATreeview row for the account. Otherwise it
            // repeats the balance sum over fcAmount and vatFcAmount, with the same date,
            // cost-center and sign rules.
            tzDB.CommandText = tzDB.CommandText + " ),0) AS balance, \r\n" +
            "\t\t\t(CASE \r\n" +
            "\t\t     WHEN Account.currencyFID = ( SELECT isDefault.isDefaultCurrencyFID\r\n" +
            "\t\t\t\t\t\t  FROM isDefault\r\n" +
            "\t\t\t\t\t\t  WHERE isDefault.clientFID = (SELECT clientFID \r\n" +
            "\t\t\t\t\t\t\t\t\t\tFROM COA\r\n" +
            "\t\t\t\t\t\t\t\t\t\tWHERE coaID IN \r\n" +
            "\t\t\t\t\t\t\t\t\t\t(SELECT TOP 1 coaTreeView.coaFID \r\n" +
            "\t\t\t\t\t\t\t\t\t\tFROM COATreeview \r\n" +
            "\t\t\t\t\t\t\t\t\t\tWHERE accountFID = Account.accountID)))\t\r\n" +
            "\t\t     THEN 0 \r\n" +
            "\t\t     ELSE   IsNull((SELECT     SUM(CASE \r\n" +
            "\t\t\t\t\t\tWHEN accountFID = Acc.accountID AND vatAccountFID = Acc.accountID THEN (isDebit * 2 - 1) * fcAmount \r\n" +
            "\t\t\t\t\t\tWHEN accountFID = Acc.accountID AND NOT (vatAccountFID = Acc.accountID) THEN (isDebit * 2 - 1)* fcAmount \r\n" +
            "\t\t\t\t\t\tWHEN vatAccountFID = Acc.accountID AND NOT (accountFID = Acc.accountID) THEN (isDebit * 2 - 1) * vatFcAmount \r\n" +
            "\t\t\t\t\t\tEND)  * (CASE \r\n" +
            "\t\t\t\t\t\t\t\tWHEN Account.accTypeFID = 2  AND @applyType = 1  THEN - 1 \r\n" +
            "\t\t\t\t\t\t\t\tWHEN Account.accTypeFID = 3  AND @applyType = 1  THEN - 1 \r\n" +
            "\t\t\t\t\t\t\t\tELSE 1 END)\r\n" + //v3.5
            "                              FROM  Posting \r\n" +
            "\t\t\t\t\t\t\t  JOIN Account AS Acc ON Acc.accountID = Account.accountID \r\n" +
            "\t\t\t\t\t\t\t  JOIN [Transaction] ON [Transaction].transactionID = Posting.transactionFID\r\n" +
            //v37
            //v3.7 bug when same account booked on credit and debit
            "                              WHERE  [Transaction].docDate >= @dateFrom AND [Transaction].docDate < @dateUntil AND [Transaction].isDeleted = 0\r\n" +
            "\t\t\t\t\t\t\t\t\tAND   (Posting.accountFID = Account.accountID OR Posting.vatAccountFID = Account.accountID) " + (costCenterFID == -1 ? string.Format(" AND postingTypeFID != {0} ", 8) : string.Format(" AND Posting.costCenterFID = {0} ", costCenterFID));

            // The same placement rule applies here, inside the foreign-currency subquery. The
            // previous fragment already ends in a space.
            if (boolIsConfirmed)
            {
                tzDB.CommandText = tzDB.CommandText + "AND [Transaction].isPosted = 1 ";
            }
            tzDB.CommandText = tzDB.CommandText + " ),0) END)AS balanceFC " +
            " FROM Account";

            // An empty strAccountID leaves the query unfiltered, so every account is returned.
            if (strAccountID != string.Empty)
                tzDB.CommandText = tzDB.CommandText + " WHERE accountID IN ( " + AccountIdParameters(tzDB, strAccountID) + " )";

            // Rows are sorted by account ID alone; the rest sits inside a SQL comment.
            tzDB.CommandText = tzDB.CommandText + " ORDER BY Account.accountID/*, [Transaction].docDate, [Transaction].docNum*/";
            //v43
            tzDB.CommandParameters.AddWithValue("@dateFrom", dateFrom);
            tzDB.CommandParameters.AddWithValue("@dateUntil", dateUntil);
            // Every sign CASE compares @applyType with 1, so passing true switches on the sign
            // flip for account types 2 and 3.
            tzDB.CommandParameters.AddWithValue("@applyType", boolApplyAccType);
            // dbFill assigns dt as an out argument, so any table the caller passed in is replaced.
            return tzDB.dbFill("Balance", out dt);
        }

        //v30 - select accounts debit credit
        static internal TzCommandError SelectAccountsDebitCreditByDate(TzNetClient TZ_CI, ref DataTable dt, DateTime dateFrom, DateTime dateUntil, bool boolApplyAccType, bool boolIsConfirmed, string strAccountID)
        {
            TzDBManager tzDB = new TzDBManager(TZ_CI, false);
            // The inner query gives each account a debitAmount and a creditAmount, and the outer
            // query derives balance as their difference with the same type 2/3 sign flip.
            // isDebit*amount counts only debits, because credits have isDebit 0. Unlike the
            // balance report, dateUntil is inclusive here, postingTypeFID 8 is always excluded,
            // and there is no cost-center filter.
            tzDB.CommandText = " SELECT *,( (debitAmount - \r\n" +
                                       "\t\t\t\t\t\t\t\t\t\t   creditAmount) * (CASE \r\n" +
                                            "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN Accounts.accTypeFID = 2 AND @applyType = 1   THEN -1  \r\n" +
                                            "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN Accounts.accTypeFID = 3 AND @applyType = 1   THEN -1 \r\n" +
                                            "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tELSE 1 END)) AS balance\r\n" + //v30
                                 "\t\t\t\t\t\t\t   FROM (\r\n" +
                                 "\t\t\t\t\t\t\t\t\tSELECT Account.*,\tIsNull((SELECT SUM (CASE \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN accountFID    = Acc.accountID AND vatAccountFID     = Acc.accountID THEN isDebit*amount \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN accountFID    = Acc.accountID AND NOT(vatAccountFID = Acc.accountID) THEN isDebit*amount \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN vatAccountFID = Acc.accountID AND NOT(accountFID    = Acc.accountID) THEN isDebit*vatAmount \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\tEND)\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tFROM Posting\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tJOIN Account AS Acc ON Acc.accountID = Account.accountID\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tJOIN [Transaction] ON [Transaction].transactionID = Posting.transactionFID\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tWHERE [Transaction].docDate >= @dateFrom AND [Transaction].docDate <= @dateUntil AND [Transaction].isDeleted = 0\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t  AND (Posting.accountFID = Account.accountID OR  Posting.vatAccountFID = Account.accountID)" + string.Format(" AND postingTypeFID != {0} ", 8);
            // This report tests isConfirmed rather than isPosted, and the test must go in before
            // the subquery closes.
            if (boolIsConfirmed)
            {
                tzDB.CommandText = tzDB.CommandText + "AND [Transaction].isConfirmed = 1 ";
            }
            // (1 - isDebit) keeps only credits, so creditAmount is positive. Example: debits of
            // 100 and credits of 30 give debitAmount 100, creditAmount 30 and balance 70.
            tzDB.CommandText = tzDB.CommandText + " ),0) AS debitAmount,IsNull((SELECT SUM (CASE \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN accountFID    = Acc.accountID AND vatAccountFID     = Acc.accountID THEN (1- isDebit)*amount \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN accountFID    = Acc.accountID AND NOT(vatAccountFID = Acc.accountID) THEN (1- isDebit)*amount \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHEN vatAccountFID = Acc.accountID AND NOT(accountFID    = Acc.accountID) THEN (1- isDebit)*vatAmount \r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t\t\tEND)\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tFROM Posting\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tJOIN Account AS Acc ON Acc.accountID = Account.accountID\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tJOIN [Transaction] ON [Transaction].transactionID = Posting.transactionFID\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\tWHERE [Transaction].docDate >= @dateFrom AND [Transaction].docDate <= @dateUntil AND [Transaction].isDeleted = 0\r\n" +
                                                       "\t\t\t\t\t\t\t\t\t\t\t  AND (Posting.accountFID = Account.accountID OR  Posting.vatAccountFID = Account.accountID) " + string.Format(" AND postingTypeFID != {0} ", 8);
            // Both subqueries need this filter so that debit and credit cover the same
            // transactions.
            if (boolIsConfirmed)
            {
                tzDB.CommandText = tzDB.CommandText + "AND [Transaction].isConfirmed = 1 ";
            }
            tzDB.CommandText = tzDB.CommandText + " ),0) AS creditAmount FROM Account ";
            // The account filter goes inside the derived table, before the Accounts alias closes
            // it.
            if (strAccountID != string.Empty)
                tzDB.CommandText = tzDB.CommandText + " WHERE accountID IN ( " + AccountIdParameters(tzDB, strAccountID) + " )";
            // With ORDER BY commented out, the database decides the row order.
            tzDB.CommandText = tzDB.CommandText + ") Accounts /*ORDER BY Account.accountID*/";

            tzDB.CommandParameters.AddWithValue("@dateFrom", dateFrom);
            tzDB.CommandParameters.AddWithValue("@dateUntil", dateUntil);
            tzDB.CommandParameters.AddWithValue("@applyType", boolApplyAccType);
            return tzDB.dbFill("Balance", out dt);
        }
        #endregion
    }

    #endregion
}
