/*
 * Stores and reads per-client default texts keyed by joker type and text index. bllSave checks
 * print write access and validates the incoming DefaultText table. SaveDefaultText then replaces
 * each row by deleting the stored entry and inserting it again unless its text is blank. bllGet
 * and GetTextByType both select from the same table for one client and leave the client column out
 * of the result. GetTextByType also filters by joker type and hands the table back to its caller
 * instead of adding it to the response.
 */
using System;
using System.Data;

using IxtaVik;

namespace JalraRex
{
	internal class OnDefaultText : SQLTransaction
	{

		internal static IxtaVik.TzCommandError bllSave(JalraRex.TzNetClient TZ_CI)
		{
			if (!TZ_CI.Access(IxtaVik.TzAccessArea.Print, IxtaVik.TzAccessMethod.Write ))
			{
				return TzCommandError.AccessRejected;
			}

			// Prüfung der eingehenden Daten auf:
			// Prüfung der Pflichtfelder
			// max. Feldlänge
			// Prüfung auf Einhaltung der max. Textlänge von 64 Zeichen

			TzCommandError TZ_CE = SQLTransaction.CheckOnInputValues( TZ_CI.ds_in, "DefaultText", -1, new object[] { "jokerTypeFID", "System.Int32",
				"textIndex", "System.Int32",
				"text", "System.String", 64 
			});

			if (TZ_CE != TzCommandError.Ok)
			{
				return TZ_CE;
			}

			TZ_CE = SaveDefaultText( TZ_CI, new TzDataTable(TZ_CI.ds_in.Tables["DefaultText"] ));

			return TZ_CE;
		}

		internal static IxtaVik.TzCommandError bllGet(JalraRex.TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError TZ_CE = IxtaVik.TzCommandError.Unknown;

			IxtaVik.TzDBManager TZ_DBM = new TzDBManager(TZ_CI, IxtaVik.TzTable.DefaultText);

			System.Data.DataTable dtDefaultText = null;
			
			TZ_DBM.SelFlt = TZ_DBM.SelFlt.All ^ IxtaVik.TzDefaultTextFilter.ClientFID; // alles außer Mandanten-Nr.

			TZ_DBM.Criteria.Add(IxtaVik.TzDefaultTextFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID, true);

			TZ_CE = TZ_DBM.dbSelect(out dtDefaultText);

			if (TZ_CE != IxtaVik.TzCommandError.Ok)
			{
				return TZ_CE;
			}


			TZ_CI.AddOutTable(dtDefaultText, null, true);
			
			return TZ_CE;
		}

		internal static IxtaVik.TzCommandError SaveDefaultText(JalraRex.TzNetClient TZ_CI, TzDataTable dtDefaultText )
		{
			IxtaVik.TzCommandError TZ_CE = IxtaVik.TzCommandError.Unknown;

			IxtaVik.TzDBManager TZ_DBM = new TzDBManager(TZ_CI, IxtaVik.TzTable.DefaultText);

			System.Data.DataTable dt = null;

			// Each row acts as an upsert on client, joker type and text index: the stored entry is
			// deleted first, then reinserted only for non-blank text, so a blank or whitespace
			// text removes the entry. Example: jokerTypeFID 3, textIndex 1, text "  " deletes the
			// stored text and inserts nothing.
			foreach (TzDataRow tzRow in dtDefaultText.Rows)
			{
				TZ_DBM.Reset();
				TZ_DBM.Table = IxtaVik.TzTable.DefaultText;

                TZ_DBM.Criteria.Add(IxtaVik.TzDefaultTextFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID, true);
				TZ_DBM.Criteria.Add(IxtaVik.TzDefaultTextFilter.JokerTypeFID, IxtaVik.TzSQLOperator.Equal, tzRow[IxtaVik.TzDefaultTextFilter.JokerTypeFID].Value, true);
				TZ_DBM.Criteria.Add(IxtaVik.TzDefaultTextFilter.TextIndex, IxtaVik.TzSQLOperator.Equal, tzRow[IxtaVik.TzDefaultTextFilter.TextIndex].Value, true);

				TZ_CE = TZ_DBM.dbDelete();
				// A failed delete or insert stops the loop at once, and rows handled before it are
				// not undone here. With no rows the loop never runs and the initial Unknown is
				// returned.
				if (TZ_CE != IxtaVik.TzCommandError.Ok)
				{
					return TZ_CE;
				}

				// wenn Wert nicht leer ist, ist es ein Standardtext
				if (tzRow[IxtaVik.TzDefaultTextFilter.Text].StringTrimValue != string.Empty)
				{
					TZ_DBM.Reset();
					TZ_DBM.Table = IxtaVik.TzTable.DefaultText;
					TZ_DBM.DataRow = tzRow;

    				// The client column is always set from the caller, whatever the input row
    				// holds.
    				TZ_DBM.DataRow[IxtaVik.TzDefaultTextFilter.ClientFID].Value = TZ_CI.ClientID;

					TZ_CE = TZ_DBM.dbInsert(out dt);
					if (TZ_CE != IxtaVik.TzCommandError.Ok)
					{
						return TZ_CE;
					}
				}
			}

			return TZ_CE;
		}

		/// <summary>
		/// Liefert die Standardtexte zu einem Jokertyp
		/// </summary>
		/// <param name="dtDefaultText">Ausgabe DefaultText-DataTable</param>
		internal static IxtaVik.TzCommandError GetTextByType(JalraRex.TzNetClient TZ_CI, IxtaVik.TzJokerType jokerType, ref System.Data.DataTable dtDefaultText, int clientID = -1)
		{
			TzCommandError tzCommandError = TzCommandError.Ok;

			// -1 means no client was given, so the caller's own client is used.
			if (clientID == -1)
			{
				clientID = TZ_CI.ClientID;
			}

			TzDBManager TZ_DBM = new TzDBManager(TZ_CI, TzTable.DefaultText);

			dtDefaultText = null;

			TZ_DBM.SelFlt = TZ_DBM.SelFlt.All ^ IxtaVik.TzDefaultTextFilter.ClientFID; // alles außer Mandanten-Nr.

			TZ_DBM.Criteria.Add(IxtaVik.TzDefaultTextFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, clientID, true);
			TZ_DBM.Criteria.Add(IxtaVik.TzDefaultTextFilter.JokerTypeFID, IxtaVik.TzSQLOperator.Equal, (int)jokerType, true);

			tzCommandError = TZ_DBM.dbSelect(out dtDefaultText);

			return tzCommandError;
		}

	}
}
