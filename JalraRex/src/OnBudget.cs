/*
 * Serves budget commands. Each handler checks the request tables in ds_in with
 * SQLTransaction.CheckOnInputValues, reads or changes budget, budget period, account, cost center
 * and fiscal year records through an IxtaVik.TzDBManager, and adds result tables to ds_out or
 * sends them through TZ_CI.AddOutTable. Amounts are stored as one BudgetPeriod row per budget,
 * account, cost center and month of the fiscal year. CreateBudgetGridSchema lays out the grid's
 * year, quarter and month columns from the period flags in the client's IsDefault record. The
 * shared SaveBudget overload writes the budget and rebuilds its month rows; the request SaveBudget
 * and ImportBudget both call it and then spread amounts with the shared SaveAmount overload. Apart
 * from the optional IsDefault check in SaveBudget, handlers stop at the first error code other
 * than dsNone and return it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace JalraRex
{
	
	/// <summary>
	/// Klase fr Transaktionen bentigt fr die Verwaltung der Planung
	/// </summary>
	internal class OnBudget : TransactionCommon
	{
		/// <summary>
		/// Standard .NET year-month format specifier; month columns are named with it, so their
		/// names follow the current culture's year-month pattern.
		/// </summary>
		internal static string strMonthFormat = "y";
		/// <summary>
		/// Months per quarter: decides where CreateBudgetGridSchema inserts quarter columns and how
		/// SaveAmount, GetQuarterAmount and GetMonthAmount split amounts.
		/// </summary>
		internal static int intMonthInQuarter = 3;
		/// <summary>
		/// Decimal places used when quarter and month shares are rounded; decimal.Round without a
		/// mode rounds midpoints to even, and the last share of a quarter or span takes the
		/// rounding difference.
		/// </summary>
		internal static int intBudgetAmountTrancate = 2;
		/// <summary>
		/// Column-name parts: the year column is named with the year caption alone, and quarter
		/// columns put their ordinal in front of the quarter caption, so the first quarter column
		/// is "1" followed by it.
		/// </summary>
		internal static string strQuarterCaption = "[%Quarter]";
		internal static string strYearCaption = "[%Year]";

		/// <summary>
		/// Returns the current fiscal year's budgets with their IsDefault flag, then table
		/// BudgetCostCenters with the distinct cost center pairs those budgets use, then the
		/// client's IsDefault row with the fiscal year's defBudgetFID added as a column. The budget
		/// table must be read first, because its IDs form the In list of the cost center query.
		/// </summary>
		internal static IxtaVik.TzCommandError GetList(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;
			DataTable dt = null;

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );

			dbm.Reset();

			dbm.Table = IxtaVik.TzTable.Budget;			
			dbm.SelFlt = dbm.SelFlt.Empty
				| IxtaVik.TzBudgetFilter.ID
				| IxtaVik.TzBudgetFilter.Name
				| IxtaVik.TzBudgetFilter.Comment;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzBudgetFrnFilter.IsDefault;

			dbm.Criteria.Add( IxtaVik.TzBudgetFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID );
						
			lastError = dbm.dbSelect( out dt );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			if( dt != null )
				ds_out.Tables.Add( dt );

			DataTable dtFiscalYear = null;

			// Reads the client's default period flags; this table goes into the response later,
			// with the default budget ID added.
			dbm.Table = IxtaVik.TzTable.IsDefault;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzIsDefaultFilter.DefBudgetPeriodFID;

			dbm.Criteria.Add( IxtaVik.TzIsDefaultFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			lastError = dbm.dbSelect( out dtFiscalYear );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			DataTable dtBudget = null;

			dbm.Table = IxtaVik.TzTable.BudgetPeriod;			
			dbm.SelFlt = dbm.SelFlt.Empty
				| IxtaVik.TzBudgetPeriodFilter.CostCenterFID
				| IxtaVik.TzBudgetPeriodFilter.BudgetFID;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzBudgetPeriodFrnFilter.AccountCode | IxtaVik.TzBudgetPeriodFrnFilter.CostCenterName;

			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.In, SQLTransaction.TableColumnToArray( dt, IxtaVik.TzBudgetFilter.ID ));
			// -1 marks rows without a cost center, so only real cost center assignments are
			// listed.
			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.NotLike, -1);

			dbm.Order.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID );
			dbm.Order.Add( IxtaVik.TzBudgetPeriodFrnFilter.CostCenterName );

			// The distinct select folds the month rows into one row per budget, cost center and
			// account.
			lastError = dbm.dbSelectDistinct( out dtBudget );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dtBudget.TableName = "BudgetCostCenters";

			// The column is added here and filled after the fiscal year query; that copy reads and
			// writes the first row of each table.
			dtFiscalYear.Columns.Add("defBudgetFID", typeof(int) );

			dbm.Reset();

			dbm.Table = IxtaVik.TzTable.FiscalYear;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzFiscalYearFilter.DefBudgetFID;
			dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID );

			DataTable dtDefaultBudget;
			lastError = dbm.dbSelect( out dtDefaultBudget );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dtFiscalYear.Rows[0]["defBudgetFID"] = dtDefaultBudget.Rows[0]["defBudgetFID"];

			ds_out.Tables.Add( dtBudget );
			ds_out.Tables.Add( dtFiscalYear );

			return lastError;
		}

		/// <summary>
		/// Lists the account and cost center pairs stored for one budget as table BudgetAccounts.
		/// Grouping on both fields folds each pair's month rows into one row. The first row of the
		/// request's Budget table supplies budgetID.
		/// </summary>
		internal static IxtaVik.TzCommandError GetBudgetAccount(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", 1,
				"budgetID", typeof( int ));

			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			int budgetID = (int) ds_in.Tables["Budget"].Rows[0]["budgetID"];

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
			DataTable dtBudgetAccount = null;

			dbm.Table = IxtaVik.TzTable.BudgetPeriod;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetPeriodFilter.AccountFID | IxtaVik.TzBudgetPeriodFilter.CostCenterFID;
			dbm.GrpFlt = dbm.GrpFlt.Empty | IxtaVik.TzBudgetPeriodFilter.AccountFID | IxtaVik.TzBudgetPeriodFilter.CostCenterFID;
			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, budgetID );
			lastError = dbm.dbSelect( out dtBudgetAccount );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dtBudgetAccount.TableName = "BudgetAccounts";

			ds_out.Tables.Add( dtBudgetAccount );
			return lastError;
		}

		/// <summary>
		/// Builds the edit grid of one budget. Table Budget has one row per account: ID, code, name
		/// and a cost center flag, then a decimal column for each year, quarter and month column of
		/// the client's layout. Table Periods holds each column's first-of-month date and
		/// PeriodTypes holds each column's period flag. Month amounts are the BudgetPeriod rows
		/// summed per account and month, and year and quarter columns add up those months. A
		/// costCenterID of -1 sums all cost centers.
		/// </summary>
		internal static IxtaVik.TzCommandError Get(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", 1, "budgetID", typeof( int ), "costCenterID", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtSet = ds_in.Tables["Budget"];

			int budgetID = (int) dtSet.Rows[0]["budgetID"];
			int intCCFID = (int) dtSet.Rows[0]["costCenterID"];

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
			DataTable dtIsDefault = null;

			dbm.Table = IxtaVik.TzTable.IsDefault;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzIsDefaultFilter.DefBudgetPeriodFID;

			dbm.Criteria.Add( IxtaVik.TzIsDefaultFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			lastError = dbm.dbSelect( out dtIsDefault );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			// The stored value is a set of TzBudgetPeriods flags; Year, Quarter and Month can be
			// combined.
			IxtaVik.TzBudgetPeriods defaultPeriod = (IxtaVik.TzBudgetPeriods) Convert.ToInt32(dtIsDefault.Rows[0]["defBudgetPeriodFID"]);

			DataTable dtBudget = new DataTable();
			dtBudget = null;
			dbm.Table = IxtaVik.TzTable.BudgetPeriod;
			dbm.SelFlt = dbm.SelFlt.Empty
				| IxtaVik.TzBudgetPeriodFilter.PeriodDate
				| IxtaVik.TzBudgetPeriodFilter.AccountFID;

			dbm.GrpFlt = dbm.GrpFlt.Empty
				| IxtaVik.TzBudgetPeriodFilter.PeriodDate
				| IxtaVik.TzBudgetPeriodFilter.AccountFID;

			// Grouping on period date and account while summing merges an account's cost centers
			// into one row per month.
			dbm.SumFlt = dbm.SumFlt.Empty
				| IxtaVik.TzBudgetPeriodFilter.Amount
				| IxtaVik.TzBudgetPeriodFilter.CostCenterFID;

			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, budgetID )
				;
			// Without this filter all cost centers of the budget are summed; with it only the
			// requested cost center's rows are read.
			if( intCCFID != -1 )
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.Like, intCCFID );

			dbm.Order.Add( IxtaVik.TzBudgetPeriodFilter.AccountFID ) ;
			dbm.Order.Add( IxtaVik.TzBudgetPeriodFilter.PeriodDate ) ;

			lastError = dbm.dbSelect( out dtBudget );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtAccount = null;
			dbm.Table = IxtaVik.TzTable.Account;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzAccountFilter.ID;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzAccountFrnFilter.Code | IxtaVik.TzAccountFrnFilter.Name;

			dbm.Criteria.Add( IxtaVik.TzAccountFrnFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );

			lastError = dbm.dbSelect( out dtAccount );
			if( lastError != IxtaVik.TzCommandError.dsNone )
				return lastError;

			dtBudget.Columns.Add( "accountCode", typeof(string) );
			dtBudget.Columns.Add( "accountName", typeof(string) );

			// Each grouped row gets its account code and name by matching accountID in the
			// client's accounts; the code is also the first sort key of the fill loop.
			foreach( DataRow dr in dtBudget.Rows )
			{
				DataRow[] rows = dtAccount.Select( "accountID = " + dr["accountFID"].ToString());

				dr["accountCode"] = rows[0]["code"];
				dr["accountName"] = rows[0]["name"];
			}
			DateTime dateFrom = DateTime.Now;
			DateTime dateUntil = DateTime.Now;

			// Month columns are needed to place the stored amounts. When the client does not show
			// months, the Month flag is added while the tables are built, and the month columns
			// are removed again after filling.
			bool showMonths = ((int)defaultPeriod & (int)IxtaVik.TzBudgetPeriods.Month) != 0;
			if( !showMonths ) defaultPeriod |= IxtaVik.TzBudgetPeriods.Month;

			lastError = SQLTransaction.GetDates( TZ_CI, ref dateFrom, ref dateUntil );
			if( lastError != IxtaVik.TzCommandError.dsNone )
				return lastError;

			DataTable dtGrid = new DataTable( "Periods" );

			// The same layout is built three times with different column types, so the tables
			// share column names: DateTime for each column's first month, int for its period flag
			// and decimal for amounts.
			CreateBudgetGridSchema( dateFrom, dateUntil, typeof( DateTime ), ref dtGrid, defaultPeriod);
			dtGrid.Rows.Add( dtGrid.NewRow() );

			DataTable dtGridMetaFormat = new DataTable( "PeriodTypes" );

			CreateBudgetGridSchema( dateFrom, dateUntil, typeof( int ), ref dtGridMetaFormat, defaultPeriod );
			dtGridMetaFormat.Rows.Add(dtGridMetaFormat.NewRow());

			dtSet = new DataTable("Budget");
			dtSet.Columns.Add("accountFID", typeof(int));
			dtSet.Columns.Add("accountCode", typeof(string));
			dtSet.Columns.Add("accountName", typeof(string));
			dtSet.Columns.Add("isCostCenterBudget", typeof(bool));
			CreateBudgetGridSchema( dateFrom, dateUntil, typeof( decimal ), ref dtSet, defaultPeriod );

			// Index of the first period column in the Budget table, right after the four account
			// columns added above.
			const int PERIOD_REF_BEGIN = 4; 

			int currCol = PERIOD_REF_BEGIN;
			string quarterColumn = string.Empty;
			string yearColumn = string.Empty;
			DataRow newRow = dtSet.NewRow();

			// Sorting by account code and period date lines up each account's months in the order
			// of the month columns.
			DataRow[] rows2 = dtBudget.Select( "", "accountCode, periodDate");
			// Column index and source row advance together. Year and quarter columns take no row:
			// their names are remembered and i is stepped back, so the next column reuses the same
			// row. Example with Year, Quarter and Month over twelve months: the year column and
			// the first quarter column consume no row, then three months take three rows, and so
			// on, so each account covers seventeen columns and twelve rows.
			for(int i = 0; i < rows2.Length; currCol++, i++ )
			{
				// After the last column the index wraps to the first period column; the filled row
				// is stored and a new one started only when the next source row belongs to another
				// account.
				if( currCol >= dtSet.Columns.Count)
				{
					currCol = PERIOD_REF_BEGIN;
					if( (int)newRow["accountFID"] != (int)rows2[i]["accountFID"] )
					{
						dtSet.Rows.Add(newRow);
						newRow = dtSet.NewRow();
					}
				}
				// Account details are written once per row, when the first period column is
				// reached.
				if( currCol == PERIOD_REF_BEGIN )
				{
					newRow["accountFID"] = rows2[i]["accountFID"];
					// isCostCenterBudget is true only when all cost centers are summed and the
					// grouped row's costCenterFID is zero or more.
					newRow["isCostCenterBudget"] = intCCFID == -1 && ( (int)rows2[i]["costCenterFID"] >= 0 );
					newRow["accountCode"] = rows2[i]["accountCode"];
					newRow["accountName"] = rows2[i]["accountName"];
				}

				// Each column's kind is read from the PeriodTypes row, whose column defaults are
				// the period flags.
				switch( (IxtaVik.TzBudgetPeriods)((int)dtGridMetaFormat.Rows[0][dtSet.Columns[currCol].ColumnName]) )
				{
					case IxtaVik.TzBudgetPeriods.Quarter :
						quarterColumn = dtSet.Columns[currCol].ColumnName;
						i--;
						continue;
					case IxtaVik.TzBudgetPeriods.Year :
						i--;
						yearColumn = dtSet.Columns[currCol].ColumnName;
						continue;
					case IxtaVik.TzBudgetPeriods.Month :
						break;
					default:
						continue;
				}

				// The month amount is stored and also added into the current year and quarter
				// columns when the layout has them; those start at 0 as their column default.
				newRow[currCol] = rows2[i]["amount"];
				if( ((uint)defaultPeriod & (uint)IxtaVik.TzBudgetPeriods.Year) > 0 )
					newRow[yearColumn] = (decimal)newRow[yearColumn] + (decimal) rows2[i]["amount"];
				if( ((uint)defaultPeriod & (uint)IxtaVik.TzBudgetPeriods.Quarter) > 0 )
					newRow[quarterColumn] = (decimal) newRow[quarterColumn] + (decimal) rows2[i]["amount"];
			}

			// The last account's row is added only after the loop; with no source rows none is
			// added.
			if( rows2.Length > 0 )
				dtSet.Rows.Add(newRow);

			if( !showMonths ) 
			{
				// Every column flagged Month is removed from the amount and date tables; year and
				// quarter totals keep the sums already added.
				foreach( DataColumn dc in dtGridMetaFormat.Columns ) 
				{
					if( (int)dtGridMetaFormat.Rows[0][dc.ColumnName] == (int)IxtaVik.TzBudgetPeriods.Month)
					{
						dtSet.Columns.Remove( dc.ColumnName );
						dtGrid.Columns.Remove( dc.ColumnName );
					}
				}

				// PeriodTypes is rebuilt without the Month flag so its columns match the trimmed
				// tables.
				defaultPeriod &= ~IxtaVik.TzBudgetPeriods.Month;
				dtGridMetaFormat = new DataTable( "PeriodTypes" );
				CreateBudgetGridSchema( dateFrom, dateUntil, typeof(int), ref dtGridMetaFormat, defaultPeriod );
				dtGridMetaFormat.Rows.Add( dtGridMetaFormat.NewRow() );
			}
				
			ds_out.Tables.Add( dtSet );
			ds_out.Tables.Add( dtGrid );
			ds_out.Tables.Add( dtGridMetaFormat );

			return IxtaVik.TzCommandError.dsNone;
		}


		/// <summary>
		/// For one account, compares the budgets of the current fiscal year. Table BudgetPeriod has
		/// one row per column of the client's grid layout, named in its period column, with a
		/// decimal column per budget ID holding that budget's amounts for the account over the
		/// row's time span. The budget list is returned too. Only budgets with a row for the
		/// account in the fiscal year's first month get a column.
		/// </summary>
		internal static IxtaVik.TzCommandError GetAccountBudgets(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Account", 1, "accountFID", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
            
			// get account fid
			int accountFID = (int) ds_in.Tables["Account"].Rows[0]["accountFID"];

			// create dbm
			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );

			// get current date range, but without day.
			DateTime dtStart = DateTime.Now;
			DateTime dtUntil = DateTime.Now;

			lastError = SQLTransaction.GetDates( TZ_CI, ref dtStart, ref dtUntil );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;
			
			// Both ends move to the first of their month to match the month dates stored on
			// BudgetPeriod rows.
			dtStart = new DateTime(dtStart.Year, dtStart.Month, 1);
		    dtUntil = new DateTime(dtUntil.Year, dtUntil.Month, 1);
			
			// select budget periods
			DataTable dtBudgetPeriods = null;
			dbm.Table = IxtaVik.TzTable.BudgetPeriod;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetPeriodFilter.Amount 
				| IxtaVik.TzBudgetPeriodFilter.BudgetFID
				| IxtaVik.TzBudgetPeriodFilter.PeriodDate;
			dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.AccountFID, IxtaVik.TzSQLOperator.Like, accountFID );
			dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.PeriodDate, IxtaVik.TzSQLOperator.GreaterEqual, dtStart);
			dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.PeriodDate, IxtaVik.TzSQLOperator.LessEqual, dtUntil);
			// Ordering by period date lets the budget check below stop at the first row after the
			// first month.
			dbm.Order.Add( IxtaVik.TzBudgetPeriodFilter.PeriodDate);
			dbm.Order.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID);
			lastError = dbm.dbSelect( out dtBudgetPeriods );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			// select budget ids
			DataTable dtBudgetIds = null;
			dbm.Reset();
			dbm.Table = IxtaVik.TzTable.Budget;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetFilter.ID | IxtaVik.TzBudgetFilter.Name;
				
			dbm.Criteria.Add( IxtaVik.TzBudgetFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID );
						
			lastError = dbm.dbSelect( out dtBudgetIds );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			// select current budget
			DataTable dtIsDefault = null;

			dbm.Table = IxtaVik.TzTable.IsDefault;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzIsDefaultFilter.DefBudgetPeriodFID;

			dbm.Criteria.Add( IxtaVik.TzIsDefaultFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			lastError = dbm.dbSelect( out dtIsDefault );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			IxtaVik.TzBudgetPeriods defaultPeriod = (IxtaVik.TzBudgetPeriods) Convert.ToInt32(dtIsDefault.Rows[0]["defBudgetPeriodFID"]);

            // create display table with date over loaded budgets
			DataTable dtBudget = new DataTable();

			// One row of first-of-month dates, one column per year, quarter or month column of the
			// layout; these dates mark where each result row's span begins.
			CreateBudgetGridSchema( dtStart.Date, dtUntil.Date, typeof( DateTime ), ref dtBudget, defaultPeriod);
			dtBudget.Rows.Add( dtBudget.NewRow() );
			
			DataTable dtGrid = new DataTable( "BudgetPeriod" );

			dtGrid.Columns.Add("period", typeof(string));
			foreach(DataRow dr in dtBudgetIds.Rows) 
			{
				bool isConcerning = false;
				foreach( DataRow drPeriod in dtBudgetPeriods.Rows )
				{
					DateTime periodDate = (DateTime) drPeriod["periodDate"];
					// Rows are sorted by date, so once a date passes the first month no later row
					// can match.
					if( periodDate.Date > dtStart )
						break;
					if( (int)drPeriod["budgetFID"] == (int)dr["budgetID"] )
					{
						isConcerning = true;
						break;
					}
				}
				if( isConcerning )
				{
					dtGrid.Columns.Add( dr["budgetID"].ToString(), typeof(decimal));
					// Budget columns default to 0 so amounts can be added into new rows below.
					dtGrid.Columns[dr["budgetID"].ToString()].DefaultValue = 0;
				}
			}

			// Each date column becomes a result row covering dates from its own date up to, but
			// not including, the next column's date; the last column takes every later date.
			// Example with only the Quarter flag over twelve months: the first quarter row sums
			// months one to three, the fourth sums month ten onward. dtStart and dtUntil are
			// reused here as the span limits.
			foreach(DataColumn dc in dtBudget.Columns) 
			{
                //Get next budget period
				DateTime date = (DateTime)dtBudget.Rows[0][dc.ColumnName] ;
			    dtStart = date.Date;
				bool lastrow = false;
				if( dtBudget.Columns.IndexOf(dc) == dtBudget.Columns.Count - 1) 
				{
					lastrow = true;
				}
				else 
				{
					date = (DateTime)dtBudget.Rows[0][dtBudget.Columns[dtBudget.Columns.IndexOf(dc) + 1].ColumnName] ;
					dtUntil = date.Date;
				}

				DataRow drNew = dtGrid.NewRow();
				drNew["period"] = dc.ColumnName;

				//For each budget
 				foreach( DataRow dr in dtBudgetPeriods.Rows )
				{
					date = (DateTime) dr["periodDate"];
					// The row's amount is added to its budget's column when its date falls in the
					// span.
					if( ( date.Date >= dtStart ) && ( (date.Date < dtUntil ) || lastrow ) ) 
						drNew[dr["budgetFID"].ToString()] = (decimal) drNew[dr["budgetFID"].ToString()] + (decimal)dr["amount"];
				}

				dtGrid.Rows.Add(drNew);
			}

			ds_out.Tables.Add( dtGrid );
			ds_out.Tables.Add( dtBudgetIds );
			return IxtaVik.TzCommandError.dsNone;
		}
		
		/// <summary>
		/// Collects the data for the budget properties view: the client's accounts with code, name
		/// and account area, cost centers filtered on IsMethod false, account areas, the default
		/// chart of accounts as a sorted tree, the budgets of all the client's fiscal years except
		/// the requested one, the fiscal years that still have such a budget, and the requested
		/// budget's account and cost center pairs. Unused inactive entries are pruned, and cost
		/// centers go out through TZ_CI.AddOutTable instead of ds_out.
		/// </summary>
		internal static IxtaVik.TzCommandError GetBudgetProperties(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", 1, "budgetID", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtSet = ds_in.Tables["Budget"];

			int budgetID = (int) dtSet.Rows[0]["budgetID"];

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
			DataTable dtAccount = null, dtCostCenter = null, dtFiscalYear = null, dtBudget = null;

			dbm.Table = IxtaVik.TzTable.Account;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzAccountFilter.ID;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzAccountFrnFilter.Code | IxtaVik.TzAccountFrnFilter.Name | IxtaVik.TzAccountFrnFilter.AccountAreaFID;

			dbm.Criteria.Add( IxtaVik.TzAccountFrnFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
            dbm.SetParam(IxtaVik.TzFieldParam.AccountArea, TZ_CI.ClientID);
			dbm.Order.Add( IxtaVik.TzAccountFrnFilter.Code, System.Windows.Forms.SortOrder.Ascending ); 
			lastError = dbm.dbSelect( out dtAccount );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dbm.Table = IxtaVik.TzTable.CostCenter;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzCostCenterFrnFilter.Name;

			dbm.Criteria.Add( IxtaVik.TzCostCenterFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			dbm.Criteria.Add( IxtaVik.TzCostCenterFilter.IsMethod, IxtaVik.TzSQLOperator.Like, false );
			
			dbm.Order.Add( IxtaVik.TzCostCenterFilter.Code, System.Windows.Forms.SortOrder.Ascending );
			
			lastError = dbm.dbSelect( out dtCostCenter );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dbm.Table = IxtaVik.TzTable.AccountArea;
			dbm.SelFlt = dbm.SelFlt.Empty 
				| IxtaVik.TzAccountAreaFilter.ID
				| IxtaVik.TzAccountAreaFilter.Name;

			dbm.Criteria.Add( IxtaVik.TzAccountAreaFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
				
			DataTable dtAccArea = null;
			lastError = dbm.dbSelect( out dtAccArea );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dbm.Table = IxtaVik.TzTable.FiscalYear;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzFiscalYearFilter.ID 
				| IxtaVik.TzFiscalYearFilter.DateFrom 
				| IxtaVik.TzFiscalYearFilter.DateUntil
				| IxtaVik.TzFiscalYearFilter.Name;

			dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			dbm.Order.Add( IxtaVik.TzFiscalYearFilter.DateFrom, System.Windows.Forms.SortOrder.Ascending );
			lastError = dbm.dbSelect( out dtFiscalYear );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtGroup = null;
			IxtaVik.TzDataTable dtCOA = null;

			dbm.Table = IxtaVik.TzTable.COA;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add( IxtaVik.TzCOAFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			dbm.Criteria.Add( IxtaVik.TzCOAFilter.IsDefault, IxtaVik.TzSQLOperator.Like, true );
			lastError = dbm.dbSelect( out dtCOA );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			dbm.Table = IxtaVik.TzTable.COATreeView;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzCOATreeViewFrnFilter.IsInactiv; 

			// Tree rows are read for the first chart of accounts the default query returned.
			dbm.Criteria.Add( IxtaVik.TzCOATreeViewFilter.COAFID, IxtaVik.TzSQLOperator.Like, dtCOA.Rows[0].ID );
			dbm.Order.Add( IxtaVik.TzCOATreeViewFilter.ParentID );
			dbm.Order.Add( IxtaVik.TzCOATreeViewFilter.GroupID );
			lastError = dbm.dbSelect( out dtGroup );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			bool userIsNotAuthoriseForAll;
			// The tree rows are replaced by the table exported from CoaTreeBuilder.Sort.
			dtGroup = CoaTreeBuilder.Sort(dtGroup, null, out userIsNotAuthoriseForAll).Export();

			dbm.Reset();
			dbm.Table = IxtaVik.TzTable.Budget;
			dbm.SelFlt = dbm.SelFlt.Empty
				| IxtaVik.TzBudgetFilter.ID
				| IxtaVik.TzBudgetFilter.Name
				| IxtaVik.TzBudgetFilter.Comment
				| IxtaVik.TzBudgetFilter.FiscalYearFID
				;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzBudgetFrnFilter.IsDefault;

			// Budgets of every fiscal year found for the client, selected by the list of fiscal
			// year IDs.
			dbm.Criteria.Add( IxtaVik.TzBudgetFilter.FiscalYearFID, IxtaVik.TzSQLOperator.In, SQLTransaction.TableColumnToArray( dtFiscalYear, "fiscalYearID" ));
			lastError = dbm.dbSelect( out dtBudget );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			// At most one row is removed: the first with the requested budget ID.
			for( int i = 0; i < dtBudget.Rows.Count; i ++ ) 
			{
				if( (int) dtBudget.Rows[i]["budgetID"] == budgetID ) 
				{
					dtBudget.Rows.RemoveAt( i );
					break;
				}
			}

			// Clone copies only the schema; a fiscal year is imported once if at least one
			// remaining budget belongs to it.
			DataTable columnBudgetFiscalYears = dtFiscalYear.Clone();
			foreach(DataRow drFY in dtFiscalYear.Rows) 
			{
				int currentFiscalYearID = (int)drFY["fiscalYearID"];
				foreach(DataRow drBudget in dtBudget.Rows )
				{
					if( (int) drBudget["fiscalYearFID"] == currentFiscalYearID ) 
					{
						columnBudgetFiscalYears.ImportRow(drFY);
						break;
					}
				}
			}

			DataTable dtBudgetPeriods = null;
			dbm.Table = IxtaVik.TzTable.BudgetPeriod;
			dbm.SelFlt = dbm.SelFlt.Empty
				| IxtaVik.TzBudgetPeriodFilter.AccountFID
				| IxtaVik.TzBudgetPeriodFilter.CostCenterFID;

			dbm.GrpFlt = dbm.GrpFlt.Empty
				| IxtaVik.TzBudgetPeriodFilter.AccountFID
				| IxtaVik.TzBudgetPeriodFilter.CostCenterFID;

			// Grouping on account and cost center yields one row per pair the budget uses; the
			// pruning below checks against these pairs.
			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, budgetID );

			lastError = dbm.dbSelect( out dtBudgetPeriods );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			dtBudgetPeriods.TableName = "BudgetAccounts";

			for( int i = 0; i < dtCostCenter.Rows.Count; i++ ) 
			{
				// A cost center is dropped when flagged as method, or when it is inactive and this
				// budget has no rows for it.
				if( (bool)dtCostCenter.Rows[i]["isMethod"] || ((bool)dtCostCenter.Rows[i]["isInactive"] && (dtBudgetPeriods.Select( "costCenterFID = " + dtCostCenter.Rows[i]["costCenterID"]).Length == 0))) 
				{
					// Before dropping, the first row whose parent is the dropped row and which
					// shares its group takes over the dropped row's parent, so that child stays in
					// the tree.
					DataRow drParent = GetGroupChildNode(dtCostCenter, dtCostCenter.Rows[i], "costCenterID", "parentFID", "groupFID");
					if(drParent != null) 
						drParent["parentFID"] = dtCostCenter.Rows[i]["parentFID"];
					// i is stepped back so the row that moves into this index is checked next.
					dtCostCenter.Rows.RemoveAt(i--);
				}

			}

			for( int i = 0; i < dtGroup.Rows.Count; i++ ) 
			{
				// Chart rows flagged inactive are pruned the same way when the budget holds no
				// rows for their account.
				if( (bool)dtGroup.Rows[i]["isInactiv"] && ( dtBudgetPeriods.Select( "accountFID = " + dtGroup.Rows[i]["accountFID"]).Length == 0 ))
				{
					DataRow drParent = GetGroupChildNode(dtGroup, dtGroup.Rows[i], "coaTreeViewID", "parentID", "groupID");
					if(drParent != null) 
						drParent["parentID"] = dtGroup.Rows[i]["parentID"];
					dtGroup.Rows.RemoveAt(i--);
				}

			}

			ds_out.Tables.Add( columnBudgetFiscalYears );
			ds_out.Tables.Add( dtBudget );
			ds_out.Tables.Add( dtBudgetPeriods );
			ds_out.Tables.Add( dtAccArea );
			ds_out.Tables.Add( dtAccount );
			ds_out.Tables.Add( dtGroup );

			TZ_CI.AddOutTable(dtCostCenter, null, true);
			
			return lastError;
		}

		/// <summary>
		/// Looks for a row whose parent column equals the given row's ID and whose group column
		/// equals the given row's group, using a DataTable.Select filter built from those values;
		/// returns the first match or null.
		/// </summary>
		private static DataRow GetGroupChildNode(DataTable dt, DataRow drParent, string IDName, string parentIDName, string groupIDName) 
		{
			DataRow[] result = dt.Select(parentIDName + " = " + drParent[IDName] + " AND  " + groupIDName + " = " + drParent[groupIDName]);
			if(result.Length != 0 ) 
			{
				return result[0];
			}
			return null;
		}

		/// <summary>
		/// Inserts or updates the budget row, rebuilds its BudgetPeriod rows for the account and
		/// cost center pairs in dtAccount, optionally copies amounts from a template budget, and
		/// reads the fiscal year's default budget ID. accountsPeriods returns each account with its
		/// cost centers, dtBudget the written budget row, and dtFiscalYear the default ID as table
		/// IsDefault. Old amounts of a pair are kept by inserting its old rows again after the
		/// delete; pairs without old rows get empty month rows.
		/// </summary>
		internal static IxtaVik.TzCommandError SaveBudget( 
			TzNetClient TZ_CI,
			IxtaVik.TzDataRow drBudget,
			bool boolSetDefault, 
			bool resetAllAccounts,
			int intTemplateFID, 
			DataTable dtAccount, 
			ref DataTable dtFiscalYear, 
			ref DataTable dtBudget,
			out Dictionary<int, List<int>> accountsPeriods)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;
			accountsPeriods = new Dictionary<int, List<int>>();

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );

			// A primary key of -1 marks a new budget and needs Insert rights; an existing one
			// needs Modify rights.
			if( drBudget.PKey.IntValue == -1) 
			{
				if( !TZ_CI.Access( IxtaVik.TzAccessMethod.Insert )) 
					return IxtaVik.TzCommandError.usrUserRightFault;

				if( !boolSetDefault )
				{
					dbm.Table = IxtaVik.TzTable.Budget;
					dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetFilter.ID;

					dbm.Criteria.Add( IxtaVik.TzBudgetFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID );

					lastError = dbm.dbSelect( out dtBudget );
					if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

					// When the current fiscal year has no budget yet, the new one becomes its
					// default.
					if( dtBudget.Rows.Count == 0 ) 
					{
						boolSetDefault = true;
					}
				}

				dbm.Table = IxtaVik.TzTable.Budget;
				dbm.DataRow = drBudget;
				dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetFilter.ID | IxtaVik.TzBudgetFilter.Comment | IxtaVik.TzBudgetFilter.Name |IxtaVik.TzBudgetFilter.FiscalYearFID; ;

				lastError = dbm.dbInsert( out dtBudget );
				if( lastError != IxtaVik.TzCommandError.dsNone )
					return lastError;
			}
			else
			{
				if( !TZ_CI.Access( IxtaVik.TzAccessMethod.Modify )) 
					return IxtaVik.TzCommandError.usrUserRightFault;
			
				dbm.Table = IxtaVik.TzTable.Budget;
				dbm.DataRow = drBudget;
				dbm.SelFlt = dbm.SelFlt.Empty 
					| IxtaVik.TzBudgetFilter.ID 
					| IxtaVik.TzBudgetFilter.Comment
					| IxtaVik.TzBudgetFilter.Name
					| IxtaVik.TzBudgetFilter.FiscalYearFID; 
				// Only name and comment are updated; an existing budget's fiscal year stays as
				// stored.
				dbm.UpdFlt = dbm.UpdFlt.Empty 
					| IxtaVik.TzBudgetFilter.Comment 
					| IxtaVik.TzBudgetFilter.Name;


				dbm.Criteria.Add( IxtaVik.TzBudgetFilter.ID, IxtaVik.TzSQLOperator.Like, drBudget.PKey.IntValue );

				lastError = dbm.dbUpdate( out dtBudget );
				if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;
			}
			
			DateTime dateFrom = DateTime.Now;
			DateTime dateUntil = DateTime.Now;
			
			// The month range comes from drBudget's fiscal year and is trimmed to first-of-month
			// dates to match stored period dates.
			lastError = SQLTransaction.GetDates( TZ_CI, ref dateFrom, ref dateUntil, drBudget[IxtaVik.TzBudgetFilter.FiscalYearFID].IntValue);

			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dateFrom = new DateTime(dateFrom.Year, dateFrom.Month, 1);
			dateUntil = new DateTime(dateUntil.Year, dateUntil.Month, 1);

			foreach( DataRow dr in dtAccount.Rows ) 
			{
				int accFID = (int)dr["accountFID"];
				int ccFID = (int)dr["costCenterFID"];
				
				// An account ID of -1 aborts with usrNoEmptyAccountCode; at this point the budget
				// row has already been inserted or updated.
				if(accFID == -1) 
				{
					return IxtaVik.TzCommandError.usrNoEmptyAccountCode;
				}
				// Builds each account's cost center list: the first row's value is taken as is, a
				// later real cost center replaces a leading -1, and -1 or duplicates are not added
				// after that. Example: rows (10, -1), (10, 5), (10, 5), (10, 7) give account 10
				// the list 5, 7; rows (10, 5), (10, -1) give just 5.
				if( !accountsPeriods.ContainsKey(accFID) )
					accountsPeriods.Add(accFID, new List<int>());
				List<int> accountCCs = accountsPeriods[accFID];
				if( accountCCs.Count == 0 ) 
				{
					accountCCs.Add( ccFID );
				}
				else if( !accountCCs.Contains( ccFID ) && ccFID != -1) 
				{
					if( accountCCs[0] == -1 ) 
						accountCCs[0] = ccFID;
					else 
						accountCCs.Add(ccFID);
				}
			}
		
			// The current rows are read before any delete so their amounts can be inserted again
			// below.
			DataTable dtCurrPeriods = null;
			dbm.Table = IxtaVik.TzTable.BudgetPeriod;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, drBudget.PKey.IntValue);
			lastError = dbm.dbSelect( out dtCurrPeriods );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			// With a full reset, pairs missing from dtAccount lose their rows, since only listed
			// pairs are written back.
			if(resetAllAccounts) { // delete all BudgetAccounts/BudgetPeriods
				dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, drBudget.PKey.IntValue);
				lastError = dbm.dbDelete();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}

			foreach(int accFID in accountsPeriods.Keys) 
			{
				foreach(int ccFID in accountsPeriods[accFID]) 
				{
					// Deleting first keeps the insert below from doubling a pair's rows.
					if(!resetAllAccounts) 
					{ // only delete specified BudgetAccounts/BudgetPeriods
						dbm.Table = IxtaVik.TzTable.BudgetPeriod;
						dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, drBudget.PKey.IntValue);
						dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.AccountFID, IxtaVik.TzSQLOperator.Like, accFID);
						dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.Like, ccFID);
						lastError = dbm.dbDelete();
						if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
					}

					// Pairs with old rows get them inserted again unchanged; other pairs get one
					// empty row per month from InsertBudgetPeriods.
					DataRow[] drFoundRows = dtCurrPeriods.Select("accountFID = " + accFID + " AND costCenterFID = " + ccFID);
					if(drFoundRows.Length == 0) { // noting to copy from currPeriods
						lastError = InsertBudgetPeriods( dbm, accFID, ccFID, drBudget.PKey.IntValue, dateFrom.Date, dateUntil.Date);
						if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
					} 
					else 
					{ // copy from dtCurrPeriods
						foreach(DataRow dr in drFoundRows) 
						{
							IxtaVik.TzDataRow drInsert = new IxtaVik.TzDataRow(dr);
							dbm.Table = IxtaVik.TzTable.BudgetPeriod;
							dbm.DataRow = drInsert;
							lastError = dbm.dbInsert();
							if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
						}
					}
				}
			}

			// A template ID other than -1 copies amounts from that budget; yearRef is the gap
			// between the two fiscal year start years, so a budget whose year starts one year
			// after the template's passes 1.
			if( intTemplateFID != -1 )
			{
				DataTable dtReadPeriods = null, dtBudget2 = null;
				dbm.Table = IxtaVik.TzTable.Budget;
				dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetFilter.FiscalYearFID;
				dbm.Criteria.Add( IxtaVik.TzBudgetFilter.ID, IxtaVik.TzSQLOperator.Like, intTemplateFID );				
				lastError = dbm.dbSelect( out dtBudget2 );
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

				int intFiscalYear = (int) dtBudget2.Rows[0]["fiscalYearFID"];

				dbm.Table = IxtaVik.TzTable.FiscalYear;
				dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzFiscalYearFilter.DateFrom;
				dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, intFiscalYear );

				DataTable dtRef = null;
				lastError = dbm.dbSelect( out dtRef );
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

				int yearRef = dateFrom.Year - ((DateTime)dtRef.Rows[0]["dateFrom"]).Year;
			
				lastError = BudgetPeriods.UpdateAmountFromTemplate( TZ_CI, drBudget.PKey.IntValue, intTemplateFID, yearRef);					
			
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

				dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, drBudget.PKey.IntValue);
				lastError = dbm.dbSelect( out dtReadPeriods );
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;					
			}

			// The criteria for the default update and for the select that follows are the same.
			// The update consumes them, so they are added again before the select reads the value.
			dtFiscalYear = null;
			dbm.Table = IxtaVik.TzTable.FiscalYear;
			dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, drBudget[IxtaVik.TzBudgetFilter.FiscalYearFID].Value );
			if( boolSetDefault )
			{
				dbm.UpdFlt = dbm.UpdFlt.Empty | IxtaVik.TzFiscalYearFilter.DefBudgetFID;
				dbm.DataRow[IxtaVik.TzFiscalYearFilter.DefBudgetFID].Value = drBudget.PKey.IntValue;
				lastError = dbm.dbUpdate( out dtFiscalYear );
				if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;
				dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, drBudget[IxtaVik.TzBudgetFilter.FiscalYearFID].Value );
			}
			// The select returns the default budget ID whether or not it was just changed; the
			// table is renamed IsDefault for the response.
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzFiscalYearFilter.DefBudgetFID;
			lastError = dbm.dbSelect( out dtFiscalYear );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			dtFiscalYear.TableName = "IsDefault";

			return IxtaVik.TzCommandError.dsNone;
		}


		/// <summary>
		/// Saves a budget from the request. Table Budget gives name (up to 24 characters), comment
		/// (up to 64), templateFID, fiscalYearFID and updateAmounts, and table BudgetAccounts the
		/// account and cost center pairs. An IsDefault table that passes its check makes the budget
		/// the default. A fiscalYearFID other than -1 fills amounts from account balances for that
		/// year. Returns the distinct cost center pairs, the IsDefault table and the saved budget
		/// row.
		/// </summary>
		internal static IxtaVik.TzCommandError SaveBudget(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", 1, 
				"budgetID", typeof( int ),
				"name", typeof( string ),  24,
				"comment", typeof( string ), 64,
				"templateFID", typeof( int ),
				"fiscalYearFID", typeof( int ),
				"updateAmounts", typeof( bool )
				);
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "BudgetAccounts", -1, 
				"accountFID", typeof( int ),
				"costCenterFID", typeof( int )
				);

			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			bool setDefault = false;
			// Only the check result is used: if the IsDefault table passes, the budget becomes the
			// default; a failed check is not an error.
			if( SQLTransaction.CheckOnInputValues( ds_in, "IsDefault", -1, "defBudgetFID", typeof( int )) == IxtaVik.TzCommandError.dsNone)
				setDefault = true;
			
			DataTable dtSet = ds_in.Tables["Budget"];
			int intTemplateFID = (int) dtSet.Rows[0]["templateFID"];
			int intFiscalYearFID = (int) dtSet.Rows[0]["fiscalYearFID"];
			bool updateAmounts = (bool) dtSet.Rows[0]["updateAmounts"];

			IxtaVik.TzDataRow drBudget = new IxtaVik.TzDataRow( IxtaVik.TzTable.Budget );
			drBudget.Import( dtSet.Rows[0] );
			// The budget always gets the session's fiscal year, so the request's fiscalYearFID
			// only serves as the balance year below.
			drBudget[IxtaVik.TzBudgetFilter.FiscalYearFID].Value = TZ_CI.FiscalYearID;

			DataTable dtAccount = ds_in.Tables["BudgetAccounts"];

			DataTable dtFiscalYear = null;
			DataTable dtBudget = null;
			Dictionary<int, List<int>> accountsPeriods;

			// resetAllAccounts is true, so pairs missing from BudgetAccounts lose their rows.
			lastError = SaveBudget( TZ_CI, drBudget, setDefault, true , intTemplateFID, dtAccount, ref dtFiscalYear, ref dtBudget, out accountsPeriods);
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
			if( intFiscalYearFID != -1 ) 
			{
				DataTable dtAccounts = null;
				dbm.Table = IxtaVik.TzTable.Account;
				dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzAccountFilter.ID;
				dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzAccountFrnFilter.Balance;
				// Balances are read for the listed accounts with the balance year set to the
				// requested fiscal year.
				dbm.Criteria.Add( IxtaVik.TzAccountFilter.ID, IxtaVik.TzSQLOperator.In, SQLTransaction.TableColumnToArray(dtAccount, "accountFID" ));
				dbm.SetParam(IxtaVik.TzFieldParam.BalanceFiscalYear, intFiscalYearFID);
				
				lastError = dbm.dbSelect( out dtAccounts );

				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

				foreach(int id in accountsPeriods.Keys ) 
				{
                    // Each account's balance is split over its cost centers: every share but the
                    // last is the balance divided by the count, rounded to two places, and the
                    // last takes what remains. Example: 100.00 over three cost centers gives
                    // 33.33, 33.33 and 33.34; a single cost center gets the balance rounded to two
                    // places.
                    decimal fullAmount = (decimal)dtAccounts.Select("accountID = " + id)[0]["balance"];
					decimal currSum = fullAmount;
					for(int i = 0; i < accountsPeriods[id].Count; i++) 
					{
						decimal writeAmount;
						if( accountsPeriods[id].Count > 1 && i == accountsPeriods[id].Count - 1)
							writeAmount = currSum;
						else
							writeAmount = decimal.Round(fullAmount / (decimal)accountsPeriods[id].Count, 2);

						DataTable dtRet = null;
						// Each share is written as a Year edit, so SaveAmount spreads it over
						// every month of the fiscal year; for Year edits SaveAmount replaces the
						// DateTime.Now passed here with the year's first month.
						lastError = SaveAmount( TZ_CI, (int)dtBudget.Rows[0]["budgetID"], id, accountsPeriods[id][i], TZ_CI.FiscalYearID, DateTime.Now, writeAmount, IxtaVik.TzBudgetPeriods.Year, IxtaVik.TzBudgetPeriods.Month, ref dtRet);
						if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;						

						currSum -= writeAmount ;
					}
				}
			}
			// With no balance year and no template, updateAmounts sets every amount of the budget
			// to 0.
			if(updateAmounts && intFiscalYearFID == -1 && intTemplateFID == -1)
			{
                dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.DataRow[IxtaVik.TzBudgetPeriodFilter.Amount].Value = 0;
				dbm.UpdFlt = dbm.UpdFlt.Empty | IxtaVik.TzBudgetPeriodFilter.Amount;
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, (int) dtBudget.Rows[0]["budgetID"]);
				lastError = dbm.dbUpdate();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}

			DataTable dtAccountResponse = null;
			// Same cost center list as GetList, limited to the saved budget.
			dbm.Table = IxtaVik.TzTable.BudgetPeriod;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetPeriodFilter.CostCenterFID 
				| IxtaVik.TzBudgetPeriodFilter.BudgetFID;
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzBudgetPeriodFrnFilter.AccountCode
				| IxtaVik.TzBudgetPeriodFrnFilter.CostCenterName;
			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, (int) dtBudget.Rows[0]["budgetID"] );
			dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.NotLike, -1 );
			dbm.Order.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID );
			dbm.Order.Add( IxtaVik.TzBudgetPeriodFrnFilter.CostCenterName );
			lastError = dbm.dbSelectDistinct( out dtAccountResponse );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dtAccountResponse.TableName = "BudgetCostCenters";
			ds_out.Tables.Add( dtAccountResponse );
			ds_out.Tables.Add( dtFiscalYear );
			ds_out.Tables.Add( dtBudget );

			return IxtaVik.TzCommandError.dsNone;
		}

		/// <summary>
		/// Spreads decAmount over months of one budget, account and cost center and returns the
		/// written amounts in dtRetPeriod: one row with accountFID and a column per matched grid
		/// column. editedPeriods sets the span: Month writes datePeriod only, Quarter up to three
		/// months from datePeriod within the fiscal year, Year every month of the fiscal year. The
		/// amount is split into quarter shares, each quarter into month shares. Each month updates
		/// its existing BudgetPeriod row; no row is inserted.
		/// </summary>
		internal static IxtaVik.TzCommandError SaveAmount( TzNetClient TZ_CI, int intBudgetID, int intAccountFID, int intConstCenterFID, int intFiscalYearFID, DateTime datePeriod, decimal decAmount, IxtaVik.TzBudgetPeriods editedPeriods, IxtaVik.TzBudgetPeriods periods, ref DataTable dtRetPeriod)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;
			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );

			DateTime dateFrom = DateTime.Now;
			DateTime dateUntil = DateTime.Now;
			
			lastError = SQLTransaction.GetDates( TZ_CI, ref dateFrom, ref dateUntil, intFiscalYearFID );
			if( lastError != IxtaVik.TzCommandError.dsNone ) 
				return lastError;

            
			dateFrom = new DateTime(dateFrom.Year, dateFrom.Month, 1);
			dateUntil = new DateTime(dateUntil.Year, dateUntil.Month, 1);

			DateTime sDatePeriod = dateFrom.Date;
			
			DateTime eDatePeriod = dateUntil.Date;
			int periodCount = 1;
			int quarterCount = 1;
			
			switch( editedPeriods )
			{
				case IxtaVik.TzBudgetPeriods.Month :
					sDatePeriod = datePeriod;
					eDatePeriod = datePeriod;
					break;
				// Counts up to three months from datePeriod that lie within the fiscal year.
				// Example: a quarter starting in month 10 of a year ending in month 12 gives
				// periodCount 3 and ends in month 12; if the year ends in month 11, the loop
				// overshoots, the check fails and periodCount drops to 2.
				case IxtaVik.TzBudgetPeriods.Quarter :
					sDatePeriod = datePeriod;
					for( int i = 1; i < intMonthInQuarter && sDatePeriod.Date <= eDatePeriod.Date; sDatePeriod = sDatePeriod.AddMonths(1), i++ )
						periodCount++;
					
					if(sDatePeriod.Date <= eDatePeriod.Date)
						eDatePeriod = sDatePeriod;	
					else
						periodCount--;
					sDatePeriod = datePeriod;
					break;
				// Counts every month of the fiscal year and one quarter for each started group of
				// three; twelve months give 4 quarters, fourteen give 5.
				case IxtaVik.TzBudgetPeriods.Year :
					periodCount = 0;
					quarterCount = 0;
					datePeriod = sDatePeriod;
					for( ; sDatePeriod <= eDatePeriod; sDatePeriod = sDatePeriod.AddMonths(1) ) 
					{
						if( periodCount % intMonthInQuarter == 0 )
							quarterCount++;
						periodCount++;
					}
					if( quarterCount == 0 ) 
						quarterCount++;
					// sDatePeriod ends one month past the range, so stepping back gives the last
					// month; writing restarts from the first month.
					eDatePeriod = sDatePeriod.AddMonths(-1);
					sDatePeriod = datePeriod;
					break;
				default:
					// Any other editedPeriods value returns this error code before anything is
					// written.
					return IxtaVik.TzCommandError.dbsMssqlError;
			}
		
			decimal monthAmount = 0;
			decimal prevAmount = 0;
			decimal quarterAmount = 0;
			decimal prevQuarterAmount = 0;
			int currQuarter = 0;
			dtRetPeriod = null;
			datePeriod = sDatePeriod;
			DataTable dtDateRange = new DataTable();
			// The layout for the client's periods only serves to find the result column each
			// written month belongs to.
			CreateBudgetGridSchema( dateFrom, dateUntil, typeof( DateTime ), ref dtDateRange, periods );
			dtDateRange.Rows.Add( dtDateRange.NewRow() );

			// Example for a Year edit of 100.00 over twelve months: each quarter gets 25.00, the
			// first two months of a quarter 8.33 each and the third 25.00 minus 16.66, that is
			// 8.34.
			for(int i = 1; i <= periodCount; i++) 
			{
				// A new quarter starts at the first month and then at months 1, 4, 7 and so on
				// after that, but never once the last counted quarter has begun; a Quarter edit
				// therefore keeps one quarter.
				if( currQuarter == 0 || (currQuarter != quarterCount && i % intMonthInQuarter == 1 )) 
				{
					currQuarter++;
					// prevQuarterAmount adds up the quarter shares handed out so the last quarter
					// can take the remainder; monthAmount restarts for the new quarter's months.
					quarterAmount = GetQuarterAmount(i, periodCount, currQuarter, quarterCount, decAmount, prevQuarterAmount);
					prevQuarterAmount += quarterAmount;
					monthAmount = 0;

				}
				prevAmount = GetMonthAmount(i, periodCount, currQuarter, quarterCount, quarterAmount, monthAmount);		
				monthAmount += prevAmount;

				DataTable dtResult = null;
				dbm.Table = IxtaVik.TzTable.BudgetPeriod;

				// The update writes the month share as the new amount; a stored value is replaced,
				// not added to.
				dbm.DataRow[ IxtaVik.TzBudgetPeriodFilter.Amount ].Value = prevAmount;
				dbm.UpdFlt = dbm.UpdFlt.Empty | IxtaVik.TzBudgetPeriodFilter.Amount;

				dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetPeriodFilter.AccountFID 
					| IxtaVik.TzBudgetPeriodFilter.Amount 
					| IxtaVik.TzBudgetPeriodFilter.PeriodDate;

				// These criteria select the one month row of this budget, account and cost center;
				// they are added again on every pass.
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, intBudgetID); 
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.PeriodDate, IxtaVik.TzSQLOperator.Like, datePeriod.Date );
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.AccountFID, IxtaVik.TzSQLOperator.Like, intAccountFID );
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.Like, intConstCenterFID);

				lastError = dbm.dbUpdate( out dtResult );
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

				dtResult.TableName = "Periods";

				// The result table is created on the first month and takes the account ID from the
				// updated row.
				if( dtRetPeriod == null )
				{
					dtRetPeriod = new DataTable( "Periods" );
					dtRetPeriod.Rows.Add(dtRetPeriod.NewRow());
					dtRetPeriod.Columns.Add("accountFID", typeof( int ));
					dtRetPeriod.Rows[0]["accountFID"] = (int)dtResult.Rows[0]["accountFID"];
				}

				DataColumn dcMatch = null;
				// A month is shown in the first layout column whose date equals it; that column is
				// added to the result with the month's amount.
				foreach( DataColumn dc in dtDateRange.Columns )
				{
					if( ((DateTime) dtDateRange.Rows[0][dc.ColumnName]) == datePeriod )
					{
						dtRetPeriod.Columns.Add( dc.ColumnName, typeof(decimal));
						dtRetPeriod.Rows[0][dc.ColumnName] = dtResult.Rows[0]["amount"];
						dcMatch = dc;
						break;
					}
				}
									
				// When no column starts in this month, as when the layout shows quarters but not
				// months, the amount is added to the latest column already in the result whose
				// date lies between the first written month and this month. Example with only
				// quarters: a Year edit adds months 2 and 3 into the first quarter column created
				// for month 1.
				if( dcMatch == null )
				{
					DateTime prevDate = sDatePeriod;

					foreach( DataColumn dc in dtDateRange.Columns)
					{
						if( ((DateTime) dtDateRange.Rows[0][dc.ColumnName]) <= datePeriod
							&& ((DateTime) dtDateRange.Rows[0][dc.ColumnName]) >= prevDate
							&& dtRetPeriod.Columns.IndexOf( dc.ColumnName ) != -1)
						{
							dcMatch = dc;
						}
					}
					if( dcMatch != null )
					{
						dtRetPeriod.Rows[0][dcMatch.ColumnName] = (decimal) dtRetPeriod.Rows[0][dcMatch.ColumnName] + (decimal) dtResult.Rows[0]["amount"];
					}				
				}
				datePeriod = datePeriod.AddMonths(1);
			}
			return IxtaVik.TzCommandError.dsNone;
		}

		/// <summary>
		/// Writes an amount edited in the grid. The first Budget row gives budget, account, cost
		/// center, the start date of the edited period, the amount and which kind of period was
		/// edited; the client's period flags decide which grid columns the reply table Periods
		/// fills. The reply goes out through TZ_CI.AddOutTable.
		/// </summary>
		internal static IxtaVik.TzCommandError SaveAmount(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;
			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", -1, 
				"budgetID", typeof( int ),
				"accountFID", typeof( int ),
				"costCenterFID", typeof( int ),
				"periodDate", typeof( DateTime ),
				"amount", typeof( decimal ),
				"editedPeriod", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtSet = ds_in.Tables["Budget"];

			int budgetID = (int) dtSet.Rows[0]["budgetID"];
			int accountFID = (int) dtSet.Rows[0]["accountFID"];
			int intCCFID = (int) dtSet.Rows[0]["costCenterFID"];
			DateTime periodDate = (DateTime) dtSet.Rows[0]["periodDate"];
			decimal amount = (decimal) dtSet.Rows[0]["amount"];
			// editedPeriod holds a single TzBudgetPeriods value; SaveAmount returns an error for
			// anything but Month, Quarter or Year.
			IxtaVik.TzBudgetPeriods editedPeriods = (IxtaVik.TzBudgetPeriods) (int) dtSet.Rows[0]["editedPeriod"];

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
			DataTable dtIsDefault = null;

			dbm.Table = IxtaVik.TzTable.IsDefault;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzIsDefaultFilter.DefBudgetPeriodFID;

			dbm.Criteria.Add( IxtaVik.TzIsDefaultFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			lastError = dbm.dbSelect( out dtIsDefault );
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			IxtaVik.TzBudgetPeriods defaultPeriod = (IxtaVik.TzBudgetPeriods) Convert.ToInt32(dtIsDefault.Rows[0]["defBudgetPeriodFID"]);


			DataTable dtRet = null;
			lastError = SaveAmount( TZ_CI, budgetID, accountFID, intCCFID, TZ_CI.FiscalYearID, periodDate, amount, editedPeriods, defaultPeriod, ref dtRet);

			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			TZ_CI.AddOutTable( dtRet, null, true );

			return IxtaVik.TzCommandError.dsNone;
		}

		/// <summary>
		/// Inserts one BudgetPeriod row per month from dateFrom to dateUntil, both trimmed to the
		/// first of the month and both included, setting account, cost center, budget and period
		/// date but no amount. Example: a twelve-month range gives twelve rows; an end before the
		/// start gives none. The caller's dbm is reused, so its table and data row change.
		/// </summary>
		internal static IxtaVik.TzCommandError InsertBudgetPeriods( IxtaVik.TzDBManager dbm, int intAccountFID, int intCostCenterFID, int intBudgetFID, DateTime dateFrom, DateTime dateUntil)
		{	
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;
            
			dateFrom = new DateTime( dateFrom.Year, dateFrom.Month, 1 );
			dateUntil = new DateTime( dateUntil.Year, dateUntil.Month, 1 );

            DataTable dtSetRet = null;
			while( dateUntil.Date.CompareTo( dateFrom.Date ) >= 0 ) 
			{
				IxtaVik.TzDataRow drSet = new IxtaVik.TzDataRow( IxtaVik.TzTable.BudgetPeriod );

				drSet[IxtaVik.TzBudgetPeriodFilter.AccountFID].Value = intAccountFID;
				drSet[IxtaVik.TzBudgetPeriodFilter.CostCenterFID].Value = intCostCenterFID;
				drSet[IxtaVik.TzBudgetPeriodFilter.BudgetFID].Value = intBudgetFID;
				drSet[IxtaVik.TzBudgetPeriodFilter.PeriodDate].Value = dateFrom.Date;


				dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.DataRow = drSet;
				lastError = dbm.dbInsert( out dtSetRet );
                if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
                
				dateFrom = dateFrom.AddMonths(1);
			}
			return IxtaVik.TzCommandError.dsNone;
		}

		/// <summary>
		/// Saves a budget from imported rows. Table Budget gives name, comment, the periodType the
		/// amounts refer to and whether the budget becomes the default; table BudgetAccounts gives
		/// account code, cost center, period date and amount per row. Codes are matched to the
		/// client's accounts; if any is unknown, an error table listing each such code is sent and
		/// nothing is saved. Otherwise SaveBudget writes the budget with month rows per pair, and
		/// each import row is spread by SaveAmount.
		/// </summary>
		internal static IxtaVik.TzCommandError ImportBudget(TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;
			lastError = SQLTransaction.CheckOnInputValues( TZ_CI.ds_in, "Budget", 1, 
				"name", typeof( string ),  24,
				"comment", typeof( string ), 64,
				"periodType", typeof( int ),
				"isDefault", typeof( bool ));

			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			lastError = SQLTransaction.CheckOnInputValues( TZ_CI.ds_in, "BudgetAccounts", -1, 
				"accountCode", typeof( string ), 22,
				"costCenterFID", typeof( int ),
				"periodDate", typeof( DateTime),
				"amount", typeof( decimal ));

			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtAccountPeriods = TZ_CI.ds_in.Tables["BudgetAccounts"];
			List<string> unknownAccounts = new List<string>();
			Dictionary<string, int> accountFIDs = new Dictionary<string, int>();
			Dictionary<string, List<int>> accoundPeriods = new Dictionary<string, List<int>>();

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
			dbm.Table = IxtaVik.TzTable.Account;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzAccountFilter.ID; 
			dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzAccountFrnFilter.Code;
			dbm.Criteria.Add( IxtaVik.TzAccountFrnFilter.ClientFID, IxtaVik.TzSQLOperator.Like, TZ_CI.ClientID );
			DataTable dtAllAccounts = null;
			lastError = dbm.dbSelect( out dtAllAccounts );
			if( lastError != IxtaVik.TzCommandError.dsNone )
				return lastError;
			DataTable dtAccountPeriod = new DataTable();
			dtAccountPeriod.Columns.Add("accountFID", typeof(int));
			dtAccountPeriod.Columns.Add("costCenterFID", typeof(int));

			// For accounts that also have rows with a real cost center, rows with cost center -1
			// are dropped first, so such accounts are saved only with real cost centers.
			FilterInvalidPeriods(dtAccountPeriods);

			foreach(DataRow dr in dtAccountPeriods.Rows )
			{
				string accountCode = dr["accountCode"].ToString();
				int costCenterFID = (int) dr["costCenterFID"];
                // An unknown code is looked up only once; a known account is looked up again only
                // for a cost center it does not have yet, which keeps the pair table free of
                // duplicates.
                if( !unknownAccounts.Contains( accountCode ))
				{
					if( !accoundPeriods.ContainsKey(accountCode) || !accoundPeriods[accountCode].Contains(costCenterFID))
					{
						// Quotes in the code are doubled so the filter string holds one literal.
						DataRow[] rows = dtAllAccounts.Select(string.Format("code = '{0}'", EscapeFilterLiteral(accountCode)));
						
						if( rows.Length == 0)
							unknownAccounts.Add( accountCode );
						else
						{ 
							if( !accountFIDs.ContainsKey( accountCode ))
								accountFIDs.Add( accountCode, (int)rows[0]["accountID"] );

							if( !accoundPeriods.ContainsKey( accountCode ))
							{
								accoundPeriods.Add(accountCode, new List<int>());
							}
							accoundPeriods[accountCode].Add(costCenterFID);

							DataRow nDr = dtAccountPeriod.NewRow();
							nDr["accountFID"] = (int)rows[0]["accountID"] ;
							nDr["costCenterFID"] = costCenterFID;
							dtAccountPeriod.Rows.Add(nDr);
						}
					}
				}
			}

			// The error protocol holds one dbuNoSelectData item per unknown code, and the command
			// returns that same error.
			if( unknownAccounts.Count > 0 )
			{
				IxtaVik.TzErrorProtocol ep = new IxtaVik.TzErrorProtocol( IxtaVik.TzTable.Account );
				foreach(string code in unknownAccounts )
				{
					IxtaVik.TzDataRow drErr = new IxtaVik.TzDataRow(IxtaVik.TzTable.Account );
					drErr[IxtaVik.TzAccountFrnFilter.Code].Value =  code;
					ep.Add( new IxtaVik.TzErrorItem( IxtaVik.TzCommandError.dbuNoSelectData, drErr ));
				}
				TZ_CI.AddOutTable( ep.ToDataTable(), null, true );
				return IxtaVik.TzCommandError.dbuNoSelectData;
			}

			IxtaVik.TzDataRow drBudget = new IxtaVik.TzDataRow( TZ_CI.ds_in.Tables["Budget"].Rows[0]);
			drBudget[IxtaVik.TzBudgetFilter.FiscalYearFID].Value = TZ_CI.FiscalYearID;
			DataTable dtFiscalYear = null;
			DataTable dtBudget = null;
			Dictionary<int, List<int>> Accounts = null;
			// resetAllAccounts is false, so only the imported pairs' rows are deleted and rebuilt;
			// template -1 copies no amounts.
			lastError = SaveBudget( TZ_CI, drBudget, drBudget[IxtaVik.TzBudgetFrnFilter.IsDefault].BooleanValue, false, -1,  dtAccountPeriod, ref dtFiscalYear, ref dtBudget, out Accounts);
			if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			// periodType serves as both edited period and grid layout, so a row's amount covers
			// one month, up to three months from its date, or the whole year whatever its date.
			IxtaVik.TzBudgetPeriods periodType = (IxtaVik.TzBudgetPeriods)(int)TZ_CI.ds_in.Tables["Budget"].Rows[0]["periodType"];
			DataTable dtRet = null;
			foreach( DataRow dr in dtAccountPeriods.Rows )
			{
				string accountCode = dr["accountCode"].ToString();
				int accountFID = accountFIDs[accountCode];
				int costCenterFID = (int) dr["costCenterFID"]; 

				DateTime periodDate = (DateTime) dr["periodDate"];
				decimal amount = (decimal) dr["amount"];
				
				// Each call reads the fiscal year dates again and writes the months it covers, so
				// a later row for the same account, cost center and months replaces an earlier
				// one.
				lastError = SaveAmount(TZ_CI, (int)dtBudget.Rows[0]["budgetID"], accountFID, costCenterFID, TZ_CI.FiscalYearID, periodDate, amount, periodType, periodType, ref dtRet );
				if( lastError != IxtaVik.TzCommandError.dsNone )	return lastError;

			}
			return IxtaVik.TzCommandError.dsNone;
		}

        

		/// <summary>
		/// Removes rows with cost center -1 for each account code that also has a row with another
		/// cost center; accounts with only -1 rows keep them. Example: rows (A, -1), (A, 3), (B,
		/// -1) leave (A, 3) and (B, -1).
		/// </summary>
		private static void FilterInvalidPeriods(DataTable dtAccountPeriod)
		{
			// accounts with cost center
			List<string> accountCodesWithCC = new List<string>();
			// costcenter = -1 -> to delete
			List<DataRow> removeRows = new List<DataRow>();

			for(int i = 0; i < dtAccountPeriod.Rows.Count; i ++ )
			{
				var dr = dtAccountPeriod.Rows[i];
				string accountCode = dr["accountCode"].ToString();
				// Each code is handled once, at its first real cost center row; a Select collects
				// its -1 rows from anywhere in the table.
				if( !accountCodesWithCC.Contains(accountCode) && (int) dr["costCenterFID"] != -1) 
				{
					accountCodesWithCC.Add(accountCode);
					removeRows.AddRange( dtAccountPeriod.Select(string.Format("accountCode = '{0}' AND costCenterFID = -1", EscapeFilterLiteral(accountCode))));
				}
			}

			// Rows are removed after the loop so the index walk above sees the whole table.
			foreach(var dr in removeRows) 
			{
				dtAccountPeriod.Rows.Remove(dr);
			}
		}

		/// <summary>
		/// Doubles single quotes for a DataTable.Select string literal, so a'b becomes a''b; null
		/// gives an empty string.
		/// </summary>
		private static string EscapeFilterLiteral(string value)
		{
			return value == null ? string.Empty : value.Replace("'", "''");
		}

		/// <summary>
		/// Deletes the budgets listed in table Budget with their BudgetPeriod rows and keeps the
		/// current fiscal year's default budget pointing at an existing budget. The old default ID
		/// is read first and the default set to -1 before deleting. Afterwards the old default is
		/// written back if it survived, or the first remaining budget ordered by IsDefault is set;
		/// with none left the default stays -1. The input table is moved to ds_out.
		/// </summary>
		internal static IxtaVik.TzCommandError DeleteBudget(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", -1, "budgetID", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtSet = ds_in.Tables["Budget"];

			IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );

			int budgetID;

			dbm.Table = IxtaVik.TzTable.FiscalYear;
			dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzFiscalYearFilter.DefBudgetFID;
			dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID);
			
			IxtaVik.TzDataTable dtFiscalYear;
			lastError = dbm.dbSelect( out dtFiscalYear );
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			dbm.Table = IxtaVik.TzTable.FiscalYear;
			dbm.DataRow[IxtaVik.TzFiscalYearFilter.DefBudgetFID].Value = -1;
			
			dbm.UpdFlt  = dbm.UpdFlt.Empty | IxtaVik.TzFiscalYearFilter.DefBudgetFID;
				
			dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID);
			
			lastError = dbm.dbUpdate();
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			
			// TzRemover runs over the whole input table before the records are deleted one by one;
			// an error from it ends the command.
			lastError = new IxtaVik.TzRemover( dtSet ).Remove( TZ_CI, TZ_CI.ds_out );

			if( lastError != IxtaVik.TzCommandError.dsNone )
				return lastError;
			bool isNewDefaultBudget = true;
			foreach ( DataRow dr in dtSet.Rows) 
			{
				budgetID = (int)dr["budgetID"];
				// A deleted row matching the old default means a new default must be chosen.
				if(budgetID == dtFiscalYear.Rows[0][IxtaVik.TzFiscalYearFilter.DefBudgetFID].IntValue) 
				{
					isNewDefaultBudget = false;
				}

				// The budget delete and the period delete each get their own criteria, added just
				// before the call.
				dbm.Table = IxtaVik.TzTable.Budget;
				dbm.Criteria.Add( IxtaVik.TzBudgetFilter.ID, IxtaVik.TzSQLOperator.Like, budgetID );
				lastError = dbm.dbDelete();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

				dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, budgetID );
				lastError = dbm.dbDelete();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}

			IxtaVik.TzDataTable dtBudget = null;
			if(!isNewDefaultBudget) {
				dbm.Table = IxtaVik.TzTable.Budget;
				dbm.SelFlt = dbm.SelFlt.Empty | IxtaVik.TzBudgetFilter.ID;
				dbm.FrnFlt = dbm.FrnFlt.Empty | IxtaVik.TzBudgetFrnFilter.IsDefault;
				dbm.Criteria.Add( IxtaVik.TzBudgetFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID );
				dbm.Order.Add( IxtaVik.TzBudgetFrnFilter.IsDefault );
						
				lastError = dbm.dbSelect( out dtBudget );
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}

			// isNewDefaultBudget true means the old default survived and is written back.
			if(isNewDefaultBudget || ( dtBudget != null && dtBudget.Rows.Count > 0)) 
			{
				dbm.Table = IxtaVik.TzTable.FiscalYear;
				dbm.DataRow[IxtaVik.TzFiscalYearFilter.DefBudgetFID].Value = (isNewDefaultBudget ? dtFiscalYear.Rows[0][IxtaVik.TzFiscalYearFilter.DefBudgetFID].IntValue : dtBudget.Rows[0].ID);

				dbm.UpdFlt  = dbm.UpdFlt.Empty | IxtaVik.TzFiscalYearFilter.DefBudgetFID;
				
				dbm.Criteria.Add( IxtaVik.TzFiscalYearFilter.ID, IxtaVik.TzSQLOperator.Like, TZ_CI.FiscalYearID);
			
				lastError = dbm.dbUpdate();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}

			// A DataTable can belong to only one DataSet, so it leaves ds_in before joining
			// ds_out.
			ds_in.Tables.Remove( dtSet );

			if( dtSet != null )
				ds_out.Tables.Add( dtSet );
			

			return lastError;
		}

		/// <summary>
		/// Deletes the month rows of each listed budget, account and cost center combination. An
		/// empty Budget table returns at once and stays in ds_in; otherwise the table is moved to
		/// ds_out.
		/// </summary>
		internal static IxtaVik.TzCommandError DeleteAccount(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", -1, "budgetID", typeof( int ), "accountFID", typeof( int ), "costCenterFID", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtSet = ds_in.Tables["Budget"];

			if( dtSet.Rows.Count == 0 ) return IxtaVik.TzCommandError.dsNone;

			foreach ( DataRow dr in dtSet.Rows) 
			{
				int budgetID = (int) dr["budgetID"];
				int accountFID = (int) dr["accountFID"];
				int costCenterFID = (int) dr["costCenterFID"];

				// Each row gets a new manager, so each delete carries only that row's three
				// criteria.
				IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
				dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.AccountFID, IxtaVik.TzSQLOperator.Like, accountFID );
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.Like, costCenterFID);
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, budgetID);

				lastError = dbm.dbDelete();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}
			
			
			ds_in.Tables.Remove( dtSet );
			ds_out.Tables.Add( dtSet );

			return IxtaVik.TzCommandError.dsNone;
		}

		/// <summary>
		/// Like DeleteAccount but without an account filter: all month rows of the cost center in
		/// the given budget are deleted, across every account.
		/// </summary>
		internal static IxtaVik.TzCommandError DeleteCostCenter(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError lastError = IxtaVik.TzCommandError.dsNone;

			lastError = SQLTransaction.CheckOnInputValues( ds_in, "Budget", -1, "budgetID", typeof( int ), "costCenterFID", typeof( int ));
			if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;

			DataTable dtSet = ds_in.Tables["Budget"];

			if( dtSet.Rows.Count == 0 ) return IxtaVik.TzCommandError.dsNone;

			foreach ( DataRow dr in dtSet.Rows) 
			{
				int budgetID = (int) dr["budgetID"];
				int costCenterFID = (int) dr["costCenterFID"];

				IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager( TZ_CI, false );
				dbm.Table = IxtaVik.TzTable.BudgetPeriod;
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.CostCenterFID, IxtaVik.TzSQLOperator.Like, costCenterFID);
				dbm.Criteria.Add( IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Like, budgetID);

				lastError = dbm.dbDelete();
				if( lastError != IxtaVik.TzCommandError.dsNone ) return lastError;
			}
			ds_in.Tables.Remove( dtSet );
			ds_out.Tables.Add( dtSet );

			return IxtaVik.TzCommandError.dsNone;
		}

		/// <summary>
		/// Appends the period columns for the range to dtBudget, both dates trimmed to the first of
		/// the month: a year column first when Year is set, then per month a quarter column before
		/// every third month from the first when Quarter is set, and the month column when Month is
		/// set. Example with all flags over twelve months: year, quarter 1, three months, quarter 2
		/// and so on, 17 columns. Returns the month count, such as 12, whatever the flags.
		/// </summary>
		private static int CreateBudgetGridSchema(DateTime dateFrom, DateTime dateUntil, Type columnType, ref DataTable dtBudget, IxtaVik.TzBudgetPeriods periods ) 
		{

			dateFrom = new DateTime(dateFrom.Year, dateFrom.Month, 1);
			dateUntil = new DateTime(dateUntil.Year, dateUntil.Month, 1);

			int months = 0;
			int quarters = 1;

			if( ((uint)periods & (uint)IxtaVik.TzBudgetPeriods.Year) > 0 )
				AddColumn(ref dtBudget, strYearCaption, columnType, dateFrom, IxtaVik.TzBudgetPeriods.Year);
			
			while(dateUntil.CompareTo(dateFrom) >= 0) 
			{
				// Quarters follow the month count from the range start, not calendar quarters; a
				// thirteen-month range gets a fifth quarter column for its last month.
				if(  ((uint)periods & (uint)IxtaVik.TzBudgetPeriods.Quarter) > 0 && ( months % intMonthInQuarter == 0 ))
				{
					AddColumn(ref dtBudget, quarters.ToString() + strQuarterCaption, columnType, dateFrom, IxtaVik.TzBudgetPeriods.Quarter);
					quarters++;
				}
				if(((uint)periods & (uint)IxtaVik.TzBudgetPeriods.Month) > 0 )
					AddColumn(ref dtBudget, dateFrom.ToString(strMonthFormat), columnType, dateFrom, IxtaVik.TzBudgetPeriods.Month);
				
				months++;
				dateFrom = dateFrom.AddMonths(1);
			}
			return months;
		}

		/// <summary>
		/// The column default carries the column's metadata: DateTime columns default to the first
		/// month they cover (the year column to the range start), decimal columns to 0 and int
		/// columns to the period flag, so a new row already holds dates, zero amounts or kinds.
		/// </summary>
		private static void AddColumn(ref DataTable dt, string columnName, Type columnType, DateTime dateFrom, IxtaVik.TzBudgetPeriods period) 
		{
			dt.Columns.Add( columnName, columnType );
			if( columnType.Equals(typeof( DateTime )))
				dt.Columns[columnName].DefaultValue = dateFrom.Date;
			if( columnType.Equals(typeof( decimal )))
				dt.Columns[columnName].DefaultValue = 0m;
			if( columnType.Equals( typeof( int)))
				dt.Columns[columnName].DefaultValue = (int)period;
		}

		/// <summary>
		/// Returns the share of fullAmount for quarter currQuarter. Spans of up to three months
		/// keep the whole amount. Earlier quarters get the amount divided by the quarter count when
		/// the months form whole quarters, else three months' worth at the monthly rate, rounded to
		/// two places; the last quarter gets fullAmount minus sumAmount. Example: 140.00 over
		/// fourteen months gives 30.00 to each of the first four quarters and 20.00 to the fifth.
		/// </summary>
		private static decimal GetQuarterAmount(int currPeriod, int periodCount, int currQuarter, int quarterCount, decimal fullAmount, decimal sumAmount) 
		{        
			if(periodCount == 1 || periodCount <= intMonthInQuarter)
				return fullAmount;
			if( currQuarter != quarterCount)
				return
					periodCount % intMonthInQuarter == 0 
					? decimal.Round(fullAmount /  (decimal) quarterCount, intBudgetAmountTrancate) 
					: decimal.Round(fullAmount / (decimal) periodCount * (decimal) intMonthInQuarter, intBudgetAmountTrancate);
			return fullAmount - sumAmount;
		}

		/// <summary>
		/// Returns the share of quarterAmount for month currPeriod. A month that is neither the
		/// span's last nor a quarter's third gets the quarter share divided by three, or by the
		/// leftover month count in a short last quarter, rounded to two places; the closing month
		/// gets quarterAmount minus sumAmount. Example: a last quarter of 20.00 over months 13 and
		/// 14 gives 10.00 each; 25.00 over three months gives 8.33, 8.33 and 8.34.
		/// </summary>
		private static decimal GetMonthAmount(int currPeriod, int periodCount, int currQuarter, int quarterCount, decimal quarterAmount, decimal sumAmount) 
		{
			// A single-month span takes the whole share.
			if(periodCount == 1)
				return quarterAmount;
			if(currPeriod != periodCount && (currPeriod % intMonthInQuarter != 0 )) 
			{
				int count = intMonthInQuarter;
				if( currQuarter == quarterCount && periodCount % intMonthInQuarter != 0)
					count = periodCount % intMonthInQuarter;

				return decimal.Round(quarterAmount / (decimal) count, intBudgetAmountTrancate);
			}
			return quarterAmount - sumAmount;
		}

	}
}
