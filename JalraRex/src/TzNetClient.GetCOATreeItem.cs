using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using static JalraRex.TransactionCommon;
using IxtaVik;

namespace JalraRex {
	public sealed partial class TzNetClient : INetClient {

		/// <summary>
		/// Returns DetailsViewItem based on input Tree Item
		/// </summary>
		internal TzCommandError bllGetCOATreeItem() {
			TzCommandError res = TzCommandError.IllegalParameters;
			TzTable table = TzTable.COATreeView;
			string strTable = TzTableProvider.Instance.GetTableName(table);
			if((res = CheckOnInputValues(ds_in, strTable, 1, new object[] { "coaTreeViewID", typeof(int),
					"withElements", typeof(bool) })) != TzCommandError.NoError) {
				return res;
			}
			DataTable tblIn = ds_in.Tables[strTable];
			TzDataRow drCoaTreeViewItem = new TzDataRow(tblIn.Rows[0]);
			bool bWithElements = (bool)tblIn.Rows[0]["withElements"];

			TzDBManager dbManager = new TzDBManager(this, table);
			dbManager.SelFlt = dbManager.SelFlt.All;
			dbManager.FrnFlt = dbManager.FrnFlt.Empty
				| TzCOATreeViewFrnFilter.AccountAreaId
				| TzCOATreeViewFrnFilter.UserID
				| TzCOATreeViewFrnFilter.ClientId
				| TzCOATreeViewFrnFilter.COATreeViewKey;
			dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.Equal, drCoaTreeViewItem[TzCOATreeViewFilter.COATreeViewID].IntValue);

			DataTable tblTreeItem = null;
			if((res = dbManager.dbSelect(out tblTreeItem)) != TzCommandError.NoError) {
				return res;
			}
			if(tblTreeItem == null || tblTreeItem.Rows.Count != 1) {
				return TzCommandError.IllegalParameters;
			}
			drCoaTreeViewItem.Import(tblTreeItem.Rows[0]);

			if(bWithElements) {
				dbManager.Table = table;
				dbManager.SelFlt = dbManager.SelFlt.All;
				dbManager.Criteria.Add(TzCOATreeViewFilter.SubTreeNumBeginn, TzSQLOperator.Equal,
						drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumBeginn].IntValue);
				dbManager.Criteria.Add(TzCOATreeViewFilter.SubTreeNumEnd, TzSQLOperator.Equal,
						drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue);
				dbManager.Order.Add(TzCOATreeViewFilter.TreeNum);
				DataTable dtSubTreeViewItems = null;
				if((res = dbManager.dbSelect(out dtSubTreeViewItems)) != TzCommandError.NoError) {
					return res;
				}
				dtSubTreeViewItems.TableName = "COATreeView2";
				AddOutTable(dtSubTreeViewItems);
			}
			if(drCoaTreeViewItem[TzCOATreeViewFrnFilter.ClientId].IntValue != ClientID
					|| drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumBeginn].IntValue <= 0
					|| drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue <= 0) {
				return TzCommandError.IllegalParameters;
			}

			TzTreeItemType itemType = (TzTreeItemType)drCoaTreeViewItem[TzCOATreeViewFilter.ItemType].IntValue;
			TzCOABalanceTable balance = new TzCOABalanceTable();
			TzCOATreeViewSettingsConfig coatreeviewSettings = new TzCOATreeViewSettingsConfig();
			switch(itemType) {
				case TzTreeItemType.Account:
					if(!Access(TzAccessArea.AccountSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					dbManager.Table = TzTable.Accounts;
					dbManager.SelFlt = dbManager.SelFlt.All ^ TzAccountFilter.Balance;
					dbManager.FrnFlt = dbManager.FrnFlt.Empty
						| TzAccountFrnFilter.ForeignCurrency
						| TzAccountFrnFilter.VatCode
						| TzAccountFrnFilter.AccountAreaSelect
						| TzAccountFrnFilter.YearBalance | TzAccountFrnFilter.YearBalanceFC | TzAccountFrnFilter.noAccBalance | TzAccountFrnFilter.CostCenterFID;
					dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal,
							drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
					dbManager.SetParam(TzFieldParam.FiscalYearID, FiscalYearID);
					DataTable dtAccount = null;
					if((res = dbManager.dbSelect(out dtAccount)) != TzCommandError.NoError) {
						return res;
					}
					if(dtAccount == null || dtAccount.Rows.Count != 1) {
						return TzCommandError.IllegalParameters;
					}
					if((bool)dtAccount.Rows[0]["noAccBalance"]
						&& !Access(TzAccessArea.AccountBalance, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					balance.Balance = Convert.ToDecimal(dtAccount.Rows[0]["balance"]);
					balance.BalanceFC = Convert.ToDecimal(dtAccount.Rows[0]["balanceFC"]);

					dbManager.Table = TzTable.Balances;
					dbManager.SelFlt = dbManager.SelFlt.Empty
						| TzBalanceFilter.AmountDebit
						| TzBalanceFilter.AmountCredit
						| TzBalanceFilter.ResultCFDebitAmount
						| TzBalanceFilter.ResultCFCreditAmount
						| TzBalanceFilter.AmountDebitFC
						| TzBalanceFilter.AmountCreditFC
						| TzBalanceFilter.NumDebit
						| TzBalanceFilter.NumCredit;
					dbManager.Criteria.Add(TzBalanceFilter.FiscalYearId, TzSQLOperator.Equal, FiscalYearID);
					dbManager.Criteria.Add(TzBalanceFilter.AccountID, TzSQLOperator.Equal,
							drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);

					DataTable dtBalances = null;
					if((res = dbManager.dbSelect(out dtBalances)) != TzCommandError.NoError) {
						return res;
					}
					DataRow drBalance = null;
					DataRow drPyBalance = null;
					if(dtBalances.Rows.Count != 0) {
						drBalance = dtBalances.Rows[0];
						balance.AmountDebit = Convert.ToDecimal(dtBalances.Rows[0]["amountDebit"]);
						balance.AmountCredit = Convert.ToDecimal(dtBalances.Rows[0]["amountCredit"]);
						balance.NumDebit = (int)dtBalances.Rows[0]["numDebit"];
						balance.NumCredit = (int)dtBalances.Rows[0]["numCredit"];
						balance.NumBalance = (int)dtBalances.Rows[0]["numDebit"] + (int)dtBalances.Rows[0]["numCredit"];
						balance.StartingBalance = Convert.ToDecimal(dtAccount.Rows[0]["startingBalance"]);
						TzAccountTypeEnum accountTypeID = (TzAccountTypeEnum)(int)dtAccount.Rows[0]["accTypeFID"];
						if(accountTypeID == TzAccountTypeEnum.BalanceAssets
								|| accountTypeID == TzAccountTypeEnum.BalanceLiabilities) {
							// Calculate respectively previous values
							if(PreviousFiscalYearID != FiscalYearID) {
								dbManager.Table = TzTable.Balances;
								dbManager.SelFlt = dbManager.SelFlt.Empty
									| TzBalanceFilter.AmountDebit
									| TzBalanceFilter.AmountCredit
									| TzBalanceFilter.ResultCFCreditAmount
									| TzBalanceFilter.ResultCFDebitAmount
									| TzBalanceFilter.AmountDebitFC
									| TzBalanceFilter.AmountCreditFC
									| TzBalanceFilter.NumDebit
									| TzBalanceFilter.NumCredit;
								dbManager.Criteria.Add(TzBalanceFilter.FiscalYearId, TzSQLOperator.Equal, PreviousFiscalYearID);
								dbManager.Criteria.Add(TzBalanceFilter.AccountID, TzSQLOperator.Equal,
										drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
								if((res = dbManager.dbSelect(out dtBalances)) != TzCommandError.NoError) {
									return res;
								}
								if(dtBalances.Rows.Count != 0) {
									drPyBalance = dtBalances.Rows[0];
									balance.AmountDebit -= Convert.ToDecimal(dtBalances.Rows[0]["amountDebit"]);
									balance.AmountCredit -= Convert.ToDecimal(dtBalances.Rows[0]["amountCredit"]);
									balance.NumDebit -= Convert.ToInt32(dtBalances.Rows[0]["numDebit"]);
									balance.NumCredit -= Convert.ToInt32(dtBalances.Rows[0]["numCredit"]);
								}
							}
						}
					}
					if(PreviousFiscalYearID != FiscalYearID) {
						// select previous year balance
						dbManager.Table = TzTable.Accounts;
						dbManager.SelFlt = dbManager.SelFlt.Empty;
						dbManager.FrnFlt = dbManager.FrnFlt.Empty
							| TzAccountFrnFilter.ForeignCurrency
							| TzAccountFrnFilter.VatCode
							| TzAccountFrnFilter.YearBalance;
						dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal,
								drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
						dbManager.SetParam(TzFieldParam.FiscalYearID, PreviousFiscalYearID);
						DataTable dtPrevAccount = null;
						if((res = dbManager.dbSelect(out dtPrevAccount)) != TzCommandError.NoError) {
							return res;
						}
						if(dtPrevAccount == null || dtPrevAccount.Rows.Count != 1) {
							return TzCommandError.NoDataAffected;
						}
						TzAccountTypeEnum accountTypeID = (TzAccountTypeEnum)(int)dtAccount.Rows[0]["accTypeFID"];
						balance.BalancePY = (decimal)dtPrevAccount.Rows[0]["balance"];
						if(accountTypeID != TzAccountTypeEnum.Revenues
							&& accountTypeID != TzAccountTypeEnum.Expenses
							&& drPyBalance != null && drBalance != null) {
							decimal debit = (decimal)drPyBalance["amountDebit"] + (decimal)drBalance["resultCFDebitAmount"];
							decimal credit = (decimal)drPyBalance["amountCredit"] + (decimal)drBalance["resultCFCreditAmount"];
							decimal debitFC = (decimal)drPyBalance["amountDebitFC"] + (decimal)drBalance["resultCFDebitAmount"];
							decimal creditFC = (decimal)drPyBalance["amountCreditFC"] + (decimal)drBalance["resultCFCreditAmount"];
							if(accountTypeID == TzAccountTypeEnum.BalanceAssets) {
								balance.BalanceCF = debit - credit + (decimal)dtAccount.Rows[0]["startingBalance"];
								balance.BalanceCFFC = debitFC - creditFC + (decimal)dtAccount.Rows[0]["startingBalanceFC"];
							} else {
								balance.BalanceCF = credit - debit + (decimal)dtAccount.Rows[0]["startingBalance"];
								balance.BalanceCFFC = creditFC - debitFC + (decimal)dtAccount.Rows[0]["startingBalanceFC"];
							}
						}
					}

					bool bIsAccountUsed = false;
					DataTable dtPostings = null;
					IList accountIDs = new ArrayList();
					accountIDs.Add(drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
					if((res = Posting.dbIsAccountsUsedInPostings(this, ref dtPostings,
							ref bIsAccountUsed, accountIDs, string.Empty)) != TzCommandError.NoError) {
						return res;
					}
					coatreeviewSettings.isModifiable = !bIsAccountUsed;

					// The assigned budget sum is calculated from all period postings of the default budget of the fiscal year
					DataTable dtBudgets = null;
					dbManager.Table = TzTable.Budgets;
					dbManager.SelFlt = dbManager.SelFlt.Empty
						| TzBudgetFilter.BudgetFlag;
					dbManager.Criteria.Add(TzBudgetFilter.FiscalYearID, TzSQLOperator.Equal, FiscalYearID);
					dbManager.Order.Add(TzBudgetFrnFilter.BudgetFlag);
					if((res = dbManager.dbSelect(out dtBudgets)) != TzCommandError.NoError) {
						return res;
					}
					if(dtBudgets.Rows.Count > 0) {
						DataTable dtBudgetPostings = null;
						dbManager.Table = TzTable.BudgetPostings;
						dbManager.SelFlt = dbManager.SelFlt.Empty
							| TzBudgetPeriodFilter.Amount;
						dbManager.Criteria.Add(TzBudgetPeriodFilter.BudgetID, TzSQLOperator.Equal, (int)dtBudgets.Rows[0]["budgetID"]);
						dbManager.Criteria.Add(TzBudgetPeriodFilter.AccountID, TzSQLOperator.Equal,
								drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
						if((res = dbManager.dbSelect(out dtBudgetPostings)) != TzCommandError.NoError) {
							return res;
						}
						foreach(DataRow dr in dtBudgetPostings.Rows) {
							balance.Budget += (decimal)dr["amount"];
						}
					}

					// AAA
					if(!drCoaTreeViewItem[TzCOATreeViewFrnFilter.UserID].BooleanValue) {
						DataTable dtAAA = null;
						if((res = dbSelectAAA(ref dtAAA, false,
								drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue,
								drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumBeginn].IntValue,
								drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue)) != TzCommandError.NoError) {
							return res;
						}
						dtAAA.TableName = "MasterAccount";
						ds_out.Tables.Add(dtAAA);
					}

					dbManager.Table = TzTable.Currencies;
					dbManager.SelFlt = dbManager.SelFlt.Empty
						| TzCurrencyFilter.CurrencyID
						| TzCurrencyFilter.ShortText
						| TzCurrencyFilter.PrimaryCurrency;
					dbManager.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.Equal, ClientID);
					dbManager.Order.Add(TzCurrencyFilter.ShortText);
					DataTable dtCurrencies = null;
					if((res = dbManager.dbSelect(out dtCurrencies)) != TzCommandError.NoError) {
						return res;
					}

					DataTable dtCostCenters = null;
					if((res = GetCostCenterTable(true, new List<int>
						{
							(int)dtAccount.Rows[0]["costCenterFID"]
						},
						null, false, true, ref dtCostCenters)) != TzCommandError.NoError) {
						return res;
					}

					DataTable dtVatCodes = null;
					dbManager.Table = TzTable.Vat;
					dbManager.SelFlt = dbManager.SelFlt.Empty
						| TzVATFilter.VATGroupId
						| TzVATFilter.ShortText;
					dbManager.Criteria.Add(TzVATFilter.ClientId, TzSQLOperator.Equal, ClientID);
					dbManager.Order.Add(TzVATFilter.ShortText);
					if((res = dbManager.dbSelect(out dtVatCodes)) != TzCommandError.NoError) {
						return res;
					}

					dbManager.Table = TzTable.AccountAreas;
					dbManager.SelFlt = dbManager.SelFlt.Empty | TzAccountAreaFilter.BalanceOrNominal;
					dbManager.Criteria.Add(TzAccountAreaFilter.AccountAreaID, TzSQLOperator.Equal, drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue);
					DataTable dtAccountArea = null;
					if((res = dbManager.dbSelect(out dtAccountArea)) != TzCommandError.NoError) {
						return res;
					}
					if(dtAccountArea == null || dtAccountArea.Rows.Count != 1) {
						return TzCommandError.IllegalParameters;
					}
					ArrayList arrAccountTypeIDs = new ArrayList();
					if((bool)dtAccountArea.Rows[0]["balanceOrNominal"]) {
						// Add Balance Areas
						arrAccountTypeIDs.Add(1);
						arrAccountTypeIDs.Add(2);
					} else {
						// Add Profit/Loss Areas
						arrAccountTypeIDs.Add(3);
						arrAccountTypeIDs.Add(4);
					}
					dbManager.Table = TzTable.AccountTypes;
					dbManager.SelFlt = dbManager.SelFlt.All;
					dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzAccountTypeFrnFilter.Name;
					dbManager.SetParam(TzFieldParam.LanguageID, LocLanguageID);
					dbManager.Criteria.Add(TzAccountTypeFilter.AccountTypeID, TzSQLOperator.BelongsTo, arrAccountTypeIDs);

					DataTable dtAccountType = null;
					if((res = dbManager.dbSelect(out dtAccountType)) != TzCommandError.NoError) {
						return res;
					}

					dtCostCenters.TableName = "Costcenter";
					dtVatCodes.TableName = "VATCode";
					dtAccountType.TableName = "AccountType";


					if(dtCurrencies == null) {
						return TzCommandError.IllegalParameters;
					}
					AddOutTable(dtCurrencies);
					AddOutTable(dtCostCenters);
					AddOutTable(dtVatCodes);
					AddOutTable(dtAccountType);
					AddOutTable(dtAccount);
					break;
				case TzTreeItemType.StructureGroup:
					if(!Access(TzAccessArea.StructureGroupSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					COAItemManager gm = new COAItemManager(this);
					if((res = gm.SetRootItem(drCoaTreeViewItem.ID)) != TzCommandError.NoError) {
						return res;
					}
					balance.Balance = gm.Balance;
					balance.BalancePY = gm.BalancePY;
					break;
				case TzTreeItemType.ReportGroup:
					if(!Access(TzAccessArea.ReportGroupSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					COAItemManager gr = new COAItemManager(this);
					if((res = gr.SetRootItem(drCoaTreeViewItem.ID)) != TzCommandError.NoError) {
						return res;
					}
					balance.Balance = gr.Balance;
					balance.BalancePY = gr.BalancePY;
					break;
				case TzTreeItemType.MasterAccount:
					if(!Access(TzAccessArea.MasterAccountSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					dbManager.Table = TzTable.Accounts;
					dbManager.SelFlt = dbManager.SelFlt.Empty;
					dbManager.FrnFlt = dbManager.FrnFlt.Empty
						| TzAccountFrnFilter.ForeignCurrency
						| TzAccountFrnFilter.VatCode
						| TzAccountFrnFilter.AccountAreaSelect;
					dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal,
							drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
					dbManager.SetParam(TzFieldParam.FiscalYearID, FiscalYearID);
					DataTable dtItemAccount = null;
					if((res = dbManager.dbSelect(out dtItemAccount)) != TzCommandError.NoError) {
						return res;
					}
					if(dtItemAccount == null || dtItemAccount.Rows.Count != 1) {
						return TzCommandError.IllegalParameters;
					}
					if((bool)dtItemAccount.Rows[0]["noAccBalance"]
						&& !Access(TzAccessArea.AccountBalance, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					balance.Balance = Convert.ToDecimal(dtItemAccount.Rows[0]["balance"]);
					balance.BalanceFC = Convert.ToDecimal(dtItemAccount.Rows[0]["balanceFC"]);

					dbManager.Table = TzTable.COATreeView;
					dbManager.SelFlt = dbManager.SelFlt.Empty
						| TzCOATreeViewFilter.ItemID
						| TzCOATreeViewFilter.TreeNum
						| TzCOATreeViewFilter.Name;
					dbManager.Criteria.Add(TzCOATreeViewFilter.SubTreeNumBeginn, TzSQLOperator.Equal,
							drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumBeginn].IntValue);
					dbManager.Criteria.Add(TzCOATreeViewFilter.SubTreeNumEnd, TzSQLOperator.Equal,
							drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue);
					dbManager.Criteria.Add(TzCOATreeViewFilter.ItemType, TzSQLOperator.Equal, (byte)TzTreeItemType.Account);
					DataTable dtSubAccounts = null;
					if((res = dbManager.dbSelect(out dtSubAccounts)) != TzCommandError.NoError) {
						return res;
					}
					dtSubAccounts.TableName = "MasterAccount";
					ds_out.Tables.Add(dtSubAccounts);
					break;
				case TzTreeItemType.ReportLine:
					if(!Access(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					dbManager.Table = TzTable.Accounts;
					dbManager.SelFlt = dbManager.SelFlt.Empty;
					dbManager.FrnFlt = dbManager.FrnFlt.Empty
						| TzAccountFrnFilter.ForeignCurrency
						| TzAccountFrnFilter.VatCode
						| TzAccountFrnFilter.AccountAreaSelect;
					dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal,
							drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue);
					dbManager.SetParam(TzFieldParam.FiscalYearID, FiscalYearID);
					DataTable dtMasterAccount = null;
					if((res = dbManager.dbSelect(out dtMasterAccount)) != TzCommandError.NoError) {
						return res;
					}
					if(dtMasterAccount == null || dtMasterAccount.Rows.Count != 1) {
						return TzCommandError.IllegalParameters;
					}
					if((bool)dtMasterAccount.Rows[0]["noAccBalance"]
						&& !Access(TzAccessArea.AccountBalance, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					// Reverse sign for easier calculations in report
					balance.Balance = -1 * Convert.ToDecimal(dtMasterAccount.Rows[0]["balance"]);
					balance.BalanceFC = -1 * Convert.ToDecimal(dtMasterAccount.Rows[0]["balanceFC"]);

					// AAA
					DataTable dtAccountingAreaAccount = null;
					if((res = dbSelectAAA(ref dtAccountingAreaAccount, true,
							drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue,
							drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumBeginn].IntValue,
							drCoaTreeViewItem[TzCOATreeViewFilter.ItemID].IntValue)) != TzCommandError.NoError) {
						return res;
					}
					dtAccountingAreaAccount.TableName = "MasterAccount";
					ds_out.Tables.Add(dtAccountingAreaAccount);
					break;
				case TzTreeItemType.Folder:
					if(!Access(TzAccessArea.FolderSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					break;
				case TzTreeItemType.ReportColumn:
					if(!Access(TzAccessArea.ReportColumnSetting, TzAccessMethod.Select)) {
						return TzCommandError.NotAllowed;
					}
					COAItemManager gc = new COAItemManager(this);
					if((res = gc.SetRootItem(drCoaTreeViewItem.ID)) != TzCommandError.NoError) {
						return res;
					}
					balance.Balance = gc.Balance;
					balance.BalancePY = gc.BalancePY;
					break;
				default:
					return TzCommandError.IllegalParameters;
			}
			if(itemType != TzTreeItemType.Folder) {
				dbManager.Table = TzTable.COATreeView;
				dbManager.SelFlt = dbManager.SelFlt.Empty
					| TzCOATreeViewFilter.COATreeViewID
					| TzCOATreeViewFilter.TreeNum
					| TzCOATreeViewFilter.Name;
				dbManager.Criteria.Add(TzCOATreeViewFilter.SubTreeNumBeginn, TzSQLOperator.Equal,
						drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumBeginn].IntValue);
				dbManager.Criteria.Add(TzCOATreeViewFilter.SubTreeNumEnd, TzSQLOperator.Equal,
						drCoaTreeViewItem[TzCOATreeViewFilter.SubTreeNumEnd].IntValue);
				dbManager.Criteria.Add(TzCOATreeViewFilter.ItemType, TzSQLOperator.NotEqual, (byte)TzTreeItemType.Folder);
				dbManager.Order.Add(TzCOATreeViewFilter.TreeNum, SortOrder.Ascending);
				DataTable dtSubStructure = null;
				if((res = dbManager.dbSelect(out dtSubStructure)) != TzCommandError.NoError) {
					return res;
				}
				dtSubStructure.TableName = "Compare";
				ds_out.Tables.Add(dtSubStructure);
			}

			DataTable dtSetting = TzConfigManager.Serialize(coatreeviewSettings, "Settings");
			ds_out.Tables.Add(dtSetting);

			ds_out.Tables.Add(drCoaTreeViewItem.ExportToDataTable());

			DataTable dtBalance = balance.Export();
			dtBalance.TableName = "Balance";
			ds_out.Tables.Add(dtBalance);

			if(itemType != TzTreeItemType.Folder) {
				DataTable dtMyReports = null;
				if((res = TzReportsManager.SelectReportList(true, dbManager, TzReportGroup.COATreeView,
					new TzReportType[] { TzReportType.CoaAccount }, ClientID, FiscalYearID, VatPeriodID, RepLanguageID,
					TzReportHelper.GetNotAllowedGroups(this), TzReportHelper.GetNotAllowedTypes(this), ref dtMyReports)) != TzCommandError.NoError) {
					return res;
				}
				AddOutTable(dtMyReports);
			}

			if(itemType == TzTreeItemType.Account ||
				itemType == TzTreeItemType.StructureGroup ||
				itemType == TzTreeItemType.ReportColumn ||
				itemType == TzTreeItemType.ReportGroup ||
				itemType == TzTreeItemType.ReportLine) {
				DataTable dtDocumentLinks = null;
				dbManager.Table = TzTable.DocumentLinks;
				dbManager.SelFlt = dbManager.SelFlt.Empty
					| TzAssignmentFilter.DocumentLinkKey
					| TzAssignmentFilter.DocumentID
					| TzAssignmentFilter.URI
					| TzAssignmentFilter.DisplayName
					| TzAssignmentFilter.ContentType;
				dbManager.Criteria.Add(TzAssignmentFilter.AccountID, TzSQLOperator.Equal, drCoaTreeViewItem.PKey.Value);
				if((res = dbManager.dbSelect(out dtDocumentLinks)) != TzCommandError.NoError) {
					return res;
				}

				// Contacts
				DataTable dtPartners = null;
				dbManager.Table = TzTable.Partners;
				dbManager.SelFlt = dbManager.SelFlt.Empty
					| TzPartnerFilter.ShortText
					| TzPartnerFilter.Number
					| TzPartnerFilter.Name
					| TzPartnerFilter.PartnerId;
				dbManager.Criteria.Add(TzPartnerFilter.ClientID, TzSQLOperator.Equal, ClientID);
				if((res = dbManager.dbSelect(out dtPartners)) != TzCommandError.NoError) {
					return res;
				}

				// Depreciations
				DataTable dtDepreciationTypes = null;
				dbManager.Table = TzTable.DepreciationTypes;
				dbManager.SelFlt = dbManager.SelFlt.Empty
					| TzDepreciationFilter.DepreciationNumber
					| TzDepreciationFilter.Name
					| TzDepreciationFilter.DepreciationTypeID;
				dbManager.Criteria.Add(TzDepreciationFilter.ClientID, TzSQLOperator.Equal, ClientID);
				if((res = dbManager.dbSelect(out dtDepreciationTypes)) != TzCommandError.NoError) {
					return res;
				}

				// Interest Types
				DataTable dtInterestTypes = null;
				dbManager.Table = TzTable.InterestTypes;
				dbManager.SelFlt = dbManager.SelFlt.Empty
						| TzInterestFilter.Name
						| TzInterestFilter.InterestTypeID;
				dbManager.Criteria.Add(TzInterestFilter.ClientID, TzSQLOperator.Equal, ClientID);
				if((res = dbManager.dbSelect(out dtInterestTypes)) != TzCommandError.NoError) {
					return res;
				}

				// Liquidity Group Types
				dbManager.Table = TzTable.LiquidityGroupTypes;
				dbManager.SelFlt = dbManager.SelFlt.Empty
					| TzLiquidityGroupTypeFilter.LiquidityGroupTypeID;
				dbManager.FrnFlt = dbManager.FrnFlt.Empty
					| TzLiquidityGroupTypeFrnFilter.Name;
				dbManager.SetParam(TzFieldParam.LanguageID, LocLanguageID);
				DataTable dtLiquidityFlowGroups = null;
				if((res = dbManager.dbSelect(out dtLiquidityFlowGroups)) != TzCommandError.NoError) {
					return res;
				}

				AddOutTable(dtDocumentLinks);
				AddOutTable(dtPartners);
				AddOutTable(dtDepreciationTypes);
				AddOutTable(dtInterestTypes);
				AddOutTable(dtLiquidityFlowGroups);
			}
			return TzCommandError.NoError;
		}
	}
}
