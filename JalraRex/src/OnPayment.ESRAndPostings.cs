/*
 * Stores and loads one client's ESR reference-number layout, and reworks a table of payment
 * postings before booking. SaveESRDetail checks the incoming layout row, adds
 * ESRRecord.NumberIndexShift to both start indices and inserts or updates the client's row.
 * GetESRDetail reads that row back, or builds one from ESRRecord defaults, and subtracts the same
 * shift. PreparePostings nets credit rows against their invoice's debit and excise rows, splits
 * them per party with DividePerParty, runs ApplyCreditNotes on each party table and, for debtors,
 * merges payments with CombinePayments. The htInvoiceGroup dictionary maps each invoiceFID to a
 * group ID, and ChangeGroupID merges groups whenever postings are joined.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using ZenveRa;
using IxtaVik;
using System.Collections.Generic;
using IxtaVik.ESR;

namespace JalraRex
{
	/// <summary>
	/// Die Klasse OnPayment enthält das SQLAbbild der Fremd-Zahlung.
	/// In dieser Klasse befinden sich alle Funktionen, welche damit zusammenhängen.
	/// </summary>
	internal partial class OnPayment: SQLTransaction
	{

		#region ... SaveESRDetail ...

		/// <summary>
		/// Validates the ESRDetail row in ds_in, turns its indices into the stored form and writes
		/// it as the connected client's settings. Returns the first error code met, or NoError.
		/// </summary>
		internal static TzCommandError SaveESRDetail(DataSet ds_in,
													 DataSet ds_out,
													 TzNetClient TZ_CI)
		{
			// The column names and types listed here are the ones the checks below read from the
			// row.
			TzCommandError errCode = CheckOnInputValues(ds_in,
						"ESRDetail",1,
						"partyNumIndex", "System.Int32", 
						"partyNumLength", "System.Int32", 
						"invoiceNumIndex", "System.Int32", 
						"invoiceNumLength", "System.Int32", 
						"useReferenceNumber", "System.Boolean", 
						"useInvoiceFreeNumber", "System.Boolean", 
						"usePartyFreeNumber", "System.Boolean", 
						"discountToleranceAmount", "System.Decimal", 
						"writeOffToleranceAmount", "System.Decimal",
						"trimPartyFreeNumber", "System.Boolean",
						"trimInvoiceFreeNumber", "System.Boolean");

			if (errCode != TzCommandError.NoError)
			{
				return errCode;
			}

			DataTable dtESRDetails = ds_in.Tables["ESRDetail"];

			TzDataRow drESRDetail = new TzDataRow(TzTable.ESRDetails);
			drESRDetail.Import(dtESRDetails.Rows[0]);
			// Whatever ClientID the input carried is replaced by the connected client's, so the
			// row is always saved for the caller's own client.
			drESRDetail[TzESRDetailFilter.ClientID].Value = TZ_CI.ClientID;

			// Delta NumIndex
			drESRDetail[TzESRDetailFilter.PartyNumIndex].Value = 
				drESRDetail[TzESRDetailFilter.PartyNumIndex].IntValue + ESRRecord.NumberIndexShift;
			// Both indices are shifted before the range checks, so MinReferenceNumIndex and
			// MaxReferenceNumIndex are compared against the stored form. A client index 3 is
			// checked and saved as 3 + NumberIndexShift, and GetESRDetail subtracts the shift
			// again.
			drESRDetail[TzESRDetailFilter.InvoiceNumIndex].Value = 
				drESRDetail[TzESRDetailFilter.InvoiceNumIndex].IntValue + ESRRecord.NumberIndexShift;

			TzDBManager dbManager = new TzDBManager(TZ_CI, false);

			// Either start index below the minimum rejects the whole row.
			if (drESRDetail[TzESRDetailFilter.InvoiceNumIndex].IntValue < ESRRecord.MinReferenceNumIndex ||
				drESRDetail[TzESRDetailFilter.PartyNumIndex].IntValue < ESRRecord.MinReferenceNumIndex)
			{
				return TzCommandError.FAILESRINV03;
			}
			// Each field must end within the reference number. For example, index 10 with length 8
			// ends at 18, and 18 must not exceed MaxReferenceNumIndex.
			if (drESRDetail[TzESRDetailFilter.InvoiceNumIndex].IntValue + 
				drESRDetail[TzESRDetailFilter.InvoiceNumLength].IntValue > ESRRecord.MaxReferenceNumIndex ||
				drESRDetail[TzESRDetailFilter.PartyNumIndex].IntValue + 
				drESRDetail[TzESRDetailFilter.PartyNumLength].IntValue > ESRRecord.MaxReferenceNumIndex)
			{
				return TzCommandError.FAILESRINV04;
			}

			// At most one of the two lengths may be zero. A layout that takes neither number from
			// the reference is refused.
			if (drESRDetail[TzESRDetailFilter.InvoiceNumLength].IntValue < 1 && 
				drESRDetail[TzESRDetailFilter.PartyNumLength].IntValue < 1)
			{
				return TzCommandError.FAILESRINV08;
			}

			// Overlap check: whichever field starts first must end at or before the other one
			// starts. For example, invoice index 5 with length 6 ends at 11, so a party index of
			// 10 fails with FAILESRINV05 and 11 passes. Equal start indices take the else branch
			// and fail unless the party length is 0.
			if (drESRDetail[TzESRDetailFilter.InvoiceNumIndex].IntValue < drESRDetail[TzESRDetailFilter.PartyNumIndex].IntValue)
			{
				if (drESRDetail[TzESRDetailFilter.InvoiceNumIndex].IntValue + 
					drESRDetail[TzESRDetailFilter.InvoiceNumLength].IntValue > 
					drESRDetail[TzESRDetailFilter.PartyNumIndex].IntValue)
				{
					return TzCommandError.FAILESRINV05;
				}
			}
			else
			{
				if (drESRDetail[TzESRDetailFilter.PartyNumIndex].IntValue + 
					drESRDetail[TzESRDetailFilter.PartyNumLength].IntValue > 
					drESRDetail[TzESRDetailFilter.InvoiceNumIndex].IntValue)
				{
					return TzCommandError.FAILESRINV05;
				}
			}

            // Looks up the client's existing row only to decide between insert and update. The
            // validated data is already held in drESRDetail, so dtESRDetails can be reused as the
            // out table.
            dbManager.Table = TzTable.ESRDetails;
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzESRDetailFilter.AllFilters;
			dbManager.Criteria.Add(TzESRDetailFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

			TzCommandError retVal = dbManager.dbSelect(out dtESRDetails);

			if (retVal != TzCommandError.NoError)
			{
				return retVal;
			}

			dbManager.Table = TzTable.ESRDetails;
			dbManager.DataRow = drESRDetail;

			// No stored row yet means the first save inserts. Later saves update the row matched
			// by ClientID.
			if (dtESRDetails.Rows.Count == 0)
			{
				retVal = dbManager.dbInsert(out dtESRDetails);
			}
			else
			{
                    // In C#, ^ binds tighter than |, so this reads as (All ^ AllFilters) |
                    // ClientID.
                    dbManager.UpdFlt = dbManager.UpdFlt.All ^ TzESRDetailFilter.AllFilters | TzESRDetailFilter.ClientID;
                    dbManager.Criteria.Add(TzESRDetailFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
					retVal = dbManager.dbUpdate(out dtESRDetails);
			}
			if (retVal != TzCommandError.NoError)
			{
				return retVal;
			}

			return TzCommandError.NoError;
		}

		#endregion ... SaveESRDetail ...

		#region ... GetESRDetail ...

		/// <summary>
		/// Returns the client's ESR layout in ds_out with the index shift undone. When nothing is
		/// stored, a single row of ESRRecord defaults with zero tolerances is returned instead.
		/// </summary>
		internal static TzCommandError GetESRDetail(DataSet ds_in, 
													DataSet ds_out,
													TzNetClient TZ_CI)
		{
			TzCommandError errCode = TzCommandError.NoError;

			TzDBManager dbManager = new TzDBManager(TZ_CI, false);

			DataTable dtESRDetails = null;

			dbManager.Table = TzTable.ESRDetails;
			dbManager.SelFlt = dbManager.SelFlt.All;
			dbManager.Criteria.Add(TzESRDetailFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

			errCode = dbManager.dbSelect(out dtESRDetails);

			if (errCode != TzCommandError.NoError)
			{
				return errCode;
			}

			// A missing table and an empty result are treated alike.
			if (dtESRDetails == null || dtESRDetails.Rows.Count == 0)
			{
				dtESRDetails = new TzDataTable(TzTable.ESRDetails).Export();
				// Columns not set below stay DBNull. The int casts further down need both index
				// columns to hold values.
				dtESRDetails.Rows.Add(dtESRDetails.NewRow());
				dtESRDetails.Rows[0]["partyNumIndex"] = ESRRecord.DefPartyNumIndex;
				dtESRDetails.Rows[0]["partyNumLength"] = ESRRecord.DefPartyNumLength;
				dtESRDetails.Rows[0]["invoiceNumIndex"] = ESRRecord.DefInvoiceNumIndex;
				dtESRDetails.Rows[0]["invoiceNumLength"] = ESRRecord.DefInvoiceNumLength;
				dtESRDetails.Rows[0]["useReferenceNumber"] = ESRRecord.DefUseReferenceNum;
				dtESRDetails.Rows[0]["useInvoiceFreeNumber"] = ESRRecord.DefUseInvoiceFreeNum;
                dtESRDetails.Rows[0]["usePartyFreeNumber"] = ESRRecord.DefUsePartyFreeNum;
                dtESRDetails.Rows[0]["trimPartyFreeNumber"] = ESRRecord.DefTrimPartyFreeNum;
                dtESRDetails.Rows[0]["trimInvoiceFreeNumber"] = ESRRecord.DefTrimInvoiceFreeNum;
				dtESRDetails.Rows[0]["discountToleranceAmount"] = 0;
				dtESRDetails.Rows[0]["writeOffToleranceAmount"] = 0;
			}

			// This reverses the shift applied in SaveESRDetail. It also runs on the default row,
			// so the Def…NumIndex values are treated as already being in stored form. Only the
			// first row is adjusted.
			dtESRDetails.Rows[0]["invoiceNumIndex"] = (int)dtESRDetails.Rows[0]["invoiceNumIndex"] - ESRRecord.NumberIndexShift;
			dtESRDetails.Rows[0]["partyNumIndex"] = (int)dtESRDetails.Rows[0]["partyNumIndex"] - ESRRecord.NumberIndexShift;

            ds_out.Tables.Add(dtESRDetails);
            return TzCommandError.NoError;
		}

		#endregion ... GetESRDetail ...

        #region ... PrepareAccountNums ...
                

        /// <summary>
        /// Pads inputNum to at least length characters with symbol, and never shortens it. Without
        /// a dash the padding goes in front. With a dash, all dashes are removed and the padding is
        /// inserted where the first dash stood. For example, "01-234" with length 8 and symbol "0"
        /// becomes "01234", then "01000234".
        /// </summary>
        private static string PrepareAccountNum(String inputNum, int length, string symbol)
        {
            // The dash position is taken before Trim, so leading spaces move the insertion point.
            int iMinus = inputNum.IndexOf("-");

            if (iMinus == -1)
            {
                while (inputNum.Length < length)
                {
                    inputNum = inputNum.Insert(0, symbol);
                }
            }
            else
            {
                inputNum = inputNum.Trim().Replace("-", String.Empty);
                while (inputNum.Length < length)
                {
                    inputNum = inputNum.Insert(iMinus, symbol);
                }
            }

            return inputNum;
        }

        #endregion ... PrepareAccountNums ...

        #region ... Prepare Postings ...

        /// <summary>
        /// Rebuilds dtPosting from its credit rows that carry an invoice, after netting each one
        /// against its invoice's debit and excise rows. The remaining rows are grouped per party,
        /// credit notes are applied, and for debtors payments are combined. htInvoiceGroup is
        /// replaced with a fresh dictionary and filled along the way.
        /// </summary>
        internal static TzCommandError PreparePostings(TzNetClient TZ_CI, DataTable dtPosting, 
                                                       TzPersonRole personRole,
                                                       bool boolCombineRoterES, 
                                                       bool boolCombineFremwhrung,
                                                       bool boolCombineIBAN, 
                                                       ref Dictionary<Guid, Guid> htInvoiceGroup)
        {
            TzCommandError errCode = TzCommandError.NoError;

            // Alle Gutschriften entfernen
            // Vor der Teilung entfernen, zwecks Code Vereinfachung 
            // und bessere Berechnung der Faktura.
            ArrayList alPostings = new ArrayList();

            DataTable dtCreditNotes = dtPosting.Clone();
            
            Guid tFIDReal = Guid.Empty;

            foreach (DataRow dr in dtPosting.Rows)
            {
                if (tFIDReal == Guid.Empty)
                {
                    tFIDReal = (Guid)dr["transactionFID"];
                }

                Guid tInvoiceFID = (Guid)dr["invoiceFID"];

                // Rows without an invoiceFID and rows that are not Credit postings are skipped
                // here, so they do not appear in the rebuilt dtPosting.
                if (tInvoiceFID == Guid.Empty || (int)dr["postingTypeFID"] != (int)TzPostingType.Credit)
                {
                    continue;
                }
                foreach (DataRow debitRow in dtPosting.Rows)
                {
                    if ((Guid)debitRow["invoiceFID"] != tInvoiceFID)
                    {
                        continue;
                    }
                    if ((int)debitRow["postingTypeFID"] != (int)TzPostingType.Excise && (int)debitRow["postingTypeFID"] != (int)TzPostingType.Debit)
                    {
                        continue;
                    }

                    // Subtracts the gross value of each Debit or Excise row of the same invoice.
                    // For example, credit 100 against a debit of 30 with VAT 2.4 leaves 67.6.
                    // fcAmount is reduced by the same gross, converted with the credit row's
                    // exchangeRate and currencyUnit.
                    dr["amount"] = (decimal)dr["amount"] - (decimal)debitRow["amount"] - (decimal)debitRow["vatAmount"];
                    dr["fcAmount"] = (decimal)dr["fcAmount"] - TzFormat.CalcFCAmount((decimal)debitRow["amount"] + (decimal)debitRow["vatAmount"],
                                                                                     (decimal)dr["exchangeRate"], (decimal)dr["currencyUnit"]);
                }
                // The netted row, with its changed values, is copied into dtCreditNotes.
                dtCreditNotes.ImportRow(dr);
            }
            // Alle Zahlungen der Rechnungen, welche mit einem Kreditor entstanden sind, kommen in eine Liste.

            DividePerParty(dtCreditNotes, ref alPostings);

            // The caller's table is emptied here and refilled below from the per-party tables.
            dtPosting.Rows.Clear();

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            // Gruppenbuchungen bilden
            htInvoiceGroup = new Dictionary<Guid, Guid>();

            // Each party table gets its credit notes applied. Only debtor tables are then
            // combined.
            for (int iTable = 0; iTable < alPostings.Count; iTable++)
            {
                DataTable dt = (DataTable)alPostings[iTable];
                // htInvoiceGroup is shared by every party table, and ApplyCreditNotes adds each
                // invoiceFID with Dictionary.Add. An invoiceFID that occurs twice therefore throws
                // ArgumentException.
                errCode = ApplyCreditNotes(personRole, dt, ref htInvoiceGroup);
                if (errCode != TzCommandError.NoError)
                {
                    return errCode;
                }
                // CombinePayments works on the copy, and the copy's rows are what is imported back
                // into dtPosting.
                DataTable dtTemp = dt.Copy();
                if (personRole == TzPersonRole.Debtor)
                {
                    CombinePayments(ref dtTemp, boolCombineRoterES, boolCombineFremwhrung, boolCombineIBAN, 
                                    ref htInvoiceGroup);
                }
                foreach (DataRow drTemp in dtTemp.Rows)
                {
                    dtPosting.ImportRow(drTemp);
                }

            }
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Moves the rows of dtPostings into one table per partyFID, in order of first appearance,
        /// and empties dtPostings in the process. Rows with partyFID -1 are removed without being
        /// kept. For example, parties 7, 3, 7, -1 give [7, 7] and [3]. Each recursion handles one
        /// party, so the recursion depth equals the number of distinct parties.
        /// </summary>
        internal static void DividePerParty(DataTable dtPostings, ref ArrayList alPostingTables)
        {
            if (dtPostings.Rows.Count == 0)
            {
                return;
            }

            // Splitten die Buchung per Kreditor
            int iTempCredID = (int)dtPostings.Rows[0]["partyFID"];
            DataTable dt = dtPostings.Clone();
            for (int i = 0; i < dtPostings.Rows.Count; i++)
            {
                if ((int)dtPostings.Rows[i]["partyFID"] == iTempCredID)
                {
                    DataRow dr = dtPostings.Rows[i];
                    if (iTempCredID != -1) // Mehrere Verpflichtungen auf Kreditor 0 werden nur einmal gezeichnet. 
                    {
                        dt.ImportRow(dr);
                    }
                    // Removing a row shifts the later rows down, so i is stepped back to avoid
                    // skipping one.
                    dtPostings.Rows.Remove(dr);
                    i--;
                }
            }
            if (iTempCredID != -1)
            {
                alPostingTables.Add(dt);
            }
            DividePerParty(dtPostings, ref alPostingTables);
        }

        /// <summary>
        /// Splits dtPostingIn into invoices and credit notes and offsets every credit note against
        /// invoices of the same payTypeFID. Invoices that are fully used up are removed, and the
        /// invoice groups of matched rows are merged. Returns FAILCREGROUP if any credit amount
        /// cannot be placed.
        /// </summary>
        internal static TzCommandError ApplyCreditNotes(TzPersonRole personRole, 
                                                        DataTable dtPostingIn, 
                                                        ref Dictionary<Guid, Guid> htInvoiceGroup)
        {
            // Die Gutschriften in eine neue Tabelle übergeben.
            DataTable dtCreditNote = dtPostingIn.Clone();

            // Positionen in die neue Tabelle übergeben
            for (int iPosting = 0; iPosting < dtPostingIn.Rows.Count; iPosting++)
            {
                // Each row starts in its own new group, keyed by its invoiceFID.
                htInvoiceGroup.Add((Guid)dtPostingIn.Rows[iPosting]["invoiceFID"], Guid.NewGuid());

                // Which rows count as credit notes depends on the role: a payment debits a creditor's
                // invoice and credits a debtor's, so credit rows for a creditor and debit rows for a
                // debtor. These are moved out of the posting table.
                if ((!((bool)dtPostingIn.Rows[iPosting]["isDebit"]) && (personRole == TzPersonRole.Creditor)) ||
                    (((bool)dtPostingIn.Rows[iPosting]["isDebit"]) && (personRole == TzPersonRole.Debtor)))
                {
                    DataRow dr = dtPostingIn.Rows[iPosting];
                    dtCreditNote.ImportRow(dr);
                    dtPostingIn.Rows.Remove(dr);
                    // Steps back after removing a row so the next row is not skipped.
                    iPosting--;
                }
            }

            // Gutschriften anwenden --> entfernen
            for (int iCreditNote = 0; iCreditNote < dtCreditNote.Rows.Count; iCreditNote++)
            {
                DataRow drApplyCreditNote = null;
                // First choice is an invoice with exactly the credit's amount and payTypeFID. For
                // example, a credit of 50 cancels an invoice of 50, and both rows disappear.
                foreach (DataRow dr in dtPostingIn.Rows)
                {
                    if ((decimal)dr["amount"] != (decimal)dtCreditNote.Rows[iCreditNote]["amount"])
                    {
                        continue;
                    }
                    if ((int)dr["payTypeFID"] != (int)dtCreditNote.Rows[iCreditNote]["payTypeFID"])
                    {
                        continue;
                    }

                    // The credit note's group is merged into the matched invoice's group.
                    ChangeGroupID(htInvoiceGroup, htInvoiceGroup[(Guid)(dtCreditNote.Rows[iCreditNote]["invoiceFID"])],
                                                  htInvoiceGroup[(Guid)dr["invoiceFID"]]);

                    drApplyCreditNote = dr;
                    break;
                }

                // Fit an der Rechnung gefunden, Buchung entfernen
                if (drApplyCreditNote != null)
                {
                    dtPostingIn.Rows.Remove(drApplyCreditNote);
                    dtCreditNote.Rows.RemoveAt(iCreditNote);
                    iCreditNote--;
                    continue;
                }

                // With no exact match, the credit is charged against the largest invoice of the
                // same payTypeFID, and this repeats while invoices remain.
                while (dtPostingIn.Rows.Count > 0)
                {
                    // Grösste Rechnung suchen
                    DataRow drHighestInvoice = null;
                    foreach (DataRow dr in dtPostingIn.Select("", "amount DESC"))
                    {
                        if ((int)dr["payTypeFID"] == (int)dtCreditNote.Rows[iCreditNote]["payTypeFID"])
                        {
                            drHighestInvoice = dr;
                            break;
                        }
                    }

                    // No invoice shares the credit's payTypeFID.
                    if (drHighestInvoice == null)
                    {
                        // Alles aber Error abfangen in allen Fällen schon früher Überprüft worden sind
                        return TzCommandError.FAILCREGROUP;
                    }

                    drHighestInvoice["amount"] = (decimal)drHighestInvoice["amount"] - (decimal)dtCreditNote.Rows[iCreditNote]["amount"];
                    drHighestInvoice["fcAmount"] = (decimal)drHighestInvoice["fcAmount"] - (decimal)dtCreditNote.Rows[iCreditNote]["fcAmount"];

                    ChangeGroupID(htInvoiceGroup, htInvoiceGroup[(Guid)(dtCreditNote.Rows[iCreditNote]["invoiceFID"])],
                                                  htInvoiceGroup[(Guid)drHighestInvoice["invoiceFID"]]);

                    // An invoice driven below zero is used up. Its negative balance becomes the
                    // remaining credit, stored in the first credit row, and the next-largest
                    // invoice is tried. For example, a single credit of 120 against invoices of
                    // 100 and 50 leaves a credit of 20 and then an invoice of 30. A result of
                    // exactly 0 keeps the invoice with amount 0.
                    if ((decimal)drHighestInvoice["amount"] < 0)
                    {
                        dtCreditNote.Rows[0]["amount"] = -(decimal)drHighestInvoice["amount"];
                        dtCreditNote.Rows[0]["fcAmount"] = -(decimal)drHighestInvoice["fcAmount"];
                        dtPostingIn.Rows.Remove(drHighestInvoice);
                    }
                    else
                    {
                        dtCreditNote.Rows.RemoveAt(iCreditNote);
                        iCreditNote--;
                        break;
                    }
                }
            }

            // Credit that is still left, for example because the invoices ran out, fails the whole
            // party table.
            if (dtCreditNote.Rows.Count > 0)
            {
                // Rest der Gutschrift stimmt nicht mit den Rechnungen überein -> ErrorOut
                return TzCommandError.FAILCREGROUP;
            }
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Diese Funktion bildet Sammelbuchungen.
        /// In dieser Funktion ist auch die Sammelbuchung von Fremdwährung inbegrieffen.
        /// Beide benutzen die gleiche Funktion
        /// </summary>
        /// <param name="dtPostings"></param>
        /// <param name="boolCombineRoterES"></param>
        /// <param name="boolCombineFremwhrung"></param>
        internal static void CombinePayments(ref DataTable dtPostings,
                                             bool boolCombineRoterES,
                                             bool boolCombineFremwhrung, 
                                             bool boolCombineIBAN,
                                             ref Dictionary<Guid, Guid> htInvoiceGroup)
        {
            // Merges each later row into row i when row i's pay type is enabled by its flag. For
            // non-IBAN types a row joins if it has the same payTypeFID or the same payMethodFID;
            // for IBAN only payMethodFID counts. For example, RedSlip rows of 100 and 40 with
            // boolCombineRoterES become one row of 140. The absorbed row's invoices move into row
            // i's group.
            for (int i = 0; i < dtPostings.Rows.Count; i++)
            {
                TzPaymentType ptType = (TzPaymentType)dtPostings.Rows[i]["payTypeFID"];
                if ((boolCombineRoterES && (ptType == TzPaymentType.Orange1 || ptType == TzPaymentType.Orange2 || ptType == TzPaymentType.RedSlip)) ||
                    (boolCombineFremwhrung && ptType == TzPaymentType.Forex) || (boolCombineIBAN && ptType == TzPaymentType.IBAN))
                {
                    for (int j = i + 1; j < dtPostings.Rows.Count; j++)
                    {
                        if ((ptType != TzPaymentType.IBAN && (int)dtPostings.Rows[j]["payTypeFID"] == (int)dtPostings.Rows[i]["payTypeFID"]) 
                            || (int)dtPostings.Rows[j]["payMethodFID"] == (int)dtPostings.Rows[i]["payMethodFID"])
                        {
                            dtPostings.Rows[i]["amount"] = (decimal)dtPostings.Rows[i]["amount"] + (decimal)dtPostings.Rows[j]["amount"];
                            dtPostings.Rows[i]["fcAmount"] = (decimal)dtPostings.Rows[i]["fcAmount"] + (decimal)dtPostings.Rows[j]["fcAmount"];
                            ChangeGroupID(htInvoiceGroup, htInvoiceGroup[(Guid)(dtPostings.Rows[j]["invoiceFID"])],
                                                          htInvoiceGroup[(Guid)dtPostings.Rows[i]["invoiceFID"]]);
                            // Removing row j shifts the rest down, so j is stepped back.
                            dtPostings.Rows.RemoveAt(j);
                            j--;
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts every invoice currently in group oldID into group newID, which merges the two
        /// groups. When oldID equals newID nothing changes.
        /// </summary>
        private static void ChangeGroupID(Dictionary<Guid, Guid> htInvoiceGroup, Guid oldID, Guid newID)
        {
            List<Guid> keyList = new List<Guid>();

            // Matching keys are collected first and written afterwards, so the dictionary is never
            // written while its Keys are being enumerated.
            foreach (var key in htInvoiceGroup.Keys)
            {
                if (htInvoiceGroup[key] == oldID)
                {
                    keyList.Add(key);
                }
            }

            foreach (var keyR in keyList)
            {
                htInvoiceGroup[keyR] = newID;
            }
        }

        #endregion ... Prepare Postings ...
	}
}
