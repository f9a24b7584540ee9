using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;
using SortOrder = System.Windows.Forms.SortOrder;

namespace Obbenix.Tests.JalraRex
{
    public class TzDBManagerTests
    {
        /// <summary>A session's database as TzDBManager sees it: one connection to the stand-in.</summary>
        internal class Session : IDBInfo, IDisposable
        {
            public SqlConnection SQLConnection { get; }
            public SqlTransaction SQLTransaction => null;
            public List<string> Errors = new List<string>();
            public Session(string cs) { SQLConnection = new SqlConnection(cs); SQLConnection.Open(); }
            public int UserID => 1;
            public string Login => "sa";
            public string DBID => "Books";
            public IEnumerable<TzDataRow> UserClients => Enumerable.Empty<TzDataRow>();
            public IEnumerable<TzDataRow> Users => Enumerable.Empty<TzDataRow>();
            public TzCommandError CheckState(SqlCommand sqlCmd, SqlException ex)
            {
                if (ex == null)
                    return TzCommandError.OK;
                Errors.Add(ex.Message);
                return TzCommandError.SQLError;
            }
            public void Dispose() => SQLConnection.Dispose();
        }

        /// <summary>Runs the test on a session of a new database "Books" of an in-process stand-in.</summary>
        internal static void WithSession(Action<Session> test)
        {
            StandInDatabase.With(cs =>
            {
                using (var session = new Session(cs))
                {
                    new SqlCommand("CREATE TABLE [AccountType] ([AccountTypeID] int IDENTITY(1,1) PRIMARY KEY, [creditDebit] int)", session.SQLConnection).ExecuteNonQuery();
                    test(session);
                }
            });
        }

        [Fact]
        public void InsertsSelectsUpdatesAndDeletesWithParametersThroughTheStandIn()
        {
            WithSession(session =>
            {
                var dbm = new TzDBManager(session, TzTable.AccountType);
                var ids = new List<int>();
                foreach (int creditDebit in new[] { 1, 2, 2 })
                {
                    dbm.DataRow = new TzDataRow(TzTable.AccountType);
                    dbm.DataRow[TzAccountTypeFilter.creditDebit].Value = creditDebit;
                    Assert.Equal(TzCommandError.OK, dbm.dbInsert());
                    ids.Add(dbm.LastID);
                }
                Assert.Equal(new[] { 1, 2, 3 }, ids);

                dbm.Table = TzTable.AccountType;
                dbm.DataRow[TzAccountTypeFilter.creditDebit].Value = 5;
                dbm.UpdFlt = TzFilter.EmptyFilter | TzAccountTypeFilter.creditDebit;
                dbm.Criteria.Add(TzAccountTypeFilter.AccountTypeID, TzSQLOperator.In, new[] { 1, 3 });
                int rows;
                Assert.Equal(TzCommandError.OK, dbm.dbUpdate(out rows));
                Assert.Equal(2, rows);

                dbm.Table = TzTable.AccountType;
                dbm.Criteria.Add(TzAccountTypeFilter.creditDebit, TzSQLOperator.NotEqual, 2);
                dbm.Order.Add(TzAccountTypeFilter.AccountTypeID, SortOrder.Descending);
                DataTable dt;
                Assert.Equal(TzCommandError.OK, dbm.dbSelect(out dt));
                Assert.Equal(new long[] { 3, 1 }, dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["AccountTypeID"])));

                dbm.Table = TzTable.AccountType;
                dbm.Criteria.Add(TzAccountTypeFilter.creditDebit, TzSQLOperator.Equal, 5);
                Assert.Equal(TzCommandError.OK, dbm.dbDelete());
                int count;
                dbm.Table = TzTable.AccountType;
                Assert.Equal(TzCommandError.OK, dbm.dbCount(out count));
                Assert.Equal(1, count);
                Assert.Empty(session.Errors);
            });
        }

        [Fact]
        public void NullAndEmptyListConditionsAndSqlErrorsAreTheSessionsErrors()
        {
            WithSession(session =>
            {
                new SqlCommand("INSERT INTO [AccountType] ([creditDebit]) VALUES (NULL); INSERT INTO [AccountType] ([creditDebit]) VALUES (1)", session.SQLConnection).ExecuteNonQuery();
                var dbm = new TzDBManager(session, TzTable.AccountType);
                int count;
                dbm.Criteria.Add(TzAccountTypeFilter.creditDebit, TzSQLOperator.Equal, DBNull.Value);
                Assert.Equal(TzCommandError.OK, dbm.dbCount(out count));
                Assert.Equal(1, count);
                dbm.Table = TzTable.AccountType;
                dbm.Criteria.Add(TzAccountTypeFilter.AccountTypeID, TzSQLOperator.In, new int[0]);
                Assert.Equal(TzCommandError.OK, dbm.dbCount(out count));
                Assert.Equal(0, count);

                dbm.CommandText = "SELECT * FROM [NoSuchTable]";
                DataTable dt;
                Assert.Equal(TzCommandError.SQLError, dbm.dbFill("x", out dt));
                Assert.Single(session.Errors);
            });
        }

        /// <summary>
        /// The postings the balances read (Balance.SelectPostings, TzReportCalculator): their date,
        /// registered flag and client are their transaction's (its document date, posted flag, and
        /// the client of its fiscal year).
        /// </summary>
        [Fact]
        public void PostingsTakeDateRegisteredFlagAndClientFromTheirTransaction()
        {
            StandInDatabase.With(cs =>
            {
                using (var session = new Session(cs))
                {
                    StandInDatabase.CreateSchema(session.SQLConnection);
                    new SqlCommand("INSERT INTO FiscalYear (ClientFID) VALUES (7); INSERT INTO [Transaction] (TransactionID, DocDate, isPosted, FiscalYearFID) VALUES (@a, '2026-03-05', 1, 1), (@b, '2026-03-06', 0, 1);"
                        + " INSERT INTO Posting (TransactionFID, Amount) VALUES (@a, 10), (@b, 20)", session.SQLConnection)
                    { Parameters = { new SqlParameter("@a", Guid.NewGuid()), new SqlParameter("@b", Guid.NewGuid()) } }.ExecuteNonQuery();
                    var dbm = new TzDBManager(session, TzTable.Posting);
                    dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.Amount;
                    dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.DocRegDate;
                    dbm.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.GTE, new DateTime(2026, 3, 1));
                    dbm.Criteria.Add(TzPostingFrnFilter.IsRegistered, TzSQLOperator.E, true);
                    dbm.Criteria.Add(TzPostingFrnFilter.ClientFID, TzSQLOperator.E, 7);
                    DataTable dt;
                    Assert.Equal(TzCommandError.OK, dbm.dbSelect(out dt));
                    Assert.Equal(new DateTime(2026, 3, 5), new TzDataRow(dt.Rows.Cast<DataRow>().Single())[TzPostingFrnFilter.DocRegDate].DateValue);
                    Assert.Equal(10m, Convert.ToDecimal(dt.Rows[0]["Amount"]));
                }
            });
        }
    }
}
