using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IxtaVik;
using JalraRex;
using TelbeNix;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// The jobs of a chosen client's data (clients, master data, data views, localization,
    /// documents), each sent through the REST sessions' client class to the running server.
    /// </summary>
    public class ClientDataTests
    {
        /// <summary>Sends a command with its input tables; the answer's result, its tables in answer.</summary>
        private static TzCommandError Send(PelvaTor.TzClientManager manager, TzCommand cmd, out DataSet answer, params DataTable[] input)
        {
            using (TzQuery query = new TzQuery(cmd))
            {
                foreach (DataTable table in input)
                    query.DS.Tables.Add(table);
                query.Empty = input.Length == 0;
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    answer = reply.DS.Copy();
                    return reply.Result;
                }
            }
        }

        private static DataTable Row(string table, params object[] columns)
        {
            DataTable result = new DataTable(table);
            for (int i = 0; i < columns.Length; i += 2)
                result.Columns.Add((string)columns[i], columns[i + 1].GetType());
            result.Rows.Add(Enumerable.Range(0, columns.Length / 2).Select(i => columns[2 * i + 1]).ToArray());
            return result;
        }

        /// <summary>
        /// The chosen client's countries AT and DE and languages DE and FR (SaveCountries, LanguageSave), and its defaults
        /// as stored with DE and FR its own and its parties' country and language, changed as given, saved (SaveDefaults).
        /// </summary>
        private static void SaveDefaults(PelvaTor.TzClientManager manager, ObbenixDB clientDB, Action<DataRow> change = null)
        {
            DataTable stored = LedgerTests.Rows(clientDB, "SELECT * FROM IsDefault WHERE ClientFID = " + manager.Client.ID);
            DataSet answer;
            foreach (var master in new[] { (TzTable.Country, (Enum)TzCountryFilter.CountryCode, "AT", "Country"), (TzTable.Country, TzCountryFilter.CountryCode, "DE", "Country"),
                (TzTable.Language, TzLanguageFilter.ISOCode, "DE", "Language"), (TzTable.Language, TzLanguageFilter.ISOCode, "FR", "Language") })
            {
                var row = new TzDataRow(master.Item1);
                row[master.Item2].Value = master.Item3;
                Assert.Equal(TzCommandError.OK, Send(manager, master.Item1 == TzTable.Country ? TzCommand.SaveCountries : TzCommand.LanguageSave, out answer, row.ExportToDataTable()));
                stored.Rows[0]["IsDefault" + master.Item4 + "FID"] = stored.Rows[0]["IsDefaultParty" + master.Item4 + "FID"] = answer.Tables[master.Item4].Rows[0][master.Item4 + "ID"];
            }
            change?.Invoke(stored.Rows[0]);
            TzDataRow defaults = new TzDataRow(TzTable.IsDefault);
            defaults.Import(stored.Rows[0]);
            DataTable input = defaults.ExportToDataTable();
            foreach (DataColumn column in input.Columns.Cast<DataColumn>().Where(c => input.Rows[0].IsNull(c) && c.DataType != typeof(string)))
                input.Rows[0][column] = column.DataType == typeof(DateTime) ? (object)new DateTime(2026, 1, 1) : Activator.CreateInstance(column.DataType);
            Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveDefaults, out answer, input));
        }

        /// <summary>Whether the defaults of the client of that name, its own and its parties', name its own country DE and language FR.</summary>
        private static void AssertDefaultsNameItsOwnDEAndFR(ObbenixDB db, string client)
        {
            Assert.Equal(1, Receivables.Books.Scalar(db, "SELECT COUNT(*) FROM IsDefault d JOIN Country c ON c.CountryID = d.IsDefaultCountryFID AND c.CountryID = d.IsDefaultPartyCountryFID"
                + " AND c.ClientFID = d.ClientFID JOIN Language l ON l.LanguageID = d.IsDefaultLanguageFID AND l.LanguageID = d.IsDefaultPartyLanguageFID AND l.ClientFID = d.ClientFID"
                + " JOIN Client k ON k.ClientID = d.ClientFID WHERE c.code = 'DE' AND l.ISOCode = 'FR' AND k.Name = '" + client + "'"));
        }

        /// <summary>The name of the client's own bank account that the defaults of the client of that name name, else their bank account's key (-1: none).</summary>
        private static object DefaultBankAccount(ObbenixDB db, string client)
        {
            return Receivables.Books.Scalar(db, "SELECT IsNull(b.name, CAST(d.IsDefaultBankAccountFID AS NVARCHAR(10))) FROM IsDefault d JOIN Client k ON k.ClientID = d.ClientFID"
                + " LEFT JOIN BankAccount b ON b.BankAccountID = d.IsDefaultBankAccountFID AND b.ClientFID = d.ClientFID WHERE k.Name = '" + client + "'");
        }

        /// <summary>
        /// The master data classes' kinds (OnMDPartner, OnMDLanguage, OnMDInterest, OnMDDepreciation,
        /// OnMDPayTerm, OnMDNumRange, the number range in the current fiscal year; OnMDReminderFee): each saved (its Save command, the client's column set by the server), listed
        /// (its Get command through its data view, the answer's table named after the kind's table)
        /// and deleted by its key, then no more listed. A partner is also changed (saved again with
        /// its key) and listed changed by the client class.
        /// </summary>
        [Fact]
        public void MasterDataClassesSaveListAndDeleteTheirKinds()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var kinds = new[]
                {
                    new { Table = TzTable.Partner, Field = (Enum)TzPartnerFilter.Name, Save = TzCommand.PartnerSave, Get = TzCommand.PartnerGet, Delete = TzCommand.PartnerDelete, Key = new object[] { "PartnerID" } },
                    new { Table = TzTable.Language, Field = (Enum)TzLanguageFilter.Language, Save = TzCommand.LanguageSave, Get = TzCommand.LanguageGet, Delete = TzCommand.LanguageDelete, Key = new object[] { "LanguageID", "Language", "" } },
                    new { Table = TzTable.Interest, Field = (Enum)TzInterestFilter.Name, Save = TzCommand.InterestSave, Get = TzCommand.InterestGet, Delete = TzCommand.InterestDelete, Key = new object[] { "interestID" } },
                    new { Table = TzTable.Depreciation, Field = (Enum)TzDepreciationFilter.Name, Save = TzCommand.DepreciationSave, Get = TzCommand.DepreciationGet, Delete = TzCommand.DepreciationDelete, Key = new object[] { "depreciationID" } },
                    new { Table = TzTable.PayTerm, Field = (Enum)TzPayTermFilter.Code, Save = TzCommand.PayTermSave, Get = TzCommand.PayTermGet, Delete = TzCommand.PayTermDelete, Key = new object[] { "payTermID" } },
                    new { Table = TzTable.NumRange, Field = (Enum)TzNumRangeFilter.prefix, Save = TzCommand.NumRangeSave, Get = TzCommand.NumRangeGet, Delete = TzCommand.NumRangeDelete, Key = new object[] { "NumRangeID", "NumRange", 0 } },
                };
                foreach (var kind in kinds)
                {
                    string table = TzTableProvider.Instance.GetTableName(kind.Table);
                    var row = new TzDataRow(kind.Table);
                    row[kind.Field].Value = "Holding AG";
                    DataSet answer;
                    Assert.Equal(TzCommandError.OK, Send(manager, kind.Save, out answer, row.ExportToDataTable()));
                    int id = (int)answer.Tables[table].Rows[0][(string)kind.Key[0]];

                    Assert.Equal(TzCommandError.OK, Send(manager, kind.Get, out answer));
                    Assert.Equal(new object[] { "Holding AG" }, answer.Tables[table].Rows.Cast<DataRow>().Select(r => r[TzField.Get(kind.Field).Name]));
                    if (kind.Table == TzTable.Partner)
                    {
                        // Saved again with a change, the row of its key is updated.
                        var saved = new TzDataRow(kind.Table) { ID = id };
                        saved[TzPartnerFilter.Name].Value = "Holding SA";
                        Assert.Equal(TzCommandError.OK, Send(manager, kind.Save, out answer, saved.ExportToDataTable()));
                        Assert.Equal(TzCommandError.OK, manager.LoadPartners());
                        Assert.Equal(new[] { "Holding SA" }, manager.Partners.Select(p => p[TzPartnerFilter.Name].StringValue));
                    }

                    Assert.Equal(TzCommandError.OK, Send(manager, kind.Delete, out answer, Row(table, new object[] { kind.Key[0], id }.Concat(kind.Key.Skip(1)).ToArray())));
                    Assert.Equal(TzCommandError.OK, Send(manager, kind.Get, out answer));
                    Assert.Empty(answer.Tables[table].Rows);
                }

                // A reminder fee level (OnMDReminderFee: its own input, a new level's key -1).
                DataSet fees;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ReminderFeeSave, out fees, Row("ReminderFee", "reminderfeeID", -1, "days", 10, "fee", 5m)));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ReminderFeeGet, out fees));
                Assert.Equal(10, fees.Tables["ReminderFee"].Rows.Cast<DataRow>().Single()["days"]);
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ReminderFeeDelete, out fees, Row("ReminderFee", "reminderfeeID", 1)));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ReminderFeeGet, out fees));
                Assert.Empty(fees.Tables["ReminderFee"].Rows);
            });
        }

        /// <summary>
        /// The rows of a master-data row (OnMDCurrencyRate, OnMDInterestRate, OnMDPayTermDet): a
        /// currency's rate, an interest's rate and a pay term's detail, each saved and read back by
        /// its parent (its Get command; the pay term's detail also with the client's pay terms); a
        /// pay type of the database listed (OnMDPayType).
        /// </summary>
        [Fact]
        public void MasterDataRatesAndDetailsAreSavedAndReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var currency = new TzDataRow(TzTable.Currency);
                currency[TzCurrencyFilter.Code].Value = "EUR";
                var interest = new TzDataRow(TzTable.Interest);
                interest[TzInterestFilter.Name].Value = "Loan";
                var term = new TzDataRow(TzTable.PayTerm);
                term[TzPayTermFilter.Code].Value = "30N";
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CurrencySave, out answer, currency.ExportToDataTable()));
                int currencyID = (int)answer.Tables["Currency"].Rows[0]["CurrencyID"];
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.InterestSave, out answer, interest.ExportToDataTable()));
                int interestID = (int)answer.Tables["Interest"].Rows[0]["interestID"];
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.PayTermSave, out answer, term.ExportToDataTable()));
                int termID = (int)answer.Tables["PayTerm"].Rows[0]["payTermID"];

                var rate = new TzDataRow(TzTable.CurrencyRate);
                rate[TzCurrencyRateFilter.CurrencyFID].Value = currencyID;
                rate[TzCurrencyRateFilter.DateFrom].Value = new DateTime(2026, 3, 1);
                rate[TzCurrencyRateFilter.Rate].Value = 0.95m;
                rate[TzCurrencyRateFilter.ModDate].Value = new DateTime(2026, 3, 1);
                rate[TzCurrencyRateFilter.ModUserID].Value = 1;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CurrencyRateSave, out answer, rate.ExportToDataTable()));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CurrencyRateGet, out answer, Row("CurrencyRate", "currencyFID", currencyID)));
                Assert.Equal(0.95m, answer.Tables["CurrencyRate"].Rows.Cast<DataRow>().Single()["Rate"]);

                var interestRate = new TzDataRow(TzTable.InterestRate);
                interestRate[TzInterestRateFilter.InterestFID].Value = interestID;
                interestRate[TzInterestRateFilter.fromDate].Value = new DateTime(2026, 1, 1);
                interestRate[TzInterestRateFilter.debitInterest].Value = 5m;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.InterestRateSave, out answer, interestRate.ExportToDataTable()));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.InterestRateGet, out answer, Row("InterestRate", "interestFID", interestID)));
                Assert.Equal(5m, answer.Tables["InterestRate"].Rows.Cast<DataRow>().Single()["debitInterest"]);

                var detail = new TzDataRow(TzTable.PayTermDetail);
                detail[TzPayTermDetailFilter.PayTerm].Value = termID;
                detail[TzPayTermDetailFilter.CalcSeq].Value = "1";
                detail[TzPayTermDetailFilter.Rate].Value = 2m;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.PayTermDetSave, out answer, detail.ExportToDataTable()));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.PayTermDetGet, out answer, Row("PayTermDetail", "payTermFID", termID)));
                Assert.Equal(2m, answer.Tables["PayTermDetail"].Rows.Cast<DataRow>().Single()["Rate"]);
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.PayTermGet, out answer));
                Assert.Equal(termID, answer.Tables["PayTermDetail"].Rows.Cast<DataRow>().Single()["payTermFID"]);

                // Pay types have no save command: a type of the database is listed by the client class.
                var builder = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = clientDB.Database, UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
                using (var cn = new SqlConnection(builder.ToString()))
                {
                    cn.Open();
                    new SqlCommand("INSERT INTO PayType (PersonRoleFID) VALUES (2)", cn).ExecuteNonQuery();
                }
                Assert.Equal(TzCommandError.OK, manager.LoadPayTypes());
                Assert.Single(manager.PayTypes);
            });
        }

        /// <summary>
        /// A VAT code with its rate in the current VAT period (OnMDVat): saved (the code and its
        /// VATRate row), listed with its rate by the client class (VatGet), saved again with another
        /// rate, deleted with its rates (VatDelete) and no more listed.
        /// </summary>
        [Fact]
        public void VatCodeWithItsRateIsSavedListedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataTable code = Row("Vat", "vatID", -1, "vatPeriodFID", manager.VatPeriod.ID, "code", "V81", "description", "VAT 8.1 %",
                    "accountFID", -1, "isInclusive", true, "isInputTax", false, "rate", 8.1m, "quote", 0m);
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatSave, out answer, code.Copy()));
                Assert.Equal(TzCommandError.OK, manager.LoadVATCodes());
                Assert.Equal(8.1m, manager.VATCodes.Single().Rate);

                code.Rows[0]["vatID"] = manager.VATCodes[0].ID;
                code.Rows[0]["rate"] = 8m;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatSave, out answer, code.Copy()));
                Assert.Equal(TzCommandError.OK, manager.LoadVATCodes());
                Assert.Equal(8m, manager.VATCodes.Single().Rate);

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatDelete, out answer, Row("Vat", "vatID", manager.VATCodes[0].ID)));
                Assert.Equal(TzCommandError.OK, manager.LoadVATCodes());
                Assert.Empty(manager.VATCodes);
                Assert.Equal(0, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM VATRate"));
            });
        }

        /// <summary>
        /// A VAT period with its VAT codes' rates (OnMDVatPeriod): a period from 1 July saved with
        /// code V81 at 8.1 % (VatPeriodSave: the period, the code and its rate in it), read by the
        /// period's wizard (VatPeriodWizard: the latest period and its codes), deleted with its
        /// rates (VatPeriodDelete).
        /// </summary>
        [Fact]
        public void VatPeriodWithItsCodesRatesIsSavedReadAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatPeriodSave, out answer, Row("VATPeriod", "ID", -1, "DateFrom", new DateTime(2026, 7, 1), "LinkVATReport", Guid.Empty),
                    Row("Vat", "VatID", -1, "Code", "V81", "Description", "VAT 8.1 %", "AccountFID", -1, "IsInclusive", true, "IsInputTax", false, "Rate", 8.1m, "Quote", 0m),
                    new TzDataTable(TzTable.VatPeriodGroup).Export(), new TzDataTable(TzTable.VatGroupDetail).Export()));
                int period = (int)answer.Tables["VATPeriod"].Rows[0]["ID"];

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatPeriodWizard, out answer, Row("VATPeriod", "ID", -1)));
                Assert.Equal(period, answer.Tables["VATPeriod"].Rows[0]["ID"]);
                DataRow code = answer.Tables["Vat"].Rows.Cast<DataRow>().Single();
                Assert.Equal(("V81", period), ((string)code["Code"], (int)code["VATPeriodFID"]));
                Assert.Equal(8.1m, Receivables.Books.Scalar(clientDB, "SELECT Rate FROM VATRate"));

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatPeriodDelete, out answer, Row("VATPeriod", "ID", period)));
                Assert.Equal(1, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM VATPeriod"));
                Assert.Equal(0, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM VATRate"));
            });
        }

        /// <summary>
        /// The plugins' kinds (TzCountryCmdPlugin, TzCurrencyCmdPlugin): a country and a currency
        /// saved, listed by the client class, deleted by their key and no more listed.
        /// </summary>
        [Fact]
        public void PluginsSaveListAndDeleteCountriesAndCurrencies()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var country = new TzDataRow(TzTable.Country);
                country[TzCountryFilter.CountryCode].Value = "CH";
                var currency = new TzDataRow(TzTable.Currency);
                currency[TzCurrencyFilter.Code].Value = "CHF";
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCountries, out answer, country.ExportToDataTable()));
                int countryID = (int)answer.Tables["Country"].Rows[0]["CountryID"];
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CurrencySave, out answer, currency.ExportToDataTable()));
                int currencyID = (int)answer.Tables["Currency"].Rows[0]["CurrencyID"];

                Assert.Equal(TzCommandError.OK, manager.LoadCountries());
                Assert.Equal(new[] { "CH" }, manager.Countries.Select(c => c[TzCountryFilter.CountryCode].StringValue));
                Assert.Equal(TzCommandError.OK, manager.LoadCurrencies());
                Assert.Equal(new[] { "CHF" }, manager.Currencies.Select(c => c[TzCurrencyFilter.Code].StringValue));

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteCountry, out answer, Row("Country", "CountryID", countryID)));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CurrencyDelete, out answer, Row("Currency", "CurrencyID", currencyID)));
                Assert.Equal(TzCommandError.OK, manager.LoadCountries());
                Assert.Empty(manager.Countries);
                Assert.Equal(TzCommandError.OK, manager.LoadCurrencies());
                Assert.Empty(manager.Currencies);
            });
        }

        /// <summary>A bank saved, listed and deleted by the client class (SaveBank, GetBanks, DeleteBank).</summary>
        [Fact]
        public void BankIsSavedListedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var bank = new FenvaVikAPI.Bank { Name = "Kantonalbank", Swift = "KBBECH22" };
                Assert.Equal(TzCommandError.OK, manager.SaveBank(bank));
                Assert.Equal(TzCommandError.OK, manager.LoadBanks());
                Assert.Equal(new[] { "KBBECH22" }, manager.Banks.Select(b => b.Swift));

                Assert.Equal(TzCommandError.OK, manager.DeleteBank(bank));
                Assert.Equal(TzCommandError.OK, manager.LoadBanks());
                Assert.Empty(manager.Banks);
            });
        }

        /// <summary>
        /// A cost centre saved and listed by the client class (SaveCCTreeItem, GetCCTreeItems: the list
        /// takes the client's cost centres that are no templates), deleted (DeleteCCTreeItem).
        /// </summary>
        [Fact]
        public void CostCenterIsSavedListedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var costCenter = new FenvaVikAPI.CostCenter { Code = "100", Name = "Sales" };
                Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(costCenter));
                Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                Assert.Equal(new[] { "Sales" }, manager.CostCenters.Select(c => c.Name));

                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteCCTreeItem, out answer, Row("CostCenter", "CostCenterID", manager.CostCenters[0].ID)));
                Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                Assert.Empty(manager.CostCenters);

                // A subtree (SubTreeFlag) of Plant over Hall (a subtree too) over Line goes with its root, each centre once.
                int src = 0;
                foreach (string name in new[] { "Plant", "Hall", "Line" })
                {
                    var centre = new FenvaVikAPI.CostCenter { Code = name, Name = name };
                    centre[TzCostCenterFilter.SubTreeFlag].Value = name != "Line";
                    centre[TzCostCenterFilter.SrcClientID].Value = src;
                    centre[TzCostCenterFilter.SuperID].Value = 0;
                    Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(centre));
                    Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                    src = manager.CostCenters.Single(c => c.Name == name).ID;
                }
                int[] subtree = new[] { "Plant", "Hall", "Line" }.Select(n => manager.CostCenters.Single(c => c.Name == n).ID).ToArray();
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteCCTreeItem, out answer, Row("CostCenter", "CostCenterID", subtree[0])));
                Assert.Equal(subtree, answer.Tables["CostCenterRemoved"].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["CostCenterID"])).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                Assert.Empty(manager.CostCenters);
            });
        }

        /// <summary>
        /// The last of two cost centres moved to the end of its own level (MoveCCTreeItem) is moved: the first still
        /// points at it (SiblingId).
        /// </summary>
        [Fact]
        public void CostCenterMovedToItsOwnPlaceStaysLinked()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                int next = 0;
                foreach (string name in new[] { "Last", "First" })
                {
                    var centre = new FenvaVikAPI.CostCenter { Code = name, Name = name, ParentId = 0 };
                    centre[TzCostCenterFilter.SiblingId].Value = next;
                    Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(centre));
                    Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                    next = manager.CostCenters.Single(c => c.Name == name).ID;
                }
                int last = manager.CostCenters.Single(c => c.Name == "Last").ID;
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.MoveCCTreeItem, out answer, Row("CostCenter", "CostCenterID", last, "ParentId", 0, "SiblingId", 0)));
                Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                Assert.Equal(last, manager.CostCenters.Single(c => c.Name == "First")[TzCostCenterFilter.SiblingId].IntValue);
            });
        }

        /// <summary>
        /// Projects saved by SaveProject (a project is a cost centre marked as one, with its start and
        /// end date) are listed by GetProjectList with their dates; the cost centre Sales is not.
        /// </summary>
        [Fact]
        public void ProjectsAreListedWithTheirDates()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = "100", Name = "Sales" }));
                foreach (var project in new[] { Tuple.Create("P1", 3, 9), Tuple.Create("P2", 5, 12) })
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveProject, out answer, Row("CostCenter", "costCenterID", -1, "code", project.Item1, "name", "Project " + project.Item1,
                        "comment", "", "startDate", new DateTime(2026, project.Item2, 1), "endDate", new DateTime(2026, project.Item3, 28))));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetProjectList, out answer));
                Assert.Equal(new[] { "P1 2026-03-01 2026-09-28", "P2 2026-05-01 2026-12-28" }, answer.Tables[0].Rows.Cast<DataRow>()
                    .Select(r => r["Code"] + " " + ((DateTime)r["startDate"]).ToString("yyyy-MM-dd") + " " + ((DateTime)r["endDate"]).ToString("yyyy-MM-dd")).OrderBy(p => p));
            });
        }

        /// <summary>
        /// The VAT codes' verification (VatVATVerify, an export and import with the system data unchecked) leaves
        /// the postal codes alone, one without a state code too; the client's verification (VerifyClient) with ISO control keeps one currency of a label
        /// it replaces (" EUR": EUR) and of a language ("deu": DE), and every country.
        /// </summary>
        [Fact]
        public void ExportWithoutSystemDataAndVerificationKeepToTheirTables()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                LedgerTests.Sql(clientDB, "INSERT INTO ZipCode (ZipCode, CountryCode, StateCode, CityName) VALUES ('8000', 'CH', '', 'Zurich')");
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VatVATVerify, out answer));
                Assert.Equal(1, LedgerTests.Id(clientDB, "COUNT(*) FROM ZipCode"));

                LedgerTests.Sql(clientDB, "UPDATE IsDefault SET IsDefaultControlMDISO = 1; INSERT INTO Currency (ClientFID, Isocode) VALUES (1, ' EUR'); INSERT INTO Country (ClientFID, code) VALUES (1, 'AT'), (1, 'DE'); INSERT INTO Language (ClientFID, ISOCode) VALUES (1, 'deu')");
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.VerifyClient, out answer, Row("VerifySettings", "toVerify", true)));
                Assert.Equal("EUR", string.Join(",", LedgerTests.Column(LedgerTests.Rows(clientDB, "SELECT Isocode FROM Currency WHERE Isocode LIKE '%EUR%'"), "Isocode")));
                Assert.Equal(2, LedgerTests.Id(clientDB, "COUNT(*) FROM Country"));
                Assert.Equal(1, LedgerTests.Id(clientDB, "COUNT(*) FROM Language WHERE ISOCode IN ('de', 'deu')"));
            });
        }

        /// <summary>
        /// The chosen client's export (ExportClient as an export of the client) with its receivables and
        /// payables (Books.Ledger): its tables with the client, its fiscal year and VAT period, its
        /// payments, payment run and payment order with its rows; then its deletion (DeleteClient): its
        /// rows (its VAT codes' rates too) are gone, no table holds a row but the server's own (the common
        /// reports and their languages too) and the second client, and the server lists it no more. A second client keeps the database (the
        /// deletion of a database's last client drops the database through SMO, which does not run under Mono).
        /// </summary>
        [Fact]
        public void ClientIsExportedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ExportClient, out answer, Row("ExportSettings", "ExportKind", (int)TzExportKind.ExportClient)));
                Assert.Equal("Demo", answer.Tables["Client"].Rows.Cast<DataRow>().Single()["Name"]);
                Assert.Equal("2026", answer.Tables["FiscalYear"].Rows.Cast<DataRow>().Single()["Name"]);
                Assert.Single(answer.Tables["VATPeriod"].Rows);
                Assert.Equal(new[] { 2, 1, 1, 1, 1, 1 }, new[] { "Payment", "PaymentRun", "PaymentOrder", "PaymentOrderDetail", "PaymentOrderTransaction", "PaymentOrderInvoice" }.Select(t => answer.Tables[t].Rows.Count));

                var builder = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = clientDB.Database, UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
                using (var cn = new SqlConnection(builder.ToString()))
                {
                    cn.Open();
                    new SqlCommand("INSERT INTO Client (Guid, Name) VALUES (NEWID(), 'Archive'); INSERT INTO Vat (ClientFID, Code) VALUES (1, 'V81'); INSERT INTO VATRate (VatFID, VATPeriodFID, Rate) VALUES (1, 1, 8.1)", cn).ExecuteNonQuery();
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteClient, out answer, Row("Client", "GUID", manager.Client.GUID, "removeDMS", false)));
                    Assert.Equal("Archive", new SqlCommand("SELECT Name FROM Client", cn).ExecuteScalar());
                    Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM FiscalYear", cn).ExecuteScalar());
                    Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM VATRate", cn).ExecuteScalar());
                    var tables = new DataTable();
                    new SqlDataAdapter("SELECT name FROM sys.tables", cn).Fill(tables);
                    Assert.Equal(new[] { "Client", "DBInfo", "LocLanguage", "RepLanguage", "Report", "ReportCollection", "ReportCollectionItem", "UserAccount", "UserGroup" }, tables.Rows.Cast<DataRow>().Select(t => (string)t[0])
                        .Where(t => Convert.ToInt32(new SqlCommand("SELECT COUNT(*) FROM [" + t + "]", cn).ExecuteScalar()) > 0).OrderBy(t => t));
                }
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetClientList, out answer));
                Assert.DoesNotContain(answer.Tables["Client"].Rows.Cast<DataRow>(), r => (string)r["Name"] == "Demo");
            });
        }

        /// <summary>
        /// A new client without a name (the client class's SaveClient: NewClient) is refused before
        /// the databases are listed through SMO.
        /// </summary>
        [Fact]
        public void NewClientWithoutNameIsRefused()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Assert.Equal(TzCommandError.CheckInput_ColumnStringSymbols, manager.SaveClient(new FenvaVikAPI.Client { Name = " " }));
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetClientList, out answer));
                Assert.Equal("Demo", answer.Tables["Client"].Rows.Cast<DataRow>().Single()["Name"]);
            });
        }

        /// <summary>
        /// A new client from the chosen one as its template (Books.NewClient: NewClient, its code
        /// naming the target database, then chosen): named and coded as given, with its first fiscal
        /// year over the given dates, its document dates the same; it holds its own copy of the
        /// template's master chart (NewAccount adds an account to it), accounts, VAT code and
        /// defaults (its currency, its discount and fee accounts, its copies of the template's default country DE and
        /// language FR, no default bank account: the template's, Main bank, is not its own, a template giving no bank accounts), the template's chart keeping its seven accounts.
        /// </summary>
        [Fact]
        public void NewClientHoldsItsOwnCopyOfTheTemplatesChartAccountsAndDefaults()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                var bank = new FenvaVikAPI.Bank { Name = "PostFinance", Swift = "POFICHBEXXX" };
                Assert.Equal(TzCommandError.OK, manager.SaveBank(bank));
                var account = new FenvaVikAPI.BankAccount { Name = "Main bank", Iban = "CH4431999123000889012", AccountFID = Receivables.Books.Bank, BankFID = bank.ID };
                Assert.Equal(TzCommandError.OK, manager.SaveBankAccount(account));
                SaveDefaults(manager, clientDB, stored => stored["IsDefaultBankAccountFID"] = account.ID);
                int[] template = { Receivables.Books.Bank, Receivables.Books.Debtors, Receivables.Books.InputVat, Receivables.Books.Creditors, Receivables.Books.OutputVat, Receivables.Books.Revenue, Receivables.Books.Expense };
                Receivables.Books.NewClient(server, manager, clientDB);
                Assert.Equal(("Neu AG", "N1", new DateTime(2027, 1, 1), new DateTime(2027, 12, 31)), (manager.Client.Name, manager.Client.Code, manager.Client.FiscalYear.DateFrom, manager.Client.FiscalYear.DateUntil));
                Assert.Equal(new object[] { new DateTime(2027, 1, 1), new DateTime(2027, 12, 31) }, new[] { "DocDateFrom", "DocDateUntil" }.Select(c => Receivables.Books.Scalar(clientDB, "SELECT " + c + " FROM FiscalYear WHERE FiscalYearID = " + manager.Client.FiscalYear.ID)));

                int cash = Receivables.Books.Account(manager, "1030", "Cash", 1);
                Assert.Empty(template.Intersect(new[] { cash, Receivables.Books.Bank, Receivables.Books.Debtors, Receivables.Books.InputVat, Receivables.Books.Creditors, Receivables.Books.OutputVat, Receivables.Books.Revenue, Receivables.Books.Expense }));
                Assert.Equal(new object[] { 7, 8 }, new[] { 1, manager.Client.ID }.Select(c => Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM Account a JOIN COATreeView t ON t.COATreeViewID = a.COATreeViewFID JOIN COA c ON c.COAID = t.CoaFID AND c.IsMaster = 1 WHERE c.ClientFID = " + c)));
                Assert.Equal(Receivables.Books.OutputVat, Receivables.Books.Vat.AccountFID);
                Assert.Equal(new object[] { Receivables.Books.Currency, Receivables.Books.Expense, Receivables.Books.Revenue, Receivables.Books.Expense },
                    new[] { "IsDefaultCurrencyFID", "IsDefaultCreditorDiscountAccountFID", "IsDefaultDebtorDiscountAccountFID", "IsDefaultPurchaseAccountFID" }.Select(c => Receivables.Books.Scalar(clientDB, "SELECT " + c + " FROM IsDefault WHERE ClientFID = " + manager.Client.ID)));
                AssertDefaultsNameItsOwnDEAndFR(clientDB, "Neu AG");
                Assert.Equal("-1", DefaultBankAccount(clientDB, "Neu AG"));
            });
        }

        /// <summary>
        /// A client made by NewClient (from the chosen one as its template, its fiscal year 2027) is
        /// chosen (ChooseClient: ApplyUserClient finds the user's row the import wrote) with that
        /// year and the VAT period holding today's date clamped into it; the session that made it
        /// kept its own client (its SaveClient, which keeps the client's own name, and ExportClient). The template has no currency: the
        /// new client has the default one, listed with its name. A user of the template alone has no row of the new client's fiscal year.
        /// </summary>
        [Fact]
        public void NewClientIsChosenWithItsFiscalYearAndVatPeriod()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                ReportTests.Exec(clientDB, "INSERT INTO UserAccount (Login, userGroupName, SyncTime) VALUES ('other', 'Administrator', @p0); INSERT INTO UserClient (ClientFID, UserFID) VALUES (1, 2)", DateTime.Now);
                Receivables.Books.MakeClient(manager, clientDB, clientDB);
                Assert.Equal(0, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM UserFiscalYear u JOIN FiscalYear f ON f.FiscalYearID = u.FiscalYearID JOIN Client c ON c.ClientID = f.ClientFID WHERE u.UserFID = 2 AND c.Name = 'Neu AG'"));
                DataSet answer;
                Assert.Equal(TzCommandError.OK, manager.SaveClient(manager.Client));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ExportClient, out answer, Row("ExportSettings", "ExportKind", (int)TzExportKind.ExportClient)));
                TzDataRow saved = new TzDataRow(answer.Tables["Client"].Rows.Cast<DataRow>().Single());
                Assert.Equal((manager.Client.GUID, "Demo"), (saved[TzClientFilter.GUID].GuidValue, saved[TzClientFilter.Name].StringTrimValue));

                DataRow current = StandInDatabase.ChooseClient(server, "chosen", "Neu AG").Tables["Current"].Rows[0];
                Assert.Equal("2027", Receivables.Books.Scalar(clientDB, "SELECT f.Name FROM FiscalYear f JOIN Client c ON c.ClientID = f.ClientFID WHERE c.Name = 'Neu AG' AND f.FiscalYearID = " + current["currFiscalYearFID"]));
                Assert.Equal("Neu AG", Receivables.Books.Scalar(clientDB, "SELECT c.Name FROM VATPeriod p JOIN Client c ON c.ClientID = p.ClientFID WHERE p.ID = " + current["currVatPeriodFID"]));
                Assert.Equal(TzCommandError.OK, manager.LoadCurrencies());
                Assert.Equal(("CHF", "Suisse Francs"), (manager.Currencies.Single().IsoCode, manager.Currencies.Single().Name));
            });
        }

        /// <summary>
        /// A new client whose code names a database its SQL Server does not have yet (NewClient):
        /// the database is made through SMO from IxtaVik's schema script and the client made in it with
        /// the accounts of its template's chart, and chosen there with its first fiscal year and its
        /// VAT period. The template's database holds a second client with its own chart.
        /// </summary>
        [Fact]
        public void NewClientIsMadeInANewDatabase()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var fresh = new ObbenixDB(clientDB, false, false) { Database = "Fresh" };
                try
                {
                    Receivables.Books.Seed(manager, clientDB);
                    Receivables.Books.MakeClient(manager, clientDB, clientDB);
                    Receivables.Books.MakeClient(manager, clientDB, fresh, "Frisch AG");
                    DataRow current = StandInDatabase.ChooseClient(server, "chosen", "Frisch AG").Tables["Current"].Rows[0];
                    Assert.Equal("2027", Receivables.Books.Scalar(fresh, "SELECT f.Name FROM FiscalYear f JOIN Client c ON c.ClientID = f.ClientFID WHERE c.Name = 'Frisch AG' AND f.FiscalYearID = " + current["currFiscalYearFID"]));
                    Assert.Equal("Frisch AG", Receivables.Books.Scalar(fresh, "SELECT c.Name FROM VATPeriod p JOIN Client c ON c.ClientID = p.ClientFID WHERE p.ID = " + current["currVatPeriodFID"]));
                    Assert.Equal(7, Receivables.Books.Scalar(fresh, "SELECT COUNT(*) FROM Account a JOIN COATreeView t ON t.COATreeViewID = a.COATreeViewFID JOIN COA c ON c.COAID = t.CoaFID JOIN Client k ON k.ClientID = c.ClientFID"));
                }
                finally
                {
                    TzServer.Settings.Current.DBSettings.RemoveDB(fresh);
                }
            });
        }

        /// <summary>
        /// The chosen client's defaults (its currency CHF, its payment term 30 for debtors and creditors, its country DE and
        /// language FR, saved by SaveDefaults) copied (CopyDefaults) into a client made from its name and code alone (NewClient:
        /// its own CHF, no payment term), twice: the copy holds one CHF and one term 30 and its defaults name them and its
        /// copies of DE and FR, and beside its own CH one AT and DE, one DE and FR. An unknown
        /// source client is refused (TzClientNotFound).
        /// </summary>
        [Fact]
        public void DefaultsAreCopiedIntoAnotherClient()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                SaveDefaults(manager, clientDB, stored =>
                {
                    foreach (string column in new[] { "IsDefaultDebtorPaymentTermFID", "IsDefaultCreditorPaymentTermFID" })
                        stored[column] = Receivables.Books.Scalar(clientDB, "SELECT payTermID FROM PayTerm");
                });
                DataSet answer;
                Guid source = manager.Client.GUID;
                Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.NewClient, new FenvaVikAPI.Client { Name = "Ziel AG", Code = "ZIEL" }));
                Receivables.Books.Choose(server, manager, "Ziel AG");
                for (int copy = 0; copy < 2; copy++)
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CopyDefaults, out answer, LedgerTests.Input("DefaultsSettings", "sourceClientGuid", source)));
                int id = manager.Client.ID;
                Assert.Equal(new object[] { 1, 1, 1 }, new[] { "FROM Currency WHERE ClientFID = " + id, "FROM PayTerm WHERE ClientFID = " + id,
                    "FROM IsDefault d JOIN Currency c ON c.CurrencyID = d.IsDefaultCurrencyFID AND c.ClientFID = d.ClientFID JOIN PayTerm t ON t.payTermID = d.IsDefaultDebtorPaymentTermFID"
                    + " AND t.payTermID = d.IsDefaultCreditorPaymentTermFID AND t.ClientFID = d.ClientFID WHERE d.ClientFID = " + id }.Select(q => Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) " + q)));
                AssertDefaultsNameItsOwnDEAndFR(clientDB, "Ziel AG");
                Assert.Equal(new object[] { "AT,CH,DE", "DE,FR" }, new[] { "code FROM Country", "ISOCode FROM Language" }.Select(q => string.Join(",", LedgerTests.Rows(clientDB, "SELECT " + q + " WHERE ClientFID = " + id + " ORDER BY 1").Rows.Cast<DataRow>().Select(r => r[0]))));
                Assert.Equal(TzCommandError.TzClientNotFound, Send(manager, TzCommand.CopyDefaults, out answer, LedgerTests.Input("DefaultsSettings", "sourceClientGuid", Guid.NewGuid())));
            });
        }

        /// <summary>
        /// A change to the chosen client (the client class's SaveClient of an existing client: an
        /// update import of its row, found by its GUID) is stored, and the client's export (which
        /// reads the session's time stamp written on the row) answers it changed.
        /// </summary>
        [Fact]
        public void ClientIsChangedAndReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                manager.Client.Name = "Demo AG";
                manager.Client.City = "Bern";
                Assert.Equal(TzCommandError.OK, manager.SaveClient(manager.Client));
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ExportClient, out answer, Row("ExportSettings", "ExportKind", (int)TzExportKind.ExportClient)));
                DataRow client = answer.Tables["Client"].Rows.Cast<DataRow>().Single();
                Assert.Equal(new object[] { "Demo AG", "Bern" }, new[] { client["Name"], client["City"] });
            });
        }

        /// <summary>
        /// The chosen client's export (ExportClient) with its chart and its receivables and payables
        /// (Books.Ledger) imported into another database of its SQL Server (ImportClient as an import
        /// into a database, DBStorage its ID: the server's databases are listed through SMO, the
        /// database is registered and taken into use): the client, its name made unique among the
        /// server's clients (Demo#2), with its accounts on its own chart's tree, chosen there with its
        /// fiscal year, its invoices open and paid, its payments, payment order, bank account and
        /// postings its own (Books.AssertLedger). Its database holds a second client with its own
        /// chart (NewClient), which the export leaves out; the other database a client Other AG
        /// (NewClient) with a bank, a cost centre and a budget, so that the rows' new IDs are old IDs of the file's later rows.
        /// </summary>
        [Fact]
        public void ClientIsExportedAndImportedIntoAnotherDatabase()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var builder = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = "master", UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
                using (var cn = new SqlConnection(builder.ToString()))
                {
                    cn.Open();
                    new SqlCommand("CREATE DATABASE Other", cn).ExecuteNonQuery();
                    cn.ChangeDatabase("Other");
                    StandInDatabase.CreateSchema(cn);
                }
                var other = new ObbenixDB(clientDB, false, false) { Database = "Other" };
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                Receivables.Books.MakeClient(manager, clientDB, clientDB);
                Receivables.Books.MakeClient(manager, clientDB, other, "Other AG");
                Receivables.Books.Choose(server, manager, "Other AG");
                Assert.Equal(TzCommandError.OK, manager.SaveBank(new FenvaVikAPI.Bank { Name = "ZKB" }));
                Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = "900", Name = "Other" }));
                Receivables.Books.Budget(manager, 2027);
                Receivables.Books.Choose(server, manager, "Demo");
                DataSet exported, answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ExportClient, out exported, Row("ExportSettings", "ExportKind", (int)TzExportKind.ExportClient)));
                var sqlServer = new ObbenixSQLServer { Name = clientDB.Instance, Login = clientDB.Login, Password = clientDB.Password };
                TzServer.Settings.Current.DBSettings.ServerList.Add(sqlServer);
                try
                {
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ImportClient, out answer, exported.Tables.Cast<DataTable>().Select(t => t.Copy())
                        .Concat(new[] { Row("ImportSettings", "ImportKind", (int)TzImportKind.DATABASE, "DBStorage", other.ID, "withConfirmation", false) }).ToArray()));
                    string name = (string)Receivables.Books.Scalar(other, "SELECT Name FROM Client WHERE Name <> 'Other AG'");
                    Assert.Equal("Demo#2", name);
                    Assert.Equal(7, Receivables.Books.Scalar(other, "SELECT COUNT(*) FROM Account a JOIN COATreeView t ON t.COATreeViewID = a.COATreeViewFID AND t.AccountFID = a.AccountID"
                        + " JOIN COA c ON c.COAID = t.CoaFID JOIN Client k ON k.ClientID = c.ClientFID WHERE k.Name = '" + name + "'"));
                    DataRow current = StandInDatabase.ChooseClient(server, "chosen", name).Tables["Current"].Rows[0];
                    Assert.Equal("2026", Receivables.Books.Scalar(other, "SELECT Name FROM FiscalYear WHERE FiscalYearID = " + current["currFiscalYearFID"]));
                    Receivables.Books.AssertLedger(server, manager, other, name);
                }
                finally
                {
                    TzServer.Settings.Current.DBSettings.ServerList.Remove(sqlServer);
                    TzServer.Settings.Current.DBSettings.RemoveDB(other);
                }
            });
        }

        /// <summary>
        /// Two copies of the chosen client (CloneClient), the second numbered (Demo_copy1), the first with its stored report, a financial report tree KPI with a separator group holding a formula item,
        /// its default bank account and its receivables and payables (Books.Ledger), in a database that holds a second client with its
        /// own chart (NewClient) and a tree KPI of its own: named after it with the copy's suffix, listed for the user, with
        /// its fiscal year (the user's row of it on its number range), its chart's accounts, the report, the six transactions,
        /// and the party's pay methods on the copy's own party; chosen with its fiscal
        /// year (the session's switch to the copy stops at the licence check, which the copy
        /// leaves in force), its invoices open and paid, its payments, payment order, bank account and
        /// postings its own (Books.AssertLedger), its tree's group a separator with its formula item, its Sales's method (half of Overhead's) on its own centres, its defaults its copies of the original's
        /// country DE, language FR and bank account. The original deleted (DeleteClient), the copy's open
        /// invoice is collected by a payment run and its direct-debit order (pain.008) from the debtor's bank.
        /// </summary>
        [Fact]
        public void ClientIsCopied()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                ReportTests.Exec(clientDB, "INSERT INTO Report (ReportID, ClientFID, ReportName, reportType) VALUES (@p0, 1, 'Liquidity', @p1)", Guid.NewGuid(), (int)TzReportType.LiquidityPlaning);
                SaveDefaults(manager, clientDB, stored => stored["IsDefaultBankAccountFID"] = Receivables.Books.Scalar(clientDB, "SELECT BankAccountID FROM BankAccount"));
                Receivables.Books.MakeClient(manager, clientDB, clientDB);
                foreach (string client in new[] { "Neu AG", "Demo" })
                {
                    Receivables.Books.Choose(server, manager, client);
                    TzDataRow kpi = new TzDataRow(TzTable.FRTree);
                    kpi[TzFRTreeFilter.Name].Value = "KPI";
                    kpi[TzFRTreeFilter.TreeType].Value = (int)TzFRTreeType.FormulaTree;
                    Assert.Equal(TzCommandError.OK, LedgerTests.Send(manager, TzCommand.SaveFRTree, kpi).Result);
                    int line = Convert.ToInt32(LedgerTests.SaveFRItem(manager, LedgerTests.FRTreeID(manager, "KPI"), "Line", -1, 0, "", true).Rows[0]["FRTreeViewID"]);
                    LedgerTests.SaveFRItem(manager, LedgerTests.FRTreeID(manager, "KPI"), "Sum", line, 1, "1 + 2");
                }
                Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = "200", Name = "Overhead" }));
                Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                ReportTests.SaveMethod(manager, manager.CostCenters.Single(c => c.Code == "100").ID, manager.CostCenters.Single(c => c.Code == "200").ID, 50);

                DataSet answer;
                Guid original = manager.Client.GUID;
                for (int copy = 0; copy < 2; copy++)
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.CloneClient, out answer, Row("Client", "clientGUID", original)));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetClientList, out answer));
                Assert.Equal(new[] { "Demo", "Demo_copy", "Demo_copy1", "Neu AG" }, answer.Tables["Client"].Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));
                DataRow current = StandInDatabase.ChooseClient(server, "chosen", "Demo_copy").Tables["Current"].Rows[0];
                Assert.Equal("2026", Receivables.Books.Scalar(clientDB, "SELECT f.Name FROM FiscalYear f JOIN Client c ON c.ClientID = f.ClientFID WHERE c.Name = 'Demo_copy' AND f.FiscalYearID = " + current["currFiscalYearFID"]));
                Assert.Equal(7, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM Account a JOIN COATreeView t ON t.COATreeViewID = a.COATreeViewFID JOIN COA c ON c.COAID = t.CoaFID JOIN Client k ON k.ClientID = c.ClientFID WHERE k.Name = 'Demo_copy'"));
                Assert.Equal("Liquidity", Receivables.Books.Scalar(clientDB, "SELECT r.ReportName FROM Report r JOIN Client c ON c.ClientID = r.ClientFID WHERE c.Name = 'Demo_copy'"));
                Assert.Equal(7, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM [Transaction] t JOIN FiscalYear f ON f.FiscalYearID = t.FiscalYearFID JOIN Client c ON c.ClientID = f.ClientFID WHERE c.Name = 'Demo_copy'"));
                Assert.Equal(2, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM PayMethod m JOIN Party p ON p.PartyID = m.PartyFID JOIN Client c ON c.ClientID = p.ClientFID WHERE c.Name = 'Demo_copy'"));
                Assert.Equal("chosen", Receivables.Books.Scalar(clientDB, "SELECT a.Login FROM UserFiscalYear u JOIN UserAccount a ON a.UserID = u.UserFID JOIN FiscalYear f ON f.FiscalYearID = u.FiscalYearID AND f.DefaultDocumentNumberFID = u.DocumentNumberFID JOIN Client c ON c.ClientID = f.ClientFID WHERE c.Name = 'Demo_copy'"));
                Receivables.Books.AssertLedger(server, manager, clientDB, "Demo_copy");
                Assert.Equal(new[] { "Line:True:", "Sum:False:1 + 2" }, LedgerTests.FRTreeView(manager, LedgerTests.FRTreeID(manager, "KPI")).Rows.Cast<DataRow>().Select(r => r["ShortName"] + ":" + r["Separator"] + ":" + r["Formula"]));
                AssertDefaultsNameItsOwnDEAndFR(clientDB, "Demo_copy");
                Assert.Equal("Main bank", DefaultBankAccount(clientDB, "Demo_copy"));
                Assert.Equal(1, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM CostCenterMethod m JOIN CostCenter c ON c.CostCenterID = m.CostCenterChildFID AND c.Code = '100' JOIN CostCenter d ON d.CostCenterID = m.CostCenterMasterFID AND d.Code = '200'"
                    + " AND d.ClientFID = c.ClientFID JOIN Client k ON k.ClientID = c.ClientFID WHERE m.Percentage = 50 AND k.Name = 'Demo_copy'"));

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteClient, out answer, Row("Client", "GUID", original, "removeDMS", false)));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
                Receivables.Books.Bank = manager.BankAccounts.Single().AccountFID;
                Guid run = Receivables.Books.PaymentRun(manager, TzPersonRole.Debtor, new DateTime(2026, 4, 3), manager.BankAccounts.Single().ID, manager.Invoices.Single());
                Assert.Contains("<MmbId>230</MmbId>", Receivables.Books.PaymentOrder(manager, run, "Debtors April", new global::IxtaVik.PaymentOrder.ReceivablesOrderSettings_Pain008()));
            });
        }

        /// <summary>
        /// The accounts' data view (GetDataView): a view of the user's saved under its name, answered
        /// with the view's list (the default and main views and the saved one), the accounts and the
        /// client's currency codes; asked for again, the saved view stays in the list.
        /// </summary>
        [Fact]
        public void AccountDataViewIsSavedAndListed()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Func<string, TzDVActionEnum, TzDataViewState, DataTable[]> view = (name, action, state) => new[]
                {
                    Row("DataView", "dataViewID", Guid.Empty, "dataViewEnumFID", (int)TzDataViewEnum.Account, "name", name, "topValue", 0, "comment", "", "isDefault", false, "state", (int)state, "useImmediate", false),
                    Row("DataViewInfo", "action", (int)action, "mode", (int)TzDataViewMode.GRID, "withSchema", true)
                };
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetDataView, out answer, view("Cash accounts", TzDVActionEnum.Save, TzDataViewState.New)));
                Assert.NotNull(answer.Tables["Account"]);
                Assert.NotNull(answer.Tables["Currency"]);
                Guid saved = (Guid)answer.Tables["DataView"].Rows[0]["dataViewID"];
                Assert.NotEqual(Guid.Empty, saved);

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetDataView, out answer, view("", TzDVActionEnum.NONE, TzDataViewState.Default)));
                Assert.Equal("Cash accounts", answer.Tables["DataViewList"].Rows.Cast<DataRow>().Single(r => (Guid)r["dataViewID"] == saved)["name"]);
            });
        }

        /// <summary>
        /// The accounts' data view with a filter on the code (1000 to 1999): its answer lists only
        /// the matching accounts of the client, with their columns, and the view with its filter.
        /// </summary>
        [Fact]
        public void AccountDataViewWithAFilterAnswersTheMatchingAccounts()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                ReportTests.SeedLedgerAndReport(clientDB);
                int code = (int)TzAccountDataView.code;
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetDataView, out answer,
                    Row("DataView", "dataViewID", Guid.Empty, "dataViewEnumFID", (int)TzDataViewEnum.Account, "name", "", "topValue", 0, "comment", "", "isDefault", false, "state", (int)TzDataViewState.Main, "useImmediate", false),
                    Row("DataViewInfo", "action", (int)TzDVActionEnum.NONE, "mode", (int)TzDataViewMode.GRID, "withSchema", true),
                    Row("CriteriaField", "itemFID", code, "singleValue", "", "firstValue", "1000", "lastValue", "1999", "isEqual", false, "isEmpty", false, "isInverted", false)));
                DataRow[] accounts = answer.Tables["Account"].Rows.Cast<DataRow>().ToArray();
                Assert.Equal(new object[] { "1000", "1020" }, accounts.Select(r => r["code"]));
                Assert.Equal(new object[] { "Cash", "Bank" }, accounts.Select(r => r["name"]));
                Assert.Equal("1999", answer.Tables["CriteriaField"].Select("itemFID = " + code).Single()["lastValue"]);
            });
        }

        /// <summary>
        /// A text of the session's language is written (a new string for every language of the
        /// database), changed, and read back changed.
        /// </summary>
        [Fact]
        public void LocalizationTextIsChangedAndReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.UpdateLocalizationString, out answer, Row("Localization", "StringID", 510024, "text", "In use", "tooltip", "")));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.UpdateLocalizationString, out answer, Row("Localization", "StringID", 510024, "text", "Client in use", "tooltip", "deletion")));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetLocalizationStrings, out answer));
                DataRow text = answer.Tables["Localization"].Rows.Cast<DataRow>().Single();
                Assert.Equal(510024, text["StringID"]);
                Assert.Equal("Client in use", text["text"]);
                Assert.Equal("deletion", text["tooltip"]);
            });
        }

        /// <summary>
        /// The localization tree: a group (NewLocTreeItem, StringID -1) with two text items under it,
        /// each taking the next string number of the group's range for its tree item and its text,
        /// and a group after it. An item is renamed with its text (SaveLocTreeItem) and read back
        /// (GetLocTreeItem); the wizard places a next item after the last one. Deleting the first
        /// item marks it only; deleting the group marks it and its items.
        /// </summary>
        [Fact]
        public void LocalizationTreeItemsAreMadeRenamedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                Func<int, int, int, string, int> add = (parent, predecessor, stringID, name) =>
                {
                    TzDataRow item = new TzDataRow(TzTable.LocTreeItem);
                    item[TzLocTreeItemFilter.Parent].Value = parent;
                    item[TzLocTreeItemFilter.Predecessor].Value = predecessor;
                    item[TzLocTreeItemFilter.StringID].Value = stringID;
                    item[TzLocTreeItemFilter.RangeMinID].Value = 1;
                    item[TzLocTreeItemFilter.RangeMaxID].Value = predecessor == 0 ? 1000 : 2000;
                    item[TzLocTreeItemFilter.Name].Value = name;
                    DataTable[] input = { item.ExportToDataTable(), Row("Localization", "text", name, "tooltip", "") };
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.NewLocTreeItem, out answer, stringID == -1 ? input.Take(1).ToArray() : input));
                    return Convert.ToInt32(answer.Tables["LocTreeItem"].Rows[0]["locTreeItemID"]);
                };
                int group = add(0, 0, -1, "Texts"), first = add(group, 0, 0, "First"), second = add(group, 0, 0, "Second"), next = add(0, group, -1, "More");
                Func<string, string> items = sql => string.Join(" ", LedgerTests.Rows(clientDB, sql).Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)));
                Assert.Equal("Texts:-1 First:1 Second:2 More:-1", items("SELECT Name, StringID FROM LocTreeItem ORDER BY locTreeItemID"));
                Assert.Equal("First:1 Second:2", items("SELECT DISTINCT text, StringID FROM Localization WHERE StringID IN (1, 2) ORDER BY StringID"));

                TzDataRow rename = new TzDataRow(TzTable.LocTreeItem);
                rename.ID = second;
                rename[TzLocTreeItemFilter.Name].Value = "Renamed";
                rename[TzLocTreeItemFilter.InheritDesc].Value = true;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveLocTreeItem, out answer, rename.ExportToDataTable(), Row("Localization", "text", "Second text", "tooltip", "new")));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetLocTreeItem, out answer, rename.ExportToDataTable()));
                Assert.Equal("Renamed", answer.Tables["LocTreeItem"].Rows[0]["Name"]);
                Assert.Equal("Second text", answer.Tables["Localization"].Rows[0]["text"]);
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.WizardLocalizationTreeItem, out answer, Row("Settings", "parentFID", group, "prevFID", 0)));
                Assert.Equal(new object[] { group, second, 3, 1000 }, new[] { "parentFID", "prevFID", "startNum", "stopNum" }.Select(c => answer.Tables["Settings"].Rows[0][c]));

                foreach (int deleted in new[] { first, group })
                {
                    TzDataRow item = new TzDataRow(TzTable.LocTreeItem);
                    item.ID = deleted;
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteLocTreeItem, out answer, item.ExportToDataTable()));
                    Assert.Equal(deleted == first ? "Texts:False First:True Renamed:False More:False" : "Texts:True First:True Renamed:True More:False",
                        items("SELECT Name, Deleted FROM LocTreeItem ORDER BY locTreeItemID"));
                }
            });
        }

        /// <summary>
        /// The document of a posting in the local archive, as the server's document commands keep it
        /// once the client's DMS settings give a local profile for postings (the commands themselves
        /// stop at the document licence before): stored under the client, fiscal year and document
        /// number, and read back with its content.
        /// </summary>
        [Fact]
        public void PostingDocumentIsStoredInTheLocalArchiveAndReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var session = (TzNetClient)server.GetLoginedClients().Single();
                string root = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));
                try
                {
                    Directory.CreateDirectory(Path.Combine(root, "read"));
                    string receipt = Path.Combine(root, "receipt.pdf");
                    File.WriteAllText(receipt, "%PDF receipt 1");
                    var profile = new ObbenixDMSSettings();
                    profile.TransactionSettings = profile.CreateTransactionSettings();
                    var settings = new DMSManager(session);
                    settings.Activate(DMSType.Obbenix, profile);
                    var documents = new DocumentManager(new LocalDocumentProvider(root), new DMSManager(session, settings.GetDMSManagerSettings()).TransactionProfile);

                    Assert.True(documents.LinkTransactionDocument(session, receipt, "receipt.pdf", manager.Client.Name, manager.FiscalYear.Name, "1", Guid.NewGuid()));
                    Assert.True(File.Exists(Path.Combine(root, "Demo", "2026", "1.zip")));
                    Assert.True(documents.GetTransactionDocument(session, Path.Combine(root, "read"), null, manager.Client.Name, manager.FiscalYear.Name, "1"));
                    Assert.Equal("%PDF receipt 1", File.ReadAllText(Path.Combine(root, "read", "receipt.pdf")));
                }
                finally
                {
                    Directory.Delete(root, true);
                }
            });
        }
    }
}
