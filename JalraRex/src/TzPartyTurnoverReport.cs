using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// Turnover of the debtors or creditors (PersonRole) in a period: one row per party with the
	/// sums of its debit and credit postings on its party account from dateFrom to dateUntil (columns debitAmount,
	/// creditAmount, turnover: the side that raises the party's balance less the other side).
	/// Parties are chosen as in the party statement: by number range (or the bookmarked party),
	/// active ones unless includeInactive, with postings unless includeEmpty.
	/// </summary>
	internal abstract class TzPartyTurnoverReport : TzReportBase
	{
		protected abstract TzPersonRole PersonRole { get; }

		internal virtual TzDataViewEnum DataViewType { get { return TzDataViewEnum.PARTYDEBTORS; } }

		internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
		{
			TzCommandError retVal = base.CreateFilter(TZ_CI);
			if (retVal != TzCommandError.NONE) return retVal;

			DateTime dateFrom = DateTime.Now;
			DateTime dateUntil = DateTime.Now;
			retVal = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
			if (retVal != TzCommandError.NONE) return retVal;

			m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
			m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
			m_reportFilter.Columns.Add("includeInactive", typeof(bool));
			m_reportFilter.Columns.Add("includeEmpty", typeof(bool));
			m_reportFilter.Columns.Add("partyNumFrom", typeof(int));
			m_reportFilter.Columns.Add("partyNumTo", typeof(int));

			DataRow row = m_reportFilter.Rows[0];
			row["dateFrom"] = dateFrom;
			row["dateUntil"] = dateUntil;
			row["includeInactive"] = false;
			row["includeEmpty"] = false;
			// -1: no limit.
			row["partyNumFrom"] = -1;
			row["partyNumTo"] = -1;
			return TzCommandError.NONE;
		}

		internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
		{
			if ((int)FilterRow["partyNumTo"] > 0 && (int)FilterRow["partyNumTo"] < (int)FilterRow["partyNumFrom"])
				return TzCommandError.ERRINVALIDPARTYNUMBERINTERVAL;
			DateTime dateFrom = (DateTime)FilterRow["dateFrom"];
			DateTime dateUntil = (DateTime)FilterRow["dateUntil"];
			bool isDebtor = PersonRole == TzPersonRole.DEBITOR;

			TzDBManager dbManager = new TzDBManager(TZ_CI, TzTable.PTTABLE);
			dbManager.Criteria.Add(TzPartyFilter.CLIENTFID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true);
			TzDBDataViewManager dbDataViewManager = null;
			TzCommandError retVal = TzDBDataViewManager.GetInstance(TZ_CI, DataViewType, ref dbDataViewManager);
			if (retVal != TzCommandError.NONE) return retVal;
			dbDataViewManager.FillDBManager(dbManager, false);

			dbManager.Criteria.Add(isDebtor ? TzPartyFrnFilter.ISDEBITOR : TzPartyFrnFilter.ISCREDITOR, TzSQLOperator.EQUAL, true, true);
			if (!(bool)FilterRow["includeInactive"])
				dbManager.Criteria.Add(isDebtor ? TzPartyFrnFilter.ISDEACTIVATED : TzPartyFrnFilter.ISCREDITORDEACTIVATED, TzSQLOperator.EQUAL, false, true);
			if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "ReportSettings", 1, "partyFID", "System.Int32", "isTyped", "System.Boolean") == TzCommandError.NONE)
			{
				IsTyped = (bool)TZ_CI.ds_in.Tables["ReportSettings"].Rows[0]["isTyped"];
				dbManager.Criteria.Add(TzPartyFilter.FID, TzSQLOperator.EQUAL, (int)TZ_CI.ds_in.Tables["ReportSettings"].Rows[0]["partyFID"], true);
			}
			else
			{
				if ((int)FilterRow["partyNumFrom"] > 0)
					dbManager.Criteria.Add(TzPartyFilter.PARTYNUMBER, TzSQLOperator.MOREEQUAL, (int)FilterRow["partyNumFrom"], true);
				if ((int)FilterRow["partyNumTo"] > 0)
					dbManager.Criteria.Add(TzPartyFilter.PARTYNUMBER, TzSQLOperator.LOWEREQUAL, (int)FilterRow["partyNumTo"], true);
			}
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzPartyFilter.FID | TzPartyFilter.PARTYNUMBER | TzPartyFilter.VIRTUALFULLTYPENAME
				| TzPartyFilter.NAME | TzPartyFilter.ZIP | TzPartyFilter.CITY;
			dbManager.FrnFlt = dbManager.FrnFlt.Empty;
			dbManager.Order.Add(TzPartyFilter.PARTYNUMBER);
			retVal = dbManager.dbSelect(out m_dataMember);
			if (retVal != TzCommandError.NONE) return retVal;

			List<int> partyIds = new List<int>();
			foreach (DataRow party in m_dataMember.Rows)
				partyIds.Add((int)party["partyID"]);
			if (partyIds.Count == 0)
				partyIds.Add(-1);

			dbManager.Table = TzTable.PDTABLE;
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzPostingFilter.AMOUNT | TzPostingFilter.ISDEBIT;
			dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzPostingFrnFilter.PARTYFID;
			dbManager.Criteria.Add(new TzCriteriaItem(GetCriteria(TzAttributProvider.GetFullName(TzPostingFrnFilter.PARTYFID), GetInteravls(partyIds))));
			dbManager.Criteria.Add(TzPostingFrnFilter.DOCDATE, TzSQLOperator.MOREEQUAL, dateFrom, true);
			dbManager.Criteria.Add(TzPostingFrnFilter.DOCDATE, TzSQLOperator.LOWEREQUAL, dateUntil, true);
			dbManager.Criteria.Add(TzPostingFrnFilter.ACCOUNTTYPE, TzSQLOperator.EQUAL, (int)PersonRole, true);
			// Only the postings on the party account (its invoice's pay method account), as the party statement reads them.
			dbManager.Criteria.Add(TzPostingFrnFilter.INVOICELINKED, TzSQLOperator.EQUAL, true, true);
			// A deleted booking (DeleteTransaction keeps it marked) is in no turnover, as in no statement.
			dbManager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.EQUAL, false, true);
			DataTable dtPostings;
			retVal = dbManager.dbSelect(out dtPostings);
			if (retVal != TzCommandError.NONE) return retVal;

			Dictionary<int, decimal[]> sums = new Dictionary<int, decimal[]>();
			foreach (DataRow posting in dtPostings.Rows)
			{
				int partyId = (int)posting["partyFID"];
				if (!sums.TryGetValue(partyId, out decimal[] sum))
					sums[partyId] = sum = new decimal[2];
				sum[(bool)posting["isDebit"] ? 0 : 1] += (decimal)posting["amount"];
			}

			m_dataMember.Columns.Add("debitAmount", typeof(decimal));
			m_dataMember.Columns.Add("creditAmount", typeof(decimal));
			m_dataMember.Columns.Add("turnover", typeof(decimal));
			for (int i = m_dataMember.Rows.Count - 1; i >= 0; i--)
			{
				DataRow party = m_dataMember.Rows[i];
				if (!sums.TryGetValue((int)party["partyID"], out decimal[] sum))
				{
					if (!(bool)FilterRow["includeEmpty"])
					{
						m_dataMember.Rows.RemoveAt(i);
						continue;
					}
					sum = new decimal[2];
				}
				party["debitAmount"] = sum[0];
				party["creditAmount"] = sum[1];
				party["turnover"] = isDebtor ? sum[0] - sum[1] : sum[1] - sum[0];
			}
			return TzCommandError.NONE;
		}
	}
}
