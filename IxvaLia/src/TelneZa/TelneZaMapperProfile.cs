/*
 * Defines AutoMapper maps between the NorteNix.Models types and their FenvaVikAPI counterparts,
 * mostly in both directions and mostly by property-name convention. Where collections or nested
 * objects need per-item control, the member is ignored and an AfterMap callback walks the source
 * and maps each item through the static Mapper. Those callbacks therefore only work once this
 * profile has been loaded into the static Mapper configuration. Filter operators are translated
 * between symbol strings and FilterOperation values. Account-statement filters convert between a
 * list of account ranges and two parallel serialized code strings through the two SetAccountRanges
 * overloads.
 */
using System;
using System.Linq;
using AutoMapper;
using NorteNix.Models;
using Account = NorteNix.Models.Account;
using BalancePosting = NorteNix.Models.BalancePosting;
using Budget = NorteNix.Models.Budget;
using Client = NorteNix.Models.Client;
using COA = NorteNix.Models.COA;
using COAView = NorteNix.Models.COAView;
using COATreeView = NorteNix.Models.COATreeView;
using CostCenter = NorteNix.Models.CostCenter;
using CostCenterMethod = NorteNix.Models.CostCenterMethod;
using Creditor = NorteNix.Models.Creditor;
using Currency = NorteNix.Models.Currency;
using CurrencyRate = NorteNix.Models.CurrencyRate;
using DataView = FenvaVikAPI.DataView.PostingsDataViewManager;
using Debtor = NorteNix.Models.Debtor;
using Depreciation = NorteNix.Models.Depreciation;
using FilterField = NorteNix.Models.FilterField;
using FilterOperation = FenvaVikAPI.DataView.FilterOperation;
using FiscalYear = NorteNix.Models.FiscalYear;
using Interest = NorteNix.Models.Interest;
using Invoice = NorteNix.Models.Invoice;
using Language = NorteNix.Models.Language;
using OrderField = NorteNix.Models.OrderField;
using Party = NorteNix.Models.Party;
using Payment = NorteNix.Models.Payment;
using PaymentDetail = NorteNix.Models.PaymentDetail;
using PayMethod = NorteNix.Models.PayMethod;
using PayTerm = NorteNix.Models.PayTerm;
using PayTermDetail = NorteNix.Models.PayTermDetail;
using Person = NorteNix.Models.Person;
using Posting = NorteNix.Models.Posting;
using Report = NorteNix.Models.Report;
using SelectField = NorteNix.Models.SelectField;
using Transaction = NorteNix.Models.Transaction;
using UserAccount = NorteNix.Models.UserAccount;
using VAT = NorteNix.Models.VAT;
using VATPeriod = NorteNix.Models.VATPeriod;

namespace IxvaLia.TelneZa  {

    /// <summary>
    /// Entity/model mapping profile: OBBENIX Server API entities to and from REST API models
    /// </summary>
    public class TelneZaMapperProfile : Profile {

        /// <summary>
        /// Name under which AutoMapper registers this profile; it is a fixed string, independent of
        /// the class name.
        /// </summary>
        public override string ProfileName {
            get { return "FenvaVikAPIMapperProfile"; }
        }

        /// <summary>
        /// Registers every map when the profile is constructed; the AfterMap lambdas are only
        /// stored here and run later, once per mapping call for their type pair.
        /// </summary>
        public TelneZaMapperProfile() {
            #region Client
            // API client to model: guid is kept out of convention mapping and filled from GUID
            // after all other members are copied, so the model's guid always equals the source
            // GUID.
            CreateMap<FenvaVikAPI.Client, Client>()
              .ForMember(x => x.guid, opt => {
                  opt.Ignore();
              })
              .AfterMap((src, dst) => {
                  dst.guid = src.GUID;
              });

            // Model to API client: neither Guid nor GUID is convention-mapped; only GUID is set
            // afterwards from guid, so Guid is left untouched by this map.
            CreateMap<Client, FenvaVikAPI.Client>()
              .ForMember(x => x.Guid, opt => {
                  opt.Ignore();
              })
              .ForMember(x => x.GUID, opt => {
                  opt.Ignore();
              })
              .AfterMap((src, dst) => {
                  // Each fiscal year and VAT period is mapped one by one and appended; Add is
                  // called directly, so the destination collections must already exist, and
                  // src.fiscalYears and src.vatPeriods must not be null or the loop throws a
                  // NullReferenceException.
                  foreach (var fisy in src.fiscalYears) {
                      dst.FiscalYears.Add(Mapper.Map<FiscalYear, FenvaVikAPI.FiscalYear>(fisy));
                  }
                  foreach (var vatPer in src.vatPeriods) {
                      dst.VatPeriods.Add(Mapper.Map<VATPeriod, FenvaVikAPI.VATPeriod>(vatPer));
                  }
                  dst.GUID = src.guid;
              });

            // Plain convention maps; the Client map above depends on these to convert the
            // individual items.
            CreateMap<FiscalYear, FenvaVikAPI.FiscalYear>();
            CreateMap<FenvaVikAPI.FiscalYear, FiscalYear>();

            CreateMap<VATPeriod, FenvaVikAPI.VATPeriod>();
            CreateMap<FenvaVikAPI.VATPeriod, VATPeriod>();

            CreateMap<Defaults, FenvaVikAPI.Defaults>();
            CreateMap<FenvaVikAPI.Defaults, Defaults>();
            #endregion

            #region Transaction
            CreateMap<FenvaVikAPI.Transaction, Transaction>();
            // Postings is excluded from convention mapping, so the list is built only by the
            // AfterMap loop below, one Posting map per item, in source order.
            CreateMap<Transaction, FenvaVikAPI.Transaction>()
              .ForMember(m => m.Postings, o => {
                  o.Ignore();
              })
              .AfterMap((src, dst) => {
                  foreach (var p in src.postings) {
                      dst.Postings.Add(Mapper.Map<Posting, FenvaVikAPI.Posting>(p));
                  }
              });


            // Used both by the Transaction map and by the Invoice payment-postings loop.
            CreateMap<Posting, FenvaVikAPI.Posting>();
            CreateMap<FenvaVikAPI.Posting, Posting>();
            #endregion

            #region COATreeView
            // Recursive: each child node goes back through this same map, so a tree of any depth
            // is copied with one nested Map call per level; a node with no Nodes adds no children.
            CreateMap<FenvaVikAPI.COATreeView, COATreeView>()
              .AfterMap((src, dst) => {
                  foreach (var p in src.Nodes) {
                      dst.children.Add(Mapper.Map<FenvaVikAPI.COATreeView, COATreeView>(p));
                  }
              });

            // Reverse of the tree map above, walking children and filling Nodes with the same
            // recursion.
            CreateMap<COATreeView, FenvaVikAPI.COATreeView>()
              .AfterMap((src, dst) => {
                  foreach (var p in src.children) {
                      dst.Nodes.Add(Mapper.Map<COATreeView, FenvaVikAPI.COATreeView>(p));
                  }
              });
            #endregion

            #region COA
            CreateMap<COA, FenvaVikAPI.COA>();
            CreateMap<FenvaVikAPI.COA, COA>();
            #endregion

            #region COAView
            CreateMap<COAView, FenvaVikAPI.COAView>();
            CreateMap<FenvaVikAPI.COAView, COAView>();
            #endregion

            #region Account Area
            CreateMap<NorteNix.Models.AccountArea, FenvaVikAPI.AccountArea>();
            CreateMap<FenvaVikAPI.AccountArea, NorteNix.Models.AccountArea>();
            #endregion

            #region Account
            CreateMap<NorteNix.Models.Account, FenvaVikAPI.Account>();
            CreateMap<FenvaVikAPI.Account, NorteNix.Models.Account>();
            #endregion

            #region VAT
            CreateMap<NorteNix.Models.VAT, FenvaVikAPI.VAT>();
            CreateMap<FenvaVikAPI.VAT, NorteNix.Models.VAT>();
            #endregion

            #region NumRange
            CreateMap<NorteNix.Models.NumRange, FenvaVikAPI.NumRange>();
            CreateMap<FenvaVikAPI.NumRange, NorteNix.Models.NumRange>();
            #endregion

            #region CostCenter
            // methods is ignored so that the only method entries in the result are the ones added
            // by the loop, each converted by the CostCenterMethod map.
            CreateMap<FenvaVikAPI.CostCenter, CostCenter>()
              .ForMember(m => m.methods, o => {
                  o.Ignore();
              })
              .AfterMap((src, dst) => {
                  foreach (var p in src.Methods) {
                      dst.methods.Add(Mapper.Map<FenvaVikAPI.CostCenterMethod, CostCenterMethod>(p));
                  }
              });

            // Mirror of the map above for the other direction; both depend on the CostCenterMethod
            // maps below.
            CreateMap<CostCenter, FenvaVikAPI.CostCenter>()
              .ForMember(m => m.Methods, o => {
                  o.Ignore();
              })
              .AfterMap((src, dst) => {
                  foreach (var p in src.methods) {
                      dst.Methods.Add(Mapper.Map<CostCenterMethod, FenvaVikAPI.CostCenterMethod>(p));
                  }
              });

            CreateMap<CostCenterMethod, FenvaVikAPI.CostCenterMethod>();
            CreateMap<FenvaVikAPI.CostCenterMethod, CostCenterMethod>();
            #endregion

            #region Currency
            // Only this direction rebuilds DailyRates item by item; the reverse map below relies
            // on convention alone.
            CreateMap<Currency, FenvaVikAPI.Currency>()
              .ForMember(c => c.DailyRates, opt => {
                  opt.Ignore();
              })
              .AfterMap((src, dst) => {
                  foreach (var p in src.dailyRates) {
                      dst.DailyRates.Add(Mapper.Map<CurrencyRate, FenvaVikAPI.CurrencyRate>(p));
                  }
              });
            CreateMap<FenvaVikAPI.Currency, Currency>();
            CreateMap<CurrencyRate, FenvaVikAPI.CurrencyRate>();
            CreateMap<FenvaVikAPI.CurrencyRate, CurrencyRate>();
            #endregion

            #region PayTerm
            // Each payment-term detail is mapped and appended to Details, which must already exist
            // on the new destination.
            CreateMap<PayTerm, FenvaVikAPI.PayTerm>()
              .AfterMap((src, dst) => {
                  foreach (var p in src.details) {
                      dst.Details.Add(Mapper.Map<PayTermDetail, FenvaVikAPI.PayTermDetail>(p));
                  }
              });

            CreateMap<FenvaVikAPI.PayTerm, PayTerm>();

            CreateMap<PayTermDetail, FenvaVikAPI.PayTermDetail>();
            CreateMap<FenvaVikAPI.PayTermDetail, PayTermDetail>();
            #endregion

            #region PayMethod
            CreateMap<PayMethod, FenvaVikAPI.PayMethod>();
            CreateMap<FenvaVikAPI.PayMethod, PayMethod>();
            #endregion

            #region Persons
            CreateMap<Person, FenvaVikAPI.Person>();
            CreateMap<FenvaVikAPI.Person, Person>();
            #endregion

            #region Debtor
            // Mapper.Map(source, destination) copies the source person's values into the Person
            // object the destination already holds instead of replacing the reference; PayMethods
            // is ignored and rebuilt from payMethods.
            CreateMap<Debtor, FenvaVikAPI.Debtor>()
              .ForMember(m => m.PayMethods, o => {
                  o.Ignore();
              })
              .AfterMap((src, dst) => {
                  Mapper.Map(src.person, dst.Person);
                  foreach (var p in src.payMethods) {
                      dst.PayMethods.Add(Mapper.Map<PayMethod, FenvaVikAPI.PayMethod>(p));
                  }
              });

            CreateMap<FenvaVikAPI.Debtor, Debtor>();
            #endregion

            #region Creditor
            // Same handling as the Debtor map: person copied into the existing Person, pay methods
            // rebuilt one by one.
            CreateMap<Creditor, FenvaVikAPI.Creditor>()
              .ForMember(m => m.PayMethods, o => {
                  o.Ignore();
              })
              .AfterMap((src, dst) => {
                  Mapper.Map(src.person, dst.Person);
                  foreach (var p in src.payMethods) {
                      dst.PayMethods.Add(Mapper.Map<PayMethod, FenvaVikAPI.PayMethod>(p));
                  }
              });

            CreateMap<FenvaVikAPI.Creditor, Creditor>();
            #endregion

            #region Party
            // Person, debtor and creditor are each copied into the nested objects the destination
            // already holds, going through the Person, Debtor and Creditor maps above, which in
            // turn run their own AfterMap steps.
            CreateMap<Party, FenvaVikAPI.Party>()
              .AfterMap((src, dst) => {
                  Mapper.Map(src.person, dst.Person);
                  Mapper.Map(src.debtor, dst.Debtor);
                  Mapper.Map(src.creditor, dst.Creditor);
              });

            CreateMap<FenvaVikAPI.Party, Party>();
            #endregion

            #region Invoice
            // PaymentPostings is rebuilt from paymentPostings through the Posting map, and the
            // transaction is copied into the destination's existing Transaction object through the
            // Transaction map, which in turn rebuilds its Postings.
            CreateMap<Invoice, FenvaVikAPI.Invoice>()
              .ForMember(m => m.PaymentPostings, opt => {
                  opt.Ignore();
              })
              .AfterMap((src, dst) => {
                  foreach (var p in src.paymentPostings) {
                      dst.PaymentPostings.Add(Mapper.Map<Posting, FenvaVikAPI.Posting>(p));
                  }
                  Mapper.Map(src.transaction, dst.Transaction);
              });

            CreateMap<FenvaVikAPI.Invoice, Invoice>();
            #endregion

            #region Payment
            CreateMap<PaymentDetail, FenvaVikAPI.PaymentDetail>();
            CreateMap<FenvaVikAPI.PaymentDetail, PaymentDetail>();

            // Transaction is ignored and then filled by copying into the existing destination
            // object; the PaymentDetail maps defined just above convert each detail.
            CreateMap<Payment, FenvaVikAPI.Payment>()
              .ForMember(x => x.Transaction, opt => {
                  opt.Ignore();
              })
              .AfterMap((src, dst) => {
                  Mapper.Map(src.transaction, dst.Transaction);
                  foreach (var p in src.paymentDetails) {
                      dst.PaymentDetails.Add(Mapper.Map<PaymentDetail, FenvaVikAPI.PaymentDetail>(p));
                  }
              });

            CreateMap<FenvaVikAPI.Payment, Payment>();
            #endregion

            #region Report
            CreateMap<Report, FenvaVikAPI.Report>();
            // After convention mapping, group is derived from the numeric Type: it is cast to
            // TzReportType, passed to TzReportUtils.GetReportGroup, and the resulting group is
            // stored as an int.
            CreateMap<FenvaVikAPI.Report, Report>()
                .AfterMap((src, dst) => {
                    dst.group = (int)IxtaVik.TzReportUtils.GetReportGroup((IxtaVik.TzReportType)src.Type);
                });

            // The report filter family below is mapped type by type, with one map per direction
            // for each concrete filter.
            CreateMap<ReportFilter, FenvaVikAPI.ReportFilter>();
            CreateMap<FenvaVikAPI.ReportFilter, ReportFilter>();

            CreateMap<COABasedReportFilter, FenvaVikAPI.COABasedReportFilter>();
            CreateMap<FenvaVikAPI.COABasedReportFilter, COABasedReportFilter>();

            CreateMap<COAGenericReportFilter, FenvaVikAPI.COAGenericReportFilter>();
            CreateMap<FenvaVikAPI.COAGenericReportFilter, COAGenericReportFilter>();

            // Every account-statement filter map, in both directions, ends with SetAccountRanges;
            // overload resolution picks the API-to-model or model-to-API version from the static
            // types of the lambda parameters, so the API filter types must implement
            // IAccountStatementBaseReportFilter for these calls to compile.
            CreateMap<AccountStatementBaseReportFilter, FenvaVikAPI.AccountStatementBaseReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });
            CreateMap<FenvaVikAPI.AccountStatementBaseReportFilter, AccountStatementBaseReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });

            // The derived filter maps attach the same range conversion; passing them to
            // SetAccountRanges relies on the model types deriving from
            // AccountStatementBaseReportFilter.
            CreateMap<AccountStatementReportFilter, FenvaVikAPI.AccountStatementReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });
            CreateMap<FenvaVikAPI.AccountStatementReportFilter, AccountStatementReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });

            CreateMap<AccountStatementCostCenterReportFilter, FenvaVikAPI.AccountStatementCostCenterReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });
            CreateMap<FenvaVikAPI.AccountStatementCostCenterReportFilter, AccountStatementCostCenterReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });

            CreateMap<AccountStatementBudgetReportFilter, FenvaVikAPI.AccountStatementBudgetReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });
            CreateMap<FenvaVikAPI.AccountStatementBudgetReportFilter, AccountStatementBudgetReportFilter>()
                .AfterMap((src, trgt) => {
                    SetAccountRanges(src, trgt);
                });

            CreateMap<VATControlReportFilter, FenvaVikAPI.VATControlReportFilter>();
            CreateMap<FenvaVikAPI.VATControlReportFilter, VATControlReportFilter>();

            CreateMap<VATOfficialReportFilter, FenvaVikAPI.VATOfficialReportFilter>();
            CreateMap<FenvaVikAPI.VATOfficialReportFilter, VATOfficialReportFilter>();

            CreateMap<TransactionListReportFilter, FenvaVikAPI.TransactionListReportFilter>();
            CreateMap<FenvaVikAPI.TransactionListReportFilter, TransactionListReportFilter>();

            CreateMap<RepLanguage, FenvaVikAPI.RepLanguage>();
            CreateMap<FenvaVikAPI.RepLanguage, RepLanguage>();

            CreateMap<ReportJob, FenvaVikAPI.ReportJob>();
            CreateMap<FenvaVikAPI.ReportJob, ReportJob>();
            #endregion

            #region Dataview
            CreateMap<SelectField, FenvaVikAPI.DataView.SelectField>();
            CreateMap<FenvaVikAPI.DataView.SelectField, SelectField>();

            // The ascending flag is named isAsc on the model and IsAscending on the API type, so
            // it is resolved explicitly rather than by name.
            CreateMap<OrderField, FenvaVikAPI.DataView.OrderField>()
              .ForMember(dest => dest.IsAscending, opt => {
                  opt.ResolveUsing(o => o.isAsc);
              });
            CreateMap<FenvaVikAPI.DataView.OrderField, OrderField>()
              .ForMember(dest => dest.isAsc, opt => {
                  opt.ResolveUsing(o => o.IsAscending);
              });

            // Operator symbols become FilterOperation values, for example ">=" becomes
            // GreaterThanOrEquals; any other string, including null, falls to default and throws,
            // which aborts the whole mapping call.
            CreateMap<FilterField, FenvaVikAPI.DataView.FilterField>()
              .ForMember(dest => dest.Operation, opt => {
                  opt.ResolveUsing(o => {
                      switch (o.operation) {
                          case "=":
                              return FilterOperation.Equals;
                          case "!=":
                              return FilterOperation.NotEquals;
                          case ">":
                              return FilterOperation.GreaterThan;
                          case ">=":
                              return FilterOperation.GreaterThanOrEquals;
                          case "<":
                              return FilterOperation.LessThan;
                          case "<=":
                              return FilterOperation.LessThanOrEquals;
                          default:
                              throw new Exception("Unknown operation: " + o.operation);
                      }
                  });
              });
            // Inverse of the table above; a FilterOperation value outside these six throws with
            // the value in the message.
            CreateMap<FenvaVikAPI.DataView.FilterField, FilterField>()
              .ForMember(dest => dest.operation, opt => {
                  opt.ResolveUsing(o => {
                      switch (o.Operation) {
                          case FilterOperation.Equals:
                              return "=";
                          case FilterOperation.NotEquals:
                              return "!=";
                          case FilterOperation.GreaterThan:
                              return ">";
                          case FilterOperation.GreaterThanOrEquals:
                              return ">=";
                          case FilterOperation.LessThan:
                              return "<";
                          case FilterOperation.LessThanOrEquals:
                              return "<=";
                          default:
                              throw new Exception("Unknown operation: " + o.Operation);
                      }
                  });
              });

            // The non-generic CreateMap overload is used here; DataView on the API side is the
            // alias for PostingsDataViewManager declared among the using directives.
            CreateMap(typeof(NorteNix.Models.DataView), typeof(DataView));
            CreateMap(typeof(DataView), typeof(NorteNix.Models.DataView));
            #endregion

            #region User
            CreateMap<NorteNix.Models.UserAccount, FenvaVikAPI.UserAccount>();
            CreateMap<FenvaVikAPI.UserAccount, UserAccount>();
            #endregion

            #region Balance Posting
            CreateMap<NorteNix.Models.BalancePosting, FenvaVikAPI.BalancePosting>();
            CreateMap<FenvaVikAPI.BalancePosting, BalancePosting>();
            #endregion

            #region Interest
            CreateMap<NorteNix.Models.Interest, FenvaVikAPI.Interest>();
            CreateMap<FenvaVikAPI.Interest, Interest>();
            #endregion

            #region Partner
            CreateMap<NorteNix.Models.Partner, FenvaVikAPI.Partner>();
            CreateMap<FenvaVikAPI.Partner, NorteNix.Models.Partner>();
            #endregion

            #region Depreciation
            CreateMap<NorteNix.Models.Depreciation, FenvaVikAPI.Depreciation>();
            CreateMap<FenvaVikAPI.Depreciation, Depreciation>();
            #endregion

            #region Bank
            CreateMap<NorteNix.Models.Bank, FenvaVikAPI.Bank>();
            CreateMap<FenvaVikAPI.Bank, NorteNix.Models.Bank>();
            #endregion

            #region Country
            CreateMap<NorteNix.Models.Country, FenvaVikAPI.Country>();
            CreateMap<FenvaVikAPI.Country, NorteNix.Models.Country>();
            #endregion

            #region Language
            CreateMap<NorteNix.Models.Language, FenvaVikAPI.Language>();
            CreateMap<FenvaVikAPI.Language, Language>();
            #endregion

            #region Budget
            CreateMap<NorteNix.Models.Budget, FenvaVikAPI.Budget>();
            CreateMap<FenvaVikAPI.Budget, Budget>();
            #endregion

            #region PayType
            CreateMap<NorteNix.Models.PayType, FenvaVikAPI.PayType>();
            CreateMap<FenvaVikAPI.PayType, NorteNix.Models.PayType>();
            #endregion

            #region BankAccount
            CreateMap<NorteNix.Models.BankAccount, FenvaVikAPI.BankAccount>();
            CreateMap<FenvaVikAPI.BankAccount, NorteNix.Models.BankAccount>();
            #endregion

            #region MISFormula
            // Only the FrTreeView-to-model direction is defined for the MIS formula and group
            // types, and both share FrTreeView as source.
            CreateMap<FenvaVikAPI.FrTreeView, NorteNix.Models.MisFormula>();
            #endregion

            #region MISGroup
            CreateMap<FenvaVikAPI.FrTreeView, NorteNix.Models.MisGroup>();
            #endregion
        }

        /// <summary>
        /// Sets up mapping of account ranges.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="trgt"></param>
        private void SetAccountRanges(FenvaVikAPI.IAccountStatementBaseReportFilter src, AccountStatementBaseReportFilter trgt) {
            // Always starts from a new empty list, so any ranges already on the target are
            // discarded; when both code strings are blank the filter ends up with no ranges.
            trgt.accountRanges = new System.Collections.Generic.List<AccountRange>();
            if (string.IsNullOrWhiteSpace(src.AccCodeFrom) && string.IsNullOrWhiteSpace(src.AccCodeTo)) {
                return;
            }

            // The two strings hold parallel lists: the i-th from-code pairs with the i-th to-code.
            string[] accCodeFroms = IxtaVik.TzUtils.DeserializeStrings(src.AccCodeFrom);
            string[] accCodeTos = IxtaVik.TzUtils.DeserializeStrings(src.AccCodeTo);

            // Pairs are cut to the shorter list: froms ["1000","2000","3000"] and tos
            // ["1999","2999"] give len 2, ranges 1000–1999 and 2000–2999, and the third from-code
            // is dropped.
            int len = Math.Min(accCodeFroms.Length, accCodeTos.Length);

            for (int i = 0; i < len; i++) {
                trgt.accountRanges.Add(new AccountRange() { codeFrom = accCodeFroms[i], codeTo = accCodeTos[i] });
            }
        }

        /// <summary>
        /// Sets up mapping of account ranges.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="trgt"></param>
        private void SetAccountRanges(AccountStatementBaseReportFilter src, FenvaVikAPI.IAccountStatementBaseReportFilter trgt) {
            // Splits the ranges back into two serialized strings, keeping list order so that
            // position i in AccCodeFrom and AccCodeTo describes the same range, the layout the
            // other overload reads; accountRanges must not be null or Select throws.
            trgt.AccCodeFrom = IxtaVik.TzUtils.SerializeStrings(src.accountRanges.Select(r => r.codeFrom).ToArray());
            trgt.AccCodeTo = IxtaVik.TzUtils.SerializeStrings(src.accountRanges.Select(r => r.codeTo).ToArray());
        }
    }
}
