using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// Commands of a session with a chosen client reach their handlers through the dispatcher, with
    /// the client database open, one way a handler is reached each.
    /// </summary>
    public class DispatcherTests
    {
        /// <summary>The partners (PartnerGet) from the master data class OnMDPartner's bllGet.</summary>
        [Fact]
        public void MasterDataClassAnswersItsClassNamedCommand()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
                Assert.Equal(TzCommandError.OK, manager.LoadPartners()));
        }

        /// <summary>The countries (GetCountries) from the handler the session's TzCountryCmdPlugin registered.</summary>
        [Fact]
        public void PluginAnswersTheCommandItRegistered()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
                Assert.Equal(TzCommandError.OK, manager.LoadCountries()));
        }

        /// <summary>The parties (LoadParties) from OnPartyCommon's static bllLoadParties.</summary>
        [Fact]
        public void StaticBusinessHandlerAnswersItsCommand()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
                Assert.Equal(TzCommandError.OK, manager.LoadParties()));
        }

        /// <summary>The client's automation tasks (AutomationGetTasks in client mode) from OnAutomation.bllGetTasks, named with its class.</summary>
        [Fact]
        public void AutomationHandlerAnswersTheClientsTasks()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                using (TzQuery query = new TzQuery(TzCommand.AutomationGetTasks))
                {
                    DataTable settings = query.DS.Tables.Add("Settings");
                    settings.Columns.Add("clientMode", typeof(bool));
                    settings.Rows.Add(true);
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        Assert.Equal(1, reply.DS.Tables["Tasks"].Rows.Count);
                    }
                }
            });
        }

        /// <summary>
        /// The handlers that nothing else calls are each reached by a command: a value of
        /// the dispatcher's map of commands to handlers (TzNetClient.bllHandlers, FindBllHandlers' result).
        /// </summary>
        [Fact]
        public void EveryHandlerIsReachedByACommand()
        {
            var reached = new HashSet<string>(((Dictionary<TzCommand, MethodInfo>)typeof(global::JalraRex.TzNetClient).GetField("bllHandlers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
                .Values.Select(m => m.DeclaringType.Name + "." + m.Name));
            var handlers = new Dictionary<string, string>
            {
                { "OnStandingOrder", "GetList Get Save Delete" },
                { "OnAT", "bllCloneTransaction bllPrepareCommitDeleteTransaction bllCommitDeleteTransaction bllGetReversedTransaction bllSaveTransactions bllGetTransactionsForExport"
                    + " bllGetTransactionsForMassChange bllSaveMassChangedTransactions bllGetMoneyInfo bllSingleAccrual CreateTransactionByReport SelectSimilarText bllGetWrongVatPostings"
                    + " bllUpdateWrongVatPostings bllUpdateVatPostingsPercent bllGetWrongValuationPostings bllUpdateWrongValuationPostings GetValuationAccount GetValuationData bllOnGetTemplate"
                    + " bllOnGetTemplateList bllOnSaveTemplate bllOnDeleteTemplate GetAccountBalanceCF GetAccountCustomBalance GetAccountExtension GetAccountPostings RecalculateCOABalances"
                    + " GetDynamicReports GetCOAGridColumn AddCOAGridColumn DeleteCOAGridColumn CreateDefaultCOAGridColumn CopyCOAGridColumnFromReport SetCOAGridColumnOrder"
                    + " UpdateCOAGridColumnsOrder GetBankSyncData GetBankSyncPostings SetBankLink" },
                { "OnPayment", "GetList GetPaymentList Delete GeneratePayment PreparePaymentRunData ParseESR SaveESRDetail SetIsConfirmed SetIsFileCreated SetIsPrinted SetIsSent" },
                { "OnInvoice", "bllGetInvoiceList bllGetInvoicesForCustomExport bllGetPaymentInvoiceList GetCourseOfBusiness GetLastPayment SelectRecalculationInvoices RecalculateInvoiceAmounts"
                    + " SelectDuplicateRecalculationInvoices RecalculateDuplicateInvoiceAmounts" },
                { "OnParty", "bllGetCities bllGetPartyPayslips SelectPartyInfo" },
                { "OnPartyCommon", "bllGetParties bllGetExtParties GetPartyDetail GetPartyInvoices CopyPartyFreeNumbers" },
                { "OnPartyProduct", "bllGetList bllSave bllDelete" },
                { "OnDefaultText", "bllGet bllSave" },
                { "OnAutoText", "GetList Save Delete CopyTo" },
                { "OnDefaultsManager", "SaveDefaults CopyDefaults" },
                { "TzDBDataViewManager", "bllOnSave bllOnDelete Export" },
                { "TzNetClient", "bllGetLocalizationLanguage bllSetLocalizationLanguage bllSaveLocalizationLanguage bllDeleteLocalizationLanguage bllExportLocalizationLanguage bllImportLocalizationLanguage" },
                { "BankConnectionSettings", "bllGetBankConnectionSettings bllSaveBankConnectionSettings bllDeleteBankConnectionSettings" },
                { "EncryptionSettings", "GetHash SaveHash GetSettingsTables SaveSettingsTables" },
            };
            Assert.Empty(handlers.SelectMany(h => h.Value.Split(' ').Select(m => h.Key + "." + m)).Where(h => !reached.Contains(h)));
        }
    }
}
