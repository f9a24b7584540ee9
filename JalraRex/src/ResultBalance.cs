/*
 * Keeps the carried-forward result amounts on Balance rows in step and sums debit and credit
 * totals over account types 1 and 2 for a fiscal year. Every method works on a caller-supplied
 * TzDBManager and resets it before building its command, so one manager can serve several calls in
 * a row. The update method adds or subtracts rounded amounts on the result account of later fiscal
 * years. The two select methods return sums in out parameters, with 0 when the query yields
 * nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using IxtaVik;

namespace JalraRex
{
    internal class ResultBalance : SQLTransaction
    {
        #region Upvar DB

        /// <summary>
        /// Changes resultCFDebitAmount and resultCFCreditAmount on the Balance rows of one result
        /// account. The account is the resultAccountFID of the client's earliest fiscal year that
        /// starts after the given year, or on its start if fromCurrentYear is set. Only rows whose
        /// fiscal year starts in that same range are changed. Example: with years Y1, Y2 and Y3,
        /// given Y1 and fromCurrentYear false, Y2's result account is used and its rows in Y2 and
        /// Y3 are updated.
        /// </summary>
        internal static TzCommandError dbUpdateResultBalance(TzDBManager dbm, decimal resultAmountDebit, decimal resultAmountCredit, int fiscalYearFID, bool boolIncreaseOrDecrease, bool fromCurrentYear)
        {
            dbm.Reset();

            // Decimal.Round uses banker's rounding by default, so 2.345 becomes 2.34 and 2.355
            // becomes 2.36.
            Decimal creditAmount = Decimal.Round(resultAmountCredit, 2);
            Decimal debitAmount = Decimal.Round(resultAmountDebit, 2);
            // Only "+" or "-" is put into the SQL text: true adds the amounts, false subtracts
            // them.
            string sign = "-";

            if (boolIncreaseOrDecrease)
                sign = "+";

            dbm.CommandText = @"UPDATE Balance SET resultCFDebitAmount = resultCFDebitAmount " + sign + @"@amountDebit, resultCFCreditAmount = resultCFCreditAmount " + sign + @" @amountCredit
                                WHERE Balance.accountFID = (SELECT resultAccountFID
			                                FROM FiscalYear
			                                WHERE clientFID = (SELECT clientFID 
										                                   FROM FiscalYear 
										                                   WHERE fiscalYearID = @fiscalYearID)
										                                                AND dateFrom = (SELECT MIN(dateFrom)
													                                                FROM FiscalYear
													                                                WHERE dateFrom >" + (fromCurrentYear ? "=" : String.Empty) + @" (SELECT dateFrom 
																                                                              FROM FiscalYear 
																                                                              WHERE fiscalYearID = @fiscalYearID)
																                                                                    AND clientFID = (SELECT clientFID 
																                                                                     FROM FiscalYear 
																                                                                     WHERE fiscalYearID = @fiscalYearID))
							                                 )
		                            AND fiscalYearFID IN (SELECT fiscalYearID
							                              FROM FiscalYear
							                              WHERE dateFrom >" + (fromCurrentYear ? "=" : String.Empty) + @"	(SELECT dateFrom 
																                                                            FROM FiscalYear 
																                                                            WHERE fiscalYearID = @fiscalYearID))";

            dbm.CommandParameters.AddWithValue("@amountDebit", System.Data.SqlDbType.Float).Value = creditAmount;
            dbm.CommandParameters.AddWithValue("@amountCredit", System.Data.SqlDbType.Float).Value = debitAmount;
            // The single @fiscalYearID parameter feeds every subquery that looks up the given
            // year's client and start date.
            dbm.CommandParameters.AddWithValue("@fiscalYearID", System.Data.SqlDbType.Int).Value = fiscalYearFID;

            return dbm.dbExec();
        }

        /// <summary>
        /// Always adds the item's amounts, and with fromCurrentYear false it only touches fiscal
        /// years that start after the item's year.
        /// </summary>
        internal static TzCommandError dbUpdateResultBalance(TzDBManager dbm, TzResultItem item)
        {
            return dbUpdateResultBalance(dbm, item.AmountDebit, item.AmountCredit, item.FiscalYearFID, true, false);
        }

        /// <summary>
        /// Sums debit and credit over accounts of type 1 and 2. Each debit adds amountDebit to the
        /// starting balance on its debit side: a positive starting balance for type 1, or a negated
        /// negative one for type 2. Credit mirrors this. Example: a type 1 account with starting
        /// balance -50 and amountCredit 20 adds 70 to credit and only its amountDebit to debit.
        /// </summary>
        internal static TzCommandError dbSelectResultDebitCreditAmount(IxtaVik.TzDBManager dbm, int fiscalYearFID, bool forPrevYear, out Decimal debitAmount, out Decimal creditAmount)
        {
            dbm.Reset();
            // The outs are set first so they are 0 when the fill fails and the error is returned
            // early.
            debitAmount = 0;
            creditAmount = 0;

            DataTable dt = null;

            dbm.CommandText = @" SELECT SUM(amountDebit +	CASE accTypeFID
							                                WHEN 1 THEN 
									                                CASE 
										                                WHEN startingBalance >= 0 THEN startingBalance 
										                                ELSE 0 END
                                									
							                                WHEN 2 THEN 
									                                CASE 
										                                WHEN startingBalance < 0 THEN -startingBalance 
										                                ELSE 0 END
						                                END/* + resultCFDebitAmount*/)  AS debitAmount,
	                                   SUM(amountCredit+ CASE accTypeFID
							                                WHEN 1 THEN 
									                                CASE 
										                                WHEN startingBalance < 0 THEN -startingBalance 
										                                ELSE 0 END
                                									
							                                WHEN 2 THEN 
									                                CASE 
										                                WHEN startingBalance >= 0 THEN startingBalance 
										                                ELSE 0 END
						                                END/* + resultCFCreditAmount*/)   AS creditAmount


                                FROM Balance 
                                LEFT JOIN Account ON accountID = accountFID
                                WHERE accTypeFID IN (1, 2) AND fiscalYearFID = ";

            // The SQL so far ends in "fiscalYearFID = ", so either a subquery or the parameter
            // completes the condition. The subquery picks the client's latest fiscal year starting
            // before the given one. If there is none it is NULL, no row matches and both sums come
            // back 0.
            if (forPrevYear)
            {
                dbm.CommandText += @"  ( SELECT fiscalYearID
                                        FROM FiscalYear
                                        WHERE clientFID =	(SELECT clientFID 
					                                        FROM FiscalYear 
					                                        WHERE fiscalYearID = @fiscalYearID)
	                                        AND dateFrom = (SELECT MAX(dateFrom)
	                                        FROM FiscalYear
	                                        WHERE dateFrom <	(SELECT dateFrom 
						                                        FROM FiscalYear 
						                                        WHERE fiscalYearID = @fiscalYearID)
								                                        AND clientFID =	(SELECT clientFID 
											                                        FROM FiscalYear 
											                                        WHERE fiscalYearID = @fiscalYearID)))";
            }
            else
            {
                dbm.CommandText += "@fiscalYearID";
            }

            dbm.CommandParameters.AddWithValue("@fiscalYearID", System.Data.SqlDbType.Int).Value = fiscalYearFID;

            TzCommandError err = dbm.dbFill("Balance", out dt);

            if (err != TzCommandError.None)
                return err;

            // An aggregate without GROUP BY returns one row even when no Balance rows match, and
            // its SUMs are then DBNull, which is mapped to 0.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    debitAmount = (Convert.IsDBNull(dt.Rows[0]["debitAmount"])) ? 0 : (decimal)dt.Rows[0]["debitAmount"];
                    creditAmount = (Convert.IsDBNull(dt.Rows[0]["creditAmount"])) ? 0 : (decimal)dt.Rows[0]["creditAmount"];
                }
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// Like the previous select but counts only starting balances, always for the given fiscal
        /// year itself. Example: a type 2 account with starting balance 100 adds 100 to credit, and
        /// one with -30 adds 30 to debit.
        /// </summary>
        internal static TzCommandError dbSelectStartingDebitCreditAmount(IxtaVik.TzDBManager dbm, int fiscalYearFID, out Decimal debitAmount, out Decimal creditAmount)
        {
            dbm.Reset();
            debitAmount = 0;
            creditAmount = 0;

            DataTable dt = null;

            dbm.CommandText = @" SELECT SUM(CASE accTypeFID
							                                WHEN 1 THEN 
									                                CASE 
										                                WHEN startingBalance >= 0 THEN startingBalance 
										                                ELSE 0 END
                                									
							                                WHEN 2 THEN 
									                                CASE 
										                                WHEN startingBalance < 0 THEN -startingBalance 
										                                ELSE 0 END
		                                   END)  AS debitAmount,
	                                   SUM(CASE accTypeFID
							                                WHEN 1 THEN 
									                                CASE 
										                                WHEN startingBalance < 0 THEN -startingBalance 
										                                ELSE 0 END
                                									
							                                WHEN 2 THEN 
									                                CASE 
										                                WHEN startingBalance >= 0 THEN startingBalance 
										                                ELSE 0 END
							                                END)   AS creditAmount


                                FROM Balance
                                LEFT JOIN Account ON accountID = accountFID
                                WHERE accTypeFID IN (1, 2) AND fiscalYearFID =  @fiscalYearID";

            dbm.CommandParameters.AddWithValue("@fiscalYearID", System.Data.SqlDbType.Int).Value = fiscalYearFID;

            TzCommandError err = dbm.dbFill("Balance", out dt);

            if (err != TzCommandError.None)
                return err;

            // A missing table or missing row leaves both outs at 0 and still returns None.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    debitAmount = (Convert.IsDBNull(dt.Rows[0]["debitAmount"])) ? 0 : (decimal)dt.Rows[0]["debitAmount"];
                    creditAmount = (Convert.IsDBNull(dt.Rows[0]["creditAmount"])) ? 0 : (decimal)dt.Rows[0]["creditAmount"];
                }
            }

            return TzCommandError.None;
        }

        #endregion
    }
}
