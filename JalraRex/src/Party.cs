using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>Balances of parties (debtors, creditors) as the party statements need them.</summary>
	internal static class Party
	{
		/// <summary>
		/// The carried-forward balance of each party per invoice currency before date: its
		/// invoice-linked postings (clearings left out) of the role dated before date, the side
		/// that raises the role's balance (debit for debtors, credit for creditors) counted positive, VAT included. partyCriteria selects the parties (an SQL
		/// condition on the party table). dt gets partyFID, currencyFID, isoCode, balanceCF and
		/// balanceCFFC, one row for each party and currency that has such postings at any date (the
		/// statement lists a party's postings of a period by these currencies).
		/// </summary>
		internal static TzCommandError GetPartyCurrencyBalanceCF(TzNetClient TZ_CI, TzPersonRole role, DateTime date, string partyCriteria, ref DataTable dt)
		{
			TzDBManager dbManager = new TzDBManager(TZ_CI, TzTable.PTTABLE);
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzPartyFilter.FID;
			dbManager.Criteria.Add(TzPartyFilter.CLIENTFID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true);
			dbManager.Criteria.Add(new TzCriteriaItem(partyCriteria));
			DataTable parties;
			TzCommandError err = dbManager.dbSelect(out parties);
			if (err != TzCommandError.NONE)
				return err;

			dt = new DataTable("PartyCurrencyBalanceCF");
			dt.Columns.Add("partyFID", typeof(int));
			dt.Columns.Add("currencyFID", typeof(int));
			dt.Columns.Add("isoCode", typeof(string));
			dt.Columns.Add("balanceCF", typeof(decimal));
			dt.Columns.Add("balanceCFFC", typeof(decimal));
			if (parties.Rows.Count == 0)
				return TzCommandError.NONE;

			DataTable postings;
			dbManager = new TzDBManager(TZ_CI, TzTable.PDTABLE);
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzPostingFilter.AMOUNT | TzPostingFilter.FCAmount | TzPostingFilter.ISDEBIT | TzPostingFilter.VATAMOUNT | TzPostingFilter.VATFCAmount;
			dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzPostingFrnFilter.PARTYFID | TzPostingFrnFilter.INVOICECURRENCYFID | TzPostingFrnFilter.DOCDATE;
			dbManager.Criteria.Add(TzPostingFrnFilter.PARTYFID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(parties, TzPartyFilter.FID), true);
			dbManager.Criteria.Add(TzPostingFrnFilter.ACCOUNTTYPE, TzSQLOperator.EQUAL, (int)role, true);
			dbManager.Criteria.Add(TzPostingFrnFilter.INVOICELINKED, TzSQLOperator.EQUAL, true, true);
			dbManager.Criteria.Add(TzPostingFrnFilter.INVOICECLEARING, TzSQLOperator.EQUAL, false, true);
			dbManager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.EQUAL, false, true);
			err = dbManager.dbSelect(out postings);
			if (err != TzCommandError.NONE)
				return err;

			Dictionary<string, DataRow> balances = new Dictionary<string, DataRow>();
			foreach (DataRow posting in postings.Rows)
			{
				int partyFID = Convert.ToInt32(posting["partyFID"]);
				int currencyFID = Convert.ToInt32(posting["invoiceCurrencyFID"]);
				string key = partyFID + "/" + currencyFID;
				DataRow balance;
				if (!balances.TryGetValue(key, out balance))
				{
					balance = dt.Rows.Add(partyFID, currencyFID, string.Empty, decimal.Zero, decimal.Zero);
					balances.Add(key, balance);
				}
				if (Convert.ToDateTime(posting["docDate"]) >= date.Date)
					continue;
				bool raises = (bool)posting["isDebit"] == (role == TzPersonRole.DEBITOR);
				decimal amount = Convert.ToDecimal(posting["amount"]) + Convert.ToDecimal(posting["vatAmount"]);
				decimal fcAmount = Convert.ToDecimal(posting["fcAmount"]) + Convert.ToDecimal(posting["vatFcAmount"]);
				balance["balanceCF"] = (decimal)balance["balanceCF"] + (raises ? amount : -amount);
				balance["balanceCFFC"] = (decimal)balance["balanceCFFC"] + (raises ? fcAmount : -fcAmount);
			}
			if (dt.Rows.Count == 0)
				return TzCommandError.NONE;

			DataTable currencies;
			dbManager = new TzDBManager(TZ_CI, TzTable.Currency);
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzCurrencyFilter.ID | TzCurrencyFilter.Isocode;
			dbManager.Criteria.Add(TzCurrencyFilter.ID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(dt, "currencyFID"), true);
			err = dbManager.dbSelect(out currencies);
			if (err != TzCommandError.NONE)
				return err;
			foreach (DataRow currency in currencies.Rows)
				foreach (DataRow balance in dt.Select("currencyFID = " + Convert.ToInt32(currency[0])))
					balance["isoCode"] = currency[1];
			return TzCommandError.NONE;
		}
	}
}
