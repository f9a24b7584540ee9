/*
 * Builds an account statement as rows of a DataTable: for each requested account, an
 * opening-balance row followed by its postings in the date range, each with a running balance in
 * local and foreign currency. GetStatement first reads fiscal years, display strings, the
 * accounts, the default currency and optional settings, then selects every posting that touches a
 * listed account as main or counter account and sorts them into per-account buckets. Opening
 * balances come from the prior year's balance rows, the account's stored starting balance, or
 * Account.SelectAccountsBalanceByDate for a cost center or a partial period. One TzDBManager is
 * reused for every query, each setting its table, fields and criteria before dbSelect. A failed
 * call returns its error at once, leaving whatever rows were already added in dtRetPostings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	internal partial class OnAT : TransactionCommon
	{
		/// <summary>
		/// Retrieves the list
		/// </summary>
		internal static TzCommandError GetStatement(TzNetClient TZ_CI, int topValue, IList accIDlist, int costCenterFID, DateTime dateFrom, DateTime dateUntil, DataTable dtSettings, bool useDVManager, bool includeCCPostings, ref DataTable dtRetPostings)
		{
			TzCommandError err = TzCommandError.dbNoError;

			// An empty account list fails with clAccountNotFound before any query is made.
			if (accIDlist.Count <= 0)
				return TzCommandError.clAccountNotFound;

			TzDataTable dtData = null;
			TzDBManager dbm = new TzDBManager(TZ_CI, false);

			//prepare for this kind of selections to be able to calculate CC amounts
			if (costCenterFID != -1)
				includeCCPostings = true;

			// Fybr
			TzDataRow soughtFY = null;
			// soughtFY ends as the last fiscal year lying wholly before dateFrom; lastFY ends as
			// the year the loop stopped at, which is the first year not wholly before dateFrom, or
			// the final year if all are.
			TzDataRow lastFY = null;

			TzDataTable dtFbry = null;
			dbm.Table = TzTable.Fiscalyear;
			dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ID | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.DateUntil;
			dbm.Criteria.Add(TzFiscalYearFilter.ClientNo, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			// Ordering by DateFrom is what lets the loop below stop at the first year that reaches
			// dateFrom.
			dbm.Order.Add(TzFiscalYearFilter.DateFrom);
			err = dbm.dbSelect(out dtFbry);
			if (err != TzCommandError.dbNoError)
				return err;

			bool startingBalance = false;

			foreach (TzDataRow fbyr in dtFbry.Rows)
			{
				lastFY = fbyr;

				// Example: with years A, B, C in order and dateFrom inside C, A and B both start
				// and end before dateFrom and become soughtFY in turn; C fails the test, so the
				// loop breaks with lastFY = C and soughtFY = B.
				if (!(fbyr[TzFiscalYearFilter.DateFrom].DateValue < dateFrom.Date && fbyr[TzFiscalYearFilter.DateUntil].DateValue < dateFrom.Date))	//over soft year end
					break;

				soughtFY = fbyr;
			}

			// startingBalance is true when no earlier year exists, or when every year ends before
			// dateFrom so lastFY and soughtFY are the same row; it makes the opening balance use
			// the account's stored starting balance instead of the prior year's balance rows.
			startingBalance = soughtFY == null || lastFY.ID == soughtFY.ID;
			if (soughtFY == null)
			{
				startingBalance = true;
				// With no year wholly before dateFrom, the first fiscal year is used as soughtFY
				// so the balance query below still has an ID.
				soughtFY = dtFbry.Rows[0];
			}

			string defaultTitle = string.Empty;
			DataTable dtTmp = null;
			// defaultTitle becomes the text of each account's opening-balance row.
			err = TZ_CI.dbGetStringByID(balanceCFstringID, ref dtTmp, ref defaultTitle);
			if (err != TzCommandError.dbNoError)
				return err;

			string debits = "Postings";
			dtTmp = null;
			// debits keeps "Postings" unless the lookup replaces it; it ends the text of every
			// monthly summary row.
			err = TZ_CI.dbGetStringByID(positngStringID, ref dtTmp, ref debits);
			if (err != TzCommandError.dbNoError)
				return err;

			//get accounts ordered by code
			TzDataTable dtAccounts = null;
			dbm.Table = TzTable.Account;
			// The account select brings the type, stored starting balances, codes, names and
			// currency details used to build each account's rows; ordering by code sets the order
			// of accounts in the result.
			dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.ID | TzAccountFilter.AccTypeFID | TzAccountFilter.StartingBalance | TzAccountFilter.StartingBalanceFC | TzAccountFilter.Code | TzAccountFilter.Name | TzAccountFilter.Name2;
			dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.Code | TzAccountFrnFilter.CurrencyCode | TzAccountFrnFilter.CurrencyUnit | TzAccountFrnFilter.CurrencyFID | TzAccountFrnFilter.NoAccDetails | TzAccountFrnFilter.AccountCheck | TzAccountFrnFilter.IsInvisible;
			if (accIDlist.Count > 0)
				dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.In, accIDlist, true);
			else
				dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, -1, true);
			dbm.SetParam(TzFieldParam.FiscalYearID, TZ_CI.FiscalYearID);
			dbm.Order.Add(TzAccountFrnFilter.Code);

			err = dbm.dbSelect(out dtAccounts);
			if (err != TzCommandError.dbNoError)
				return err;

			// Accounts marked invisible are dropped when the user lacks Invisible access on
			// Accounts; i-- makes the loop re-check the row that slides into the removed slot.
			bool hideInvisibleAccounts = false;
			//licence check
			for (int i = 0; i < dtAccounts.Rows.Count; i++)
				if (dtAccounts.Rows[i][TzAccountFrnFilter.IsInvisible].BooleanValue && !TZ_CI.Access(TzAccessArea.Accounts, TzAccessMethod.Invisible))
				{
					hideInvisibleAccounts = true;
					dtAccounts.Rows.RemoveAt(i--);
				}
			// If the removal emptied the list, the call fails with clNoLicence; a list that is
			// empty with nothing removed returns success further down.
			if (hideInvisibleAccounts && dtAccounts.Rows.Count == 0)
				return TzCommandError.clNoLicence;

			// master data
			TzDataTable dtMasterData = null;
			dbm.Table = TzTable.MasterData;
			dbm.SelFlt = dbm.SelFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
			dbm.Criteria.Add(TzIsDefaultFilter.ClientNo, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			err = dbm.dbSelect(out dtMasterData);
			if (err != TzCommandError.dbNoError)
				return err;
			// kcCurrencyFID is the client's default currency, read from the first master data row;
			// an account in this currency is flagged isKCAccount and its foreign-currency balance
			// is kept equal to the local one.
			int kcCurrencyFID = (int)dtMasterData.Rows[0]["isDefaultCurrencyFID"];

			//get dates
			DateTime fyDateFrom = lastFY[TzFiscalYearFilter.DateFrom].DateValue;
			// These bounds of lastFY decide below whether activity between the year start and
			// dateFrom must be added to the opening balance.
			DateTime fyDateUntil = lastFY[TzFiscalYearFilter.DateUntil].DateValue;

			//get additional settings
			bool newPagePerAccount = false;
			bool suppressDetail = false;
			bool suppressInvisible = false;
			bool includeEmpty = true;
			int coaFID = -1;
			// Without a settings table the defaults stand: no detail suppression, invisible
			// postings and empty accounts included, no chart of accounts. With one, only its first
			// row is read, and each column is read with a direct cast, so each must hold a value.
			if (dtSettings != null)
			{
				newPagePerAccount = (bool)dtSettings.Rows[0]["newPagePerAccount"];
				includeEmpty = (bool)dtSettings.Rows[0]["includeEmpty"];
				suppressDetail = (bool)dtSettings.Rows[0]["suppressDetail"];
				suppressInvisible = (bool)dtSettings.Rows[0]["suppressInvisible"];
				coaFID = (int)dtSettings.Rows[0]["coaFID"];
			}

			// pre-select Accounts		-- works better if we select only these accounts that meet the criteria 
			int totalAccounts = dtAccounts.Rows.Count;

			// err is dbNoError here, so an empty account set returns success without touching
			// dtRetPostings.
			if (totalAccounts == 0)
				return err;


			// PrepareDBM gets topValue; the posting fields below are or-ed onto whatever SelFlt
			// and FrnFlt it leaves.
			PrepareDBM(ref dbm, topValue);
			// The posting columns the statement reads below.
			dbm.SelFlt = dbm.SelFlt | TzPostingFilter.MainAccountFID | TzPostingFilter.CounterAccountFID | TzPostingFilter.TransactionFID | TzPostingFilter.Text | TzPostingFilter.IsDebit
				| TzPostingFilter.Amount | TzPostingFilter.FCAmount | TzPostingFilter.VATAmount | TzPostingFilter.VATFCAmount | TzPostingFilter.PostingTypeFID;
			dbm.FrnFlt = dbm.FrnFlt | TzPostingFrnFilter.DocumentDate | TzPostingFrnFilter.DocNum | TzPostingFrnFilter.ContraAccountNum | TzPostingFrnFilter.VatCode;

			// fieldsFlt records the posting columns selected so far; it is widened below and, when
			// the caller passes no table, defines the result schema.
			TzFilter fieldsFlt = TzFilter.EmptyFilter | dbm.SelFlt | dbm.FrnFlt;

			// filter the data
			dbm.Criteria.BeginGroup();
			// A posting qualifies when the account list holds its main account or its counter
			// account, so a transfer between two listed accounts arrives once and is placed in
			// both buckets later.
			if (accIDlist.Count > 0)
				dbm.Criteria.Add(TzPostingFilter.MainAccountFID, TzSQLOperator.In, accIDlist, true);
			else
				dbm.Criteria.Add(TzPostingFilter.MainAccountFID, TzSQLOperator.Equal, -1, true);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
			if (accIDlist.Count > 0)
				dbm.Criteria.Add(TzPostingFilter.CounterAccountFID, TzSQLOperator.In, accIDlist, true);
			else
				dbm.Criteria.Add(TzPostingFilter.CounterAccountFID, TzSQLOperator.Equal, -1, true);
			dbm.Criteria.EndGroup();
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
			// Both date bounds are inclusive.
			dbm.Criteria.Add(TzPostingFrnFilter.DocumentDate, TzSQLOperator.GreaterEqual, dateFrom, true);
			dbm.Criteria.Add(TzPostingFrnFilter.DocumentDate, TzSQLOperator.LessEqual, dateUntil, true);
			// A deleted transaction (DeleteTransaction keeps it marked, its balances taken back) is in no statement.
			dbm.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.Equal, false, true);
			// With suppressInvisible, visible postings stay; invisible ones stay only if they are
			// not carry-forwards and fall exactly on dateFrom or dateUntil, or if they are
			// carry-forwards matched by the VatSplitDate group, which tests for a date after
			// dateUntil or before dateFrom.
			if (suppressInvisible)
			{
				dbm.Criteria.BeginGroup();
				dbm.Criteria.Add(TzPostingFilter.IsInvisible, TzSQLOperator.Equal, false, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbm.Criteria.BeginGroup();
				dbm.Criteria.Add(TzPostingFilter.IsInvisible, TzSQLOperator.Equal, true, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
				dbm.Criteria.Add(TzPostingFrnFilter.isCarryForward, TzSQLOperator.Equal, false, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
				dbm.Criteria.BeginGroup();
				dbm.Criteria.Add(TzPostingFrnFilter.DocumentDate, TzSQLOperator.Equal, dateUntil, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbm.Criteria.Add(TzPostingFrnFilter.DocumentDate, TzSQLOperator.Equal, dateFrom, true);
				dbm.Criteria.EndGroup();
				dbm.Criteria.EndGroup();
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbm.Criteria.BeginGroup();
				dbm.Criteria.Add(TzPostingFilter.IsInvisible, TzSQLOperator.Equal, true, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
				dbm.Criteria.Add(TzPostingFrnFilter.isCarryForward, TzSQLOperator.Equal, true, true);
				dbm.Criteria.BeginGroup();
				dbm.Criteria.Add(TzPostingFrnFilter.VatSplitDate, TzSQLOperator.Greater, dateUntil, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbm.Criteria.Add(TzPostingFrnFilter.VatSplitDate, TzSQLOperator.Less, dateFrom, true);
				dbm.Criteria.EndGroup();
				dbm.Criteria.EndGroup();
				dbm.Criteria.EndGroup();
			}
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
			// Cost-center-accounting postings are left out unless asked for or a cost center is
			// selected, the latter having forced includeCCPostings on above.
			if (!includeCCPostings)
				dbm.Criteria.Add(TzPostingFilter.PostingTypeFID, TzSQLOperator.NotEqual, (int)TzPostingTypeEnum.PostCostCenterAccounting, true);
			// A selected cost center narrows the postings to that center; -1 means no cost center.
			if (costCenterFID != -1)
				dbm.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.Equal, costCenterFID, true);

			// The running balance, the reset dates of income and expense accounts and the monthly
			// grouping below all depend on this order of date, then reference number, then
			// transaction.
			dbm.Order.Add(TzPostingFrnFilter.DocumentDate);
			dbm.Order.Add(TzPostingFrnFilter.ReferenceNo);
			dbm.Order.Add(TzPostingFilter.TransactionFID);

			TzDBDataViewManager dvm = null;
			// With useDVManager the Posting data view manager adds its own criteria; otherwise
			// only postings whose account type is active and has AccTypeBalance false are kept.
			if (useDVManager)
			{
				err = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.Posting, ref dvm);
				if (err != TzCommandError.dbNoError)
					return err;

				dvm.FillDBManagerCriteria(dbm);
			}
			else
			{
				dbm.Criteria.Add(TzPostingFrnFilter.AccTypeIsActive, TzSQLOperator.Equal, true, true);
				dbm.Criteria.Add(TzPostingFrnFilter.AccTypeBalance, TzSQLOperator.Equal, false, true);
			}

			err = dbm.dbSelect(out dtData);
			if (err != TzCommandError.dbNoError)
				return err;

			// These columns join fieldsFlt for the result schema only; the posting select has
			// already run without them.
			fieldsFlt |= TzFilter.EmptyFilter | TzPostingFrnFilter.MainAccountCode | TzPostingFrnFilter.MainAccountName | TzPostingFrnFilter.MainAccountName2 | TzPostingFrnFilter.CounterAccountCode | TzPostingFrnFilter.CounterAccountName | TzPostingFrnFilter.CounterAccountName2 | TzPostingFrnFilter.IsDebitTransaction | TzPostingFrnFilter.IsBILTransaction | TzPostingFrnFilter.DCCurrencyCode | TzPostingFrnFilter.KCAmount | TzPostingFrnFilter.DCAmount | TzPostingFrnFilter.DCVatAmount | TzPostingFrnFilter.KCVatAmount;

			//filter the retPostings structure
			if (dtRetPostings == null)
			{
				// A table passed in by the caller is used as it is, so it must already have every
				// column written below.
				fieldsFlt |= TzFilter.EmptyFilter | TzPostingFrnFilter.VatCode;
				// The columns the statement writes into its rows.
				fieldsFlt |= TzFilter.EmptyFilter | TzPostingFrnFilter.DebitAmount | TzPostingFrnFilter.CreditAmount | TzPostingFrnFilter.DebitFcAmount | TzPostingFrnFilter.CreditFcAmount
					| TzPostingFrnFilter.GrossAmount | TzPostingFrnFilter.GrossFcAmount | TzPostingFrnFilter.Balance | TzPostingFrnFilter.BalanceFC | TzPostingFrnFilter.IsKCAccount
					| TzPostingFrnFilter.AccountCode | TzPostingFrnFilter.AccountName | TzPostingFrnFilter.AccountName2 | TzPostingFrnFilter.CurrencyCode | TzPostingFrnFilter.CurrencyFID
					| TzPostingFilter.IsInvisible | TzPostingFilter.IsCFPosting | TzPostingFilter.ExchangeRate | TzPostingFilter.MODIFYDATE;
				TzDataRow row = new TzDataRow(TzTable.Postings);
				// The result schema is built from the Postings table definition, limited to the
				// columns in fieldsFlt.
				dtRetPostings = row.CreateTableSchema(fieldsFlt);
			}

			DataTable dtCOATV = null;
			// With a chart of accounts in the settings, its rows supply the names shown for each
			// account.
			if (coaFID != -1)
			{
				dbm.Table = TzTable.ChartOfAcc;
				// The chart's names of the accounts, which replace the accounts' own below.
				dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.AccountFID | TzCOATreeViewFilter.ID | TzCOATreeViewFilter.AccLayoutTypePath | TzCOATreeViewFilter.Name | TzCOATreeViewFilter.Name2;
				dbm.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, coaFID, true);
				err = dbm.dbSelect(out dtCOATV);
				if (err != TzCommandError.dbNoError)
					return err;
			}

			// store the postings in dictionaries for efficient retrieval
			Dictionary<int, List<TzDataRow>> dictPostings = new Dictionary<int, List<TzDataRow>>(totalAccounts);
			// Every remaining account gets an empty bucket up front, so dictPostings[accountID] in
			// the account loop always finds an entry.
			for (int m = 0; m < totalAccounts; ++m)
			{
				int accID = dtAccounts.Rows[m]["accountID"].IntValue;
				dictPostings.Add(accID, new List<TzDataRow>());
			}

			for (int rowCount = 0; rowCount < dtData.Rows.Count; rowCount++)
			{
				TzDataRow dr = dtData.Rows[rowCount];
				int mainAccFID = dr[TzPostingFilter.MainAccountFID].IntValue;
				int counterAccFID = dr[TzPostingFilter.CounterAccountFID].IntValue;

				if (dictPostings.ContainsKey(mainAccFID))
				{
					dictPostings[mainAccFID].Add(dr);
				}

				// A posting goes into its main account's bucket and, when it has a different
				// counter account (-1 means none), into that account's bucket too; a posting whose
				// accounts have no bucket, such as hidden invisible ones, is dropped.
				if (counterAccFID != -1 && counterAccFID != mainAccFID)
					if (dictPostings.ContainsKey(counterAccFID))
					{
						dictPostings[counterAccFID].Add(dr);
					}
			}

			DataTable dtBal = null;
			Dictionary<int, DataRow> dictBal = new Dictionary<int, DataRow>();

			DataTable dtResCF = null;
			Dictionary<int, DataRow> dictResCF = new Dictionary<int, DataRow>();

			//add the start balance posting
			if (costCenterFID == -1)
			{
				// Balance rows are read only when no cost center is selected; with one, opening
				// balances come from Account.SelectAccountsBalanceByDate instead.
				dbm.Table = TzTable.Balance;
				dbm.SelFlt = dbm.SelFlt.Empty | TzBalanceFilter.AmountDebit | TzBalanceFilter.AmountDebitFC | TzBalanceFilter.AmountCredit | TzBalanceFilter.AmountCreditFC | TzBalanceFilter.AccountFID;
				if (accIDlist.Count > 0)
					dbm.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.In, accIDlist, true);
				else
					dbm.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.Equal, -1, true);

				// dictBal feeds the opening balance below: the balances of the year before
				// (soughtFY), where every account has its row.
				dbm.Criteria.Add(TzBalanceFilter.CostCenterFID, TzSQLOperator.Equal, soughtFY.ID, true);
				err = dbm.dbSelect(out dtBal);
				if (err != TzCommandError.dbNoError)
					return err;

				foreach (DataRow dr in dtBal.Rows)
				{
					// Add throws on a second row for the same account, so the query must return at
					// most one balance row per account.
					dictBal.Add((int)dr["accountFID"], dr);
				}

				dbm.Table = TzTable.Balance;
				dbm.SelFlt = dbm.SelFlt.Empty | TzBalanceFilter.ResultCFDebit | TzBalanceFilter.ResultCFCredit | TzBalanceFilter.AccountFID;
				if (accIDlist.Count > 0)
					dbm.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.In, accIDlist, true);
				else
					dbm.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.Equal, -1, true);

				// Result carry-forward amounts are read only for MainGroup and NoLevel accounts,
				// from the session's fiscal year, and are added to NoLevel opening balances below.
				dbm.Criteria.Add(TzBalanceFrnFilter.DTAccTypeFID, TzSQLOperator.In, new int[]{(int)TzAccountTypeEnum.MainGroup,(int)TzAccountTypeEnum.NoLevel}, true);
				dbm.Criteria.Add(TzBalanceFilter.CostCenterFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
				err = dbm.dbSelect(out dtResCF);
				if (err != TzCommandError.dbNoError)
					return err;

				foreach (DataRow dr in dtResCF.Rows)
				{
					dictResCF.Add((int)dr["accountFID"], dr);
				}
			}

			// add for each account postings in correct order
			for (int accountIndex = 0; accountIndex < totalAccounts; ++accountIndex)
			{
				TzDataRow acc = dtAccounts.Rows[accountIndex];

				var accountID = acc["accountID"].IntValue;
				var accountType = (TzAccountTypeEnum)acc["accTypeFID"].IntValue;
				var code = acc["code"].StringValue;
				var name = acc["name"].StringValue;
				var name2 = acc["name2"].StringValue;
				var currencyCode = acc["currencyCode"].StringValue;
				var fromAccountID = acc["accountID"].IntValue;
				var currencyFID = acc["currencyFID"].IntValue;

				if (dtCOATV != null)
				{
					// The first chart row for the account overrides name and name2; an account
					// absent from the chart keeps its own names.
					DataRow[] rows = dtCOATV.Select("accountFID = " + fromAccountID);
					if (rows.Length != 0)
					{
						name = (string)rows[0]["name"];
						name2 = (string)rows[0]["name2"];
					}
				}

				// Only MainGroup and NoLevel accounts get a brought-forward balance here; other
				// types start from zero, plus any activity added for a partial period.
				decimal startBalance = 0;
				decimal startBalanceFC = 0;

				DataTable dtSB = null;
				TzDataRow drSB = null;
				//check first starting balancses
				if (accountType == TzAccountTypeEnum.MainGroup || accountType == TzAccountTypeEnum.NoLevel)
				{
					if (costCenterFID == -1)
					{
						if (!startingBalance)
						{
							// dictBal must hold the account, since the indexer throws otherwise;
							// the prior year's debits and credits are added to the account's
							// stored starting balance.
							drSB = new TzDataRow(dictBal[accountID]);
							if (accountType == TzAccountTypeEnum.MainGroup)
							{
								// Example: starting balance 100, prior debit 50 and credit 20 give
								// 100 + 50 - 20 = 130 for a MainGroup account.
								startBalance = acc["startingBalance"].DecimalValue + drSB["amountDebit"].DecimalValue - drSB["amountCredit"].DecimalValue;
								startBalanceFC = acc["startingBalanceFC"].DecimalValue + drSB["amountDebitFC"].DecimalValue - drSB["amountCreditFC"].DecimalValue;
							}
							else
							{
								// NoLevel accounts count credits as positive: the same 100, 50 and
								// 20 give 100 + 20 - 50 = 70, before the result carry-forward is
								// added.
								startBalance = acc["startingBalance"].DecimalValue + drSB["amountCredit"].DecimalValue - drSB["amountDebit"].DecimalValue;
								startBalanceFC = acc["startingBalanceFC"].DecimalValue + drSB["amountCreditFC"].DecimalValue - drSB["amountDebitFC"].DecimalValue;
								drSB = new TzDataRow(dictResCF[accountID]);
								startBalance += drSB["resultCFCreditAmount"].DecimalValue - drSB["resultCFDebitAmount"].DecimalValue;
								startBalanceFC += drSB["resultCFCreditAmount"].DecimalValue - drSB["resultCFDebitAmount"].DecimalValue;
							}
						}
						else
						{
							// With no usable prior year, the account's stored starting balance is
							// the opening balance.
							startBalance = acc["startingBalance"].DecimalValue;
							startBalanceFC = acc["startingBalanceFC"].DecimalValue;
						}
					}
					else
					{
						// For a cost center, the opening is the account's balance in that cost
						// center from the earliest SQL date up to the start of lastFY; the foreign
						// amount mirrors the local one for default-currency accounts.
						err = Account.SelectAccountsBalanceByDate(TZ_CI, ref dtSB, System.Data.SqlTypes.SqlDateTime.MinValue.Value, fyDateFrom, true, true, accountID.ToString(), costCenterFID);
						if (err != TzCommandError.dbNoError)
							return err;
						drSB = new TzDataRow(dtSB.Rows[0]);
						startBalance += drSB["balance"].DecimalValue;
						if (kcCurrencyFID == currencyFID)
							startBalanceFC = startBalance;
						else
							startBalanceFC += drSB["balanceFC"].DecimalValue;
					}
				}


				// fill out the starting balance postingID

				//do we need to add the activities prior our dateFrom ??
				if (dateFrom.Date != fyDateFrom.Date || dateUntil.Date != fyDateUntil.Date)
				{
					//we need to add this activity to our base - starting balance
					//now - if the account is the type "0,1,2" we do not need to sum all previos activities
					//we can easily use accountReport chain and those data has to be fully consistent
					//but for the type "2,3" we have to calculate that on the fly
					err = Account.SelectAccountsBalanceByDate(TZ_CI, ref dtSB, fyDateFrom, dateFrom, true, true, accountID.ToString(), costCenterFID);
					if (err != TzCommandError.dbNoError)
						return err;

					drSB = new TzDataRow(dtSB.Rows[0]);
					startBalance += drSB["balance"].DecimalValue;
					if (kcCurrencyFID == currencyFID)
						startBalanceFC = startBalance;
					else
						startBalanceFC += drSB["balanceFC"].DecimalValue;
				}

				// starting balance +- previous debit/credit entries
				List<TzDataRow> postingList = dictPostings[accountID];

				// The opening row is built for every account but added only if includeEmpty is set
				// or it carries a balance; otherwise the first posting with an amount adds it, so
				// an account with nothing to show yields no rows.
				DataRow dr = dtRetPostings.NewRow();
				dr["transactionFID"] = Guid.Empty;	//it can create an issue in the reports
				dr["balance"] = startBalance;
				dr["balanceFC"] = startBalanceFC;
				dr["currencyFID"] = currencyFID;
				dr["text"] = defaultTitle;
				dr["docDate"] = dateFrom;
				dr["accountFID"] = fromAccountID;
				dr["accountCode"] = code;
				dr["accountName"] = name;
				dr["accountName2"] = name2;
				dr["currencyCode"] = currencyCode;
				dr["isInvisible"] = false;
				dr["isKCAccount"] = kcCurrencyFID == currencyFID;
				// isCFPosting true marks the carried-forward row; posting rows get false.
				dr["isCFPosting"] = true;
				decimal exchangeRate = decimal.One;
				dr["exchangeRate"] = TzFormat.CalcRate(startBalance, startBalanceFC, acc["currencyUnit"].DecimalValue, ref exchangeRate);
				dr["modifyDate"] = DateTime.MinValue;

				bool startRow = false;
				if (includeEmpty || startBalance != 0 || startBalanceFC != 0)
				{
					dtRetPostings.Rows.Add(dr);
					startRow = true;
				}

				// Postings are summarised by month only when the settings ask for it and the
				// account has noAccDetails set.
				bool suppresDetailAndUseVat = suppressDetail && acc["noAccDetails"].BooleanValue;

				// dr2 is the monthly summary row being filled and j counts the postings folded
				// into it.
				DataRow dr2 = dtRetPostings.NewRow();
				int j = 0;
				// resetDate is the date after which an income or expense account's running balance
				// restarts.
				DateTime resetDate = DateTime.MinValue;

				int postingListCount = postingList.Count;
				for (int i = 0; i < postingListCount; ++i)
				{
					TzDataRow posting = new TzDataRow(postingList[i], false);
					int vatInAcc = posting["vatAccountFID"].IntValue;

					decimal amount = posting["amount"].DecimalValue;
					decimal amountFC = posting["fcAmount"].DecimalValue;

					// Gross amounts add the VAT part to the net amount.
					decimal grossAmount = posting["amount"].DecimalValue + posting["vatAmount"].DecimalValue;
					decimal grossFcAmount = posting["fcAmount"].DecimalValue + posting["vatFcAmount"].DecimalValue;

					// if in a CfAccount, and past resetDate...
					if (accountType == TzAccountTypeEnum.Expense || accountType == TzAccountTypeEnum.Income)
					{
						// Income and expense balances restart at zero at each reset date that
						// GetNextResetDate derives from the fiscal years: the first posting only
						// sets resetDate, and a later posting dated after it zeroes the balance
						// and sets the next one; this needs the postings in date order.
						if (i == 0 || resetDate < posting[TzPostingFrnFilter.DocumentDate].DateValue)
						{
							// fix the balance because we reached a new balance reset date...
							if (i > 0)
							{
								startBalance = 0;
								startBalanceFC = 0;
							}
							resetDate = GetNextResetDate(posting[TzPostingFrnFilter.DocumentDate].DateValue, dtFbry);
						}
					}

					// When this account is the posting's VAT account, only the VAT part counts,
					// for both the net and the gross amounts.
					if (vatInAcc == accountID)
					{
						amount = posting["vatAmount"].DecimalValue;
						amountFC = posting["vatFcAmount"].DecimalValue;
						grossAmount = posting["vatAmount"].DecimalValue;
						grossFcAmount = posting["vatFcAmount"].DecimalValue;
					}

					// A posting with zero local and zero foreign amount is skipped and adds no
					// row.
					if (amount != 0 || amountFC != 0)
					{
						if (!startRow)
						{
							dtRetPostings.Rows.Add(dr);
							startRow = true;
						}

						// The amount goes into the debit or the credit columns by isDebit, with
						// the other side set to zero.
						if (posting["isDebit"].BooleanValue)
						{
							posting["creditAmount"].Value = 0;
							posting["creditFcAmount"].Value = 0;
							posting["debitAmount"].Value = amount;
							posting["debitFcAmount"].Value = amountFC;
						}
						else
						{
							posting["creditAmount"].Value = amount;
							posting["creditFcAmount"].Value = amountFC;
							posting["debitAmount"].Value = 0;
							posting["debitFcAmount"].Value = 0;
						}

						// Cost-center-accounting postings move the balance only when a cost center
						// is selected; without one they still appear but leave the balance
						// unchanged.
						if (costCenterFID != -1 || posting["postingTypeFID"].IntValue != (int)TzPostingTypeEnum.PostCostCenterAccounting)
						{
							// NoLevel and Income accounts grow with credits, all others with
							// debits; an Income account at 0 taking a credit of 200 shows 200, and
							// an Expense account taking a debit of 200 also shows 200.
							if (accountType == TzAccountTypeEnum.NoLevel || accountType == TzAccountTypeEnum.Income)
							{
								startBalance += posting["creditAmount"].DecimalValue - posting["debitAmount"].DecimalValue;
								startBalanceFC += posting["creditFcAmount"].DecimalValue - posting["debitFcAmount"].DecimalValue;
							}
							else
							{
								startBalance += posting["debitAmount"].DecimalValue - posting["creditAmount"].DecimalValue;
								startBalanceFC += posting["debitFcAmount"].DecimalValue - posting["creditFcAmount"].DecimalValue;
							}
						}
						// The posting row takes this account's code, name, currency and running
						// balance before it is exported or summarised.
						posting["isKCAccount"].Value = (kcCurrencyFID == currencyFID);
						posting["isCFPosting"].Value = false;
						posting["accountCode"].Value = code;
						posting["accountName"].Value = name;
						posting["currencyCode"].Value = currencyCode;
						posting["currencyFID"].Value = currencyFID;
						posting["balance"].Value = startBalance;
						posting["balanceFC"].Value = startBalanceFC;
						posting["grossAmount"].Value = grossAmount;
						posting["grossFcAmount"].Value = grossFcAmount;

						// Without monthly summarising, each posting is exported to the result as
						// its own row.
						if (suppresDetailAndUseVat)
						{
							// In summary mode, cost-center-accounting postings add nothing to the
							// summary rows.
							if (posting["postingTypeFID"].IntValue != (int)TzPostingTypeEnum.PostCostCenterAccounting)
							{
								// When the table's last row is not dr2, this account has no
								// summary row in the table yet, so this posting fills dr2 and adds
								// it with a count of 1.
								if (!dtRetPostings.Rows[dtRetPostings.Rows.Count - 1].Equals(dr2))
								{
									j = 1;
									dr2["isInvisible"] = false;
									dr2["accountCode"] = code;
									dr2["accountName"] = name;
									dr2["currencyCode"] = currencyCode;
									dr2["currencyFID"] = currencyFID;
									dr2["balance"] = startBalance;
									dr2["balanceFC"] = startBalanceFC;
									dr2["isKCAccount"] = posting["isKCAccount"].Value;
									dr2["debitAmount"] = posting["debitAmount"].Value;
									dr2["creditAmount"] = posting["creditAmount"].Value;
									dr2["debitFcAmount"] = posting["debitFcAmount"].Value;
									dr2["creditFcAmount"] = posting["creditFcAmount"].Value;
									dr2["grossAmount"] = posting["grossAmount"].Value;
									dr2["grossFcAmount"] = posting["grossFcAmount"].Value;
									// docDate is the last day of the posting's month, found as the
									// first of the month plus one month minus one day; a posting
									// on the 15th of a 30-day month gets the 30th.
									dr2["docDate"] = (new DateTime(posting["docDate"].DateTimeValue.Year, posting["docDate"].DateTimeValue.Month, 1)).AddMonths(1).AddDays(-1);
									// The text is the month name in the current culture, then the
									// count, then the debits string.
									dr2["text"] = ((DateTime)dr2["docDate"]).ToString("MMMM") + " " + j + " " + debits;
									dtRetPostings.Rows.Add(dr2);
								}
								else
								{
									// A posting in the same year and month as dr2 is folded into
									// it: amounts summed, balance set to the running balance,
									// count raised and text rebuilt.
									if (((DateTime)dr2["docDate"]).Year == posting["docDate"].DateTimeValue.Year && ((DateTime)dr2["docDate"]).Month == posting["docDate"].DateTimeValue.Month)
									{
										dr2["balance"] = startBalance;
										dr2["balanceFC"] = startBalanceFC;
										dr2["debitAmount"] = (decimal)dr2["debitAmount"] + posting["debitAmount"].DecimalValue;
										dr2["creditAmount"] = (decimal)dr2["creditAmount"] + posting["creditAmount"].DecimalValue;
										dr2["debitFcAmount"] = (decimal)dr2["debitFcAmount"] + posting["debitFcAmount"].DecimalValue;
										dr2["creditFcAmount"] = (decimal)dr2["creditFcAmount"] + posting["creditFcAmount"].DecimalValue;
										dr2["grossAmount"] = (decimal)dr2["grossAmount"] + posting["grossAmount"].DecimalValue;
										dr2["grossFcAmount"] = (decimal)dr2["grossFcAmount"] + posting["grossFcAmount"].DecimalValue;
										++j;
										dr2["text"] = ((DateTime)dr2["docDate"]).ToString("MMMM") + " " + j + " " + debits;
									}
									else
									{
										// A posting in a later month starts a new summary row with
										// a count of 1.
										j = 1;
										dr2["isInvisible"] = false;
										dr2 = dtRetPostings.NewRow();
										dr2["accountCode"] = code;
										dr2["accountName"] = name;
										dr2["currencyCode"] = currencyCode;
										dr2["currencyFID"] = currencyFID;
										dr2["balance"] = startBalance;
										dr2["balanceFC"] = startBalanceFC;
										dr2["isKCAccount"] = posting["isKCAccount"].Value;
										dr2["debitAmount"] = posting["debitAmount"].Value;
										dr2["creditAmount"] = posting["creditAmount"].Value;
										dr2["debitFcAmount"] = posting["debitFcAmount"].Value;
										dr2["creditFcAmount"] = posting["creditFcAmount"].Value;
										dr2["grossAmount"] = posting["grossAmount"].Value;
										dr2["grossFcAmount"] = posting["grossFcAmount"].Value;
										dr2["docDate"] = (new DateTime(posting["docDate"].DateTimeValue.Year, posting["docDate"].DateTimeValue.Month, 1)).AddMonths(1).AddDays(-1);
										dr2["text"] = ((DateTime)dr2["docDate"]).ToString("MMMM") + " " + j + " " + debits;
										dtRetPostings.Rows.Add(dr2);
									}
								}
							}
						}
						else
							posting.ExportToDataRow(dtRetPostings);
					}
				}
				// The account's bucket is emptied and removed once its rows are written, as each
				// account is visited only once.
				postingList.Clear();
				postingList = null;
				dictPostings.Remove(accountID);
			}

			dictPostings.Clear();
			dictPostings = null;

			return TzCommandError.dbNoError;
		}
	}
}
