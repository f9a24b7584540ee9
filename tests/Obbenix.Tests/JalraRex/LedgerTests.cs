using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// The bookkeeping jobs of a chosen client through the REST sessions' client class: the chart
    /// of accounts, postings, balances, budgets and fiscal years.
    /// </summary>
    public class LedgerTests
    {
        /// <summary>
        /// A chart "Main" with the account areas Balance (balance sheet) and Result (profit and
        /// loss) and the accounts Cash 1000, Loan 2000, Sales 3000 and Rent 4000, made by the
        /// chart commands (SaveCoa, SaveAccArea, NewAccount) as the chart's screens send them; the
        /// test gets the accounts' IDs by code.
        /// </summary>
        private static void WithChart(Action<StandInDatabase.RestClient, Dictionary<string, int>, ObbenixDB> test)
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                TzDataRow coa = new TzDataRow(TzTable.COA);
                coa[TzCOAFilter.Name].Value = "Main";
                coa[TzCOAFrnFilter.ParentID].Value = -1;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCoa, coa).Result);
                // The client's master chart (the chart a new client takes from its template): no command marks one.
                Sql(clientDB, "UPDATE COA SET IsMaster = 1");
                foreach (string name in new[] { "Balance", "Result" })
                {
                    TzDataRow area = new TzDataRow(TzTable.AccountArea);
                    area[TzAccountAreaFilter.Name].Value = name;
                    area[TzAccountAreaFilter.BalanceOrNominal].Value = name == "Balance";
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveAccArea, area).Result);
                }
                Dictionary<string, int> accounts = new Dictionary<string, int>();
                foreach (var account in new[] { Tuple.Create("1000", "Cash", 1), Tuple.Create("2000", "Loan", 2), Tuple.Create("3000", "Sales", 3), Tuple.Create("4000", "Rent", 4) })
                    using (TzQuery reply = NewAccount(manager, account.Item1, account.Item2, account.Item3))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        accounts[account.Item1] = Convert.ToInt32(reply.DS.Tables["Account"].Rows[0]["accountID"]);
                    }
                test(manager, accounts, clientDB);
            });
        }

        private static TzQuery NewAccount(PelvaTor.TzClientManager manager, string code, string name, int accountType)
        {
            TzDataRow account = new TzDataRow(TzTable.Account);
            account[TzAccountFilter.Code].Value = code;
            account[TzAccountFilter.Name].Value = name;
            account[TzAccountFilter.AccTypeFID].Value = accountType;
            account[TzAccountFilter.AccountTypeFID].Value = accountType;
            account[TzAccountFrnFilter.COACode].Value = code;
            account[TzAccountFrnFilter.COAName].Value = name;
            return Send(manager, TzCommand.NewAccount, account, new TzDataRow(TzTable.COATreeView));
        }

        /// <summary>A command no client class method sends, through the client class's query.</summary>
        private static TzQuery Send(PelvaTor.TzClientManager manager, TzCommand cmd, params TzDataRow[] rows)
        {
            using (TzQuery query = new TzQuery(cmd))
            {
                foreach (TzDataRow row in rows)
                    query.DS.Tables.Add(row.ExportToDataTable());
                return manager.ProcessQuery(query, false);
            }
        }

        private static void Sql(ObbenixDB db, string sql)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, UserID = db.Login, Password = db.Password, Pooling = false };
            using (var cn = new SqlConnection(cs.ToString()))
            {
                cn.Open();
                new SqlCommand(sql, cn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The chart's accounts are listed (GetAccounts) and stand in the chart's tree with their
        /// codes (GetCOATree); an account without a code is refused.
        /// </summary>
        [Fact]
        public void ChartWithAccounts()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { "1000", "2000", "3000", "4000" }, manager.Accounts.Select(a => a.Code).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
                Assert.Equal("Main", manager.COAs.Single().Name);
                Assert.Equal(new[] { "1000", "2000", "3000", "4000" }, manager.COAs.Single().TreeItems.Select(i => i.Code).OrderBy(c => c).ToArray());
                using (TzQuery reply = NewAccount(manager, "", "No code", 4))
                    Assert.Equal(TzCommandError.CheckInput_ColumnStringSymbols, reply.Result);
            });
        }
    }
}
