/*
 * Reads reminder levels for a set of invoices or reminder details from SQL Server into a
 * DataTable. Both static methods turn the given Guid list into a comma-separated list of quoted
 * literals for an IN clause, build one SELECT per call and fill the result through a new
 * TzDBManager. The level rules are the same in both: an invoice with a negative total gets level
 * 0, and a nonzero debtor maximum caps the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using IxtaVik;

namespace JalraRex
{
    internal class InvoiceReminder : SQLTransaction
    {

        #region Upvar DB

        /// <summary>
        /// Fills table "Invoice" with invoiceFID and reminderLevel, the highest level among the
        /// invoice's reminder details whose reminder value date is strictly before date. If there
        /// is no such detail, the invoice's own reminderLevel is used. Example: details at levels 1
        /// and 2 before date and a debtor maximum of 1 give 1. A NULL maximum makes the cap test
        /// unknown, so no cap applies.
        /// </summary>
        internal static TzCommandError dbGetInvoiceLevelByDate(IDBInfo dbInfo, IList invoiceIDs, DateTime date, ref DataTable dtInvoice)
        {
            TzDBManager dbm = new TzDBManager(dbInfo, false);

            String ids = String.Empty;
  
            // Each element is cast to Guid, so a non-Guid element throws InvalidCastException. Two
            // ids give 'a','b'. An empty list leaves the IN list empty.
            foreach (Guid invoiceId in invoiceIDs)
            {
                ids += (ids == String.Empty ? String.Empty : ",") + "'" + invoiceId + "'";
            }

            dbm.CommandText =
                @"SELECT invoiceID as invoiceFID,((SELECT CASE
               WHEN [Invoice].totalAmount < 0 THEN 0 
			   WHEN [InvRemLevel].maxReminderLevel != 0 AND [InvRemLevel].remLevel > [InvRemLevel].maxReminderLevel THEN [InvRemLevel].maxReminderLevel 
			   ELSE [InvRemLevel].remLevel END
		        FROM
				(SELECT IsNull(MAX([RemDet].reminderLevel),[Invoice].reminderLevel) as remLevel, MIN([DebReminder].maxReminderLevel) as maxReminderLevel
	             FROM [ReminderDetail] [RemDet] 
	             LEFT JOIN [Reminder] [Rem] ON RemDet.reminderFID = [Rem].reminderID 
				 LEFT JOIN [Debtor] [DebReminder] ON [DebReminder].partyFID = [Invoice].partyFID
	             WHERE	[RemDet].invoiceFID = [Invoice].invoiceID AND [Rem].valueDate < @reminderDate)AS [InvRemLevel]) ) as reminderLevel 
					
                 FROM [Invoice]
                        WHERE invoiceID IN ( " + ids + @" )";

            dbm.CommandParameters.AddWithValue("@reminderDate", date);

            return dbm.dbFill("Invoice", out dtInvoice);
        }

        /// <summary>
        /// Fills table "ReminderDetail" with reminderDetailID and currentLevel for each detail.
        /// currentLevel is the invoice's own reminderLevel plus the number of its reminder details
        /// whose reminder level is at or below the current reminder's level and whose fee period
        /// had run out.
        /// </summary>
        internal static TzCommandError dbCalcDetailLevel(IDBInfo dbInfo, IList reminderDetailIDs, ref DataTable dtReminderDetail)
        {
            TzDBManager dbm = new TzDBManager(dbInfo, false);

            String ids = String.Empty;
 
            foreach (Guid remEtDetailId in reminderDetailIDs)
            {
                ids += (ids == String.Empty ? String.Empty : ",") + "'" + remEtDetailId + "'";
            }

            // A detail counts when its ReminderFee days are added to the latest value date of a
            // lower-level reminder, or to the invoice due date if there is none, and the result
            // falls within the end of its reminder's value date (value date plus 1439 minutes).
            // Example: due date D, 10 fee days and value date D+12 counts. If no ReminderFee row
            // matches, days is NULL and the detail is not counted.
            dbm.CommandText =
                @"SELECT (SELECT CASE
               WHEN [Invoice].totalAmount < 0 THEN 0 
			   WHEN [InvRemLevel].maxReminderLevel != 0 AND [InvRemLevel].remLevel > [InvRemLevel].maxReminderLevel THEN [InvRemLevel].maxReminderLevel 
			   ELSE [InvRemLevel].remLevel END
		FROM
				(SELECT COUNT(*) + [Invoice].reminderLevel as remLevel,MIN([DebReminder].maxReminderLevel) as maxReminderLevel  
	             FROM [ReminderDetail] [RemDet] 
	             LEFT JOIN [Reminder] [Rem] ON RemDet.reminderFID = [Rem].reminderID 
				 LEFT JOIN [Debtor] [DebReminder] ON [DebReminder].partyFID = [Invoice].partyFID
	             LEFT JOIN [ReminderFee] [RemFee] ON [RemFee].dayOrder = [Rem].reminderLevel AND [RemFee].clientFID = [Invoice].clientFID		
	             WHERE	[RemDet].invoiceFID = [Invoice].invoiceID AND [Rem].reminderLevel <= CurrentReminder.reminderLevel AND
			                DATEADD(d,[RemFee].days,IsNull((
                                    SELECT Max(R.valueDate) 
		                            FROM ReminderDetail RD 
		                            LEFT JOIN Reminder R ON R.reminderID = RD.reminderFID
		                            WHERE R.reminderLevel < [Rem].reminderLevel AND RD.invoiceFID = [RemDet].invoiceFID ), [Invoice].dueDate))
                                    <= DATEADD(minute, 60 * 24 - 1,[Rem].valueDate )) AS [InvRemLevel])as currentLevel, reminderDetailID
                        FROM ReminderDetail
                        LEFT JOIN Reminder AS CurrentReminder ON reminderID = reminderFID
                        LEFT JOIN Invoice ON invoiceID = invoiceFID
                        WHERE reminderDetailID IN ( " + ids + @" )";
        
            return dbm.dbFill("ReminderDetail", out dtReminderDetail);
        }

        #endregion
    }
}
