using System;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace FenvaVikAPI
{
	/// <summary>A booking with its postings.</summary>
	[TzTableName(TzTable.Transaction)]
	public class Transaction : TzDataRow
	{
		public new Guid ID { get { return Guid; } set { Guid = value; } }
		public int FiscalYearFID { get { return this[TzTransactionFilter.FiscalYearFID].IntValue; } set { this[TzTransactionFilter.FiscalYearFID].Value = value; } }
		public int TransactionTypeFID { get { return this[TzTransactionFilter.TransactionTypeFID].IntValue; } set { this[TzTransactionFilter.TransactionTypeFID].Value = value; } }
		public int DocNum { get { return this[TzTransactionFilter.DocNum].IntValue; } set { this[TzTransactionFilter.DocNum].Value = value; } }
		public DateTime DocDate { get { return this[TzTransactionFilter.DocDate].DateTimeValue; } set { this[TzTransactionFilter.DocDate].Value = value; } }
		public DateTime ModifyDate { get { return this[TzTransactionFilter.ModifyDate].DateTimeValue; } set { this[TzTransactionFilter.ModifyDate].Value = value; } }
		public bool IsConfirmed { get { return this[TzTransactionFilter.IsConfirmed].BooleanValue; } set { this[TzTransactionFilter.IsConfirmed].Value = value; } }
		public int NumRangeFID { get { return this[TzTransactionFilter.NumRangeFID].IntValue; } set { this[TzTransactionFilter.NumRangeFID].Value = value; } }
		public DataRowList<Posting> Postings { get; } = new DataRowList<Posting>();
		public string DocType { get { return this["docType"].StringValue; } set { this["docType"].Value = value; } }
	}

	[TzTableName(TzTable.Posting)]
	public class Posting : TzDataRow
	{
		public Guid TransactionFID { get { return this[TzPostingFilter.TransactionFID].GuidValue; } set { this[TzPostingFilter.TransactionFID].Value = value; } }
		public Guid InvoiceFID { get { return this[TzPostingFilter.InvoiceFID].GuidValue; } set { this[TzPostingFilter.InvoiceFID].Value = value; } }
		public int AccountFID { get { return this[TzPostingFilter.AccountFID].IntValue; } set { this[TzPostingFilter.AccountFID].Value = value; } }
		public int ContraAccountFID { get { return this[TzPostingFilter.ContraAccountFID].IntValue; } set { this[TzPostingFilter.ContraAccountFID].Value = value; } }
		public int VatFID { get { return this[TzPostingFilter.vatFID].IntValue; } set { this[TzPostingFilter.vatFID].Value = value; } }
		public int VatAccountFID { get { return this[TzPostingFilter.VATAccountFID].IntValue; } set { this[TzPostingFilter.VATAccountFID].Value = value; } }
		public int CostCenterFID { get { return this[TzPostingFilter.CostCenterFID].IntValue; } set { this[TzPostingFilter.CostCenterFID].Value = value; } }
		public int PostingTypeFID { get { return this[TzPostingFilter.PostingTypeFID].IntValue; } set { this[TzPostingFilter.PostingTypeFID].Value = value; } }
		public decimal Amount { get { return this[TzPostingFilter.Amount].DecimalValue; } set { this[TzPostingFilter.Amount].Value = value; } }
		public decimal FcAmount { get { return this[TzPostingFilter.FCAmount].DecimalValue; } set { this[TzPostingFilter.FCAmount].Value = value; } }
		public decimal ExchangeRate { get { return this[TzPostingFilter.ExchangeRate].DecimalValue; } set { this[TzPostingFilter.ExchangeRate].Value = value; } }
		public decimal VatAmount { get { return this[TzPostingFilter.VATAmount].DecimalValue; } set { this[TzPostingFilter.VATAmount].Value = value; } }
		public decimal VatFcAmount { get { return this[TzPostingFilter.VATFCAmount].DecimalValue; } set { this[TzPostingFilter.VATFCAmount].Value = value; } }
		public decimal VatPercent { get { return this[TzPostingFilter.VATPercent].DecimalValue; } set { this[TzPostingFilter.VATPercent].Value = value; } }
		public decimal VatQuote { get { return this[TzPostingFilter.VATQuote].DecimalValue; } set { this[TzPostingFilter.VATQuote].Value = value; } }
		public string Text { get { return this[TzPostingFilter.Text].StringValue; } set { this[TzPostingFilter.Text].Value = value; } }
		public bool IsDebit { get { return this[TzPostingFilter.IsDebit].BooleanValue; } set { this[TzPostingFilter.IsDebit].Value = value; } }
		public bool IsInvisible { get { return this[TzPostingFilter.IsInvisible].BooleanValue; } set { this[TzPostingFilter.IsInvisible].Value = value; } }
		public int PostingIndex { get { return this[TzPostingFilter.PostingIndex].IntValue; } set { this[TzPostingFilter.PostingIndex].Value = value; } }
		public string FreeCode { get { return this["freeCode"].StringValue; } set { this["freeCode"].Value = value; } }
	}

	/// <summary>A posting as an account statement lists it (OnAT.GetStatement's columns).</summary>
	[TzTableName(TzTable.Balance)]
	public class BalancePosting : TzDataRow
	{
		public Guid TransactionFID { get { return this[TzPostingFilter.TransactionFID].GuidValue; } set { this[TzPostingFilter.TransactionFID].Value = value; } }
		public int DocNum { get { return this[TzPostingFrnFilter.DocNum].IntValue; } set { this[TzPostingFrnFilter.DocNum].Value = value; } }
		public DateTime DocDate { get { return this[TzPostingFrnFilter.DocDate].DateTimeValue; } set { this[TzPostingFrnFilter.DocDate].Value = value; } }
		public string Text { get { return this[TzPostingFilter.Text].StringValue; } set { this[TzPostingFilter.Text].Value = value; } }
		public string ContraAccountCode { get { return this[TzPostingFrnFilter.ContraAccountNum].StringValue; } set { this[TzPostingFrnFilter.ContraAccountNum].Value = value; } }
		public string VatCode { get { return this[TzPostingFrnFilter.VatCode].StringValue; } set { this[TzPostingFrnFilter.VatCode].Value = value; } }
		public decimal DebitAmount { get { return this[TzPostingFrnFilter.DebitAmount].DecimalValue; } set { this[TzPostingFrnFilter.DebitAmount].Value = value; } }
		public decimal CreditAmount { get { return this[TzPostingFrnFilter.CreditAmount].DecimalValue; } set { this[TzPostingFrnFilter.CreditAmount].Value = value; } }
		public decimal Balance { get { return this[TzPostingFrnFilter.Balance].DecimalValue; } set { this[TzPostingFrnFilter.Balance].Value = value; } }
		public decimal BalanceFC { get { return this[TzPostingFrnFilter.BalanceFC].DecimalValue; } set { this[TzPostingFrnFilter.BalanceFC].Value = value; } }
	}

	/// <summary>A chart of accounts: its tree (Nodes) and all its items (TreeItems).</summary>
	[TzTableName(TzTable.COA)]
	public class COA : TzDataRow
	{
		public string Name { get { return this[TzCOAFilter.Name].StringValue; } set { this[TzCOAFilter.Name].Value = value; } }
		public bool IsMaster { get { return this[TzCOAFilter.IsMaster].BooleanValue; } set { this[TzCOAFilter.IsMaster].Value = value; } }
		public DataRowList<COATreeView> Nodes { get; } = new DataRowList<COATreeView>();
		public DataRowList<COAView> COAViews { get; } = new DataRowList<COAView>();
		/// <summary>The client's account areas, as the chart is loaded with them.</summary>
		public DataRowList<AccountArea> AccountAreas { get; } = new DataRowList<AccountArea>();
		public IEnumerable<COATreeView> TreeItems { get { return Nodes.SelectMany(n => n.SelfAndDescendants); } }
	}

	/// <summary>An item of the chart of accounts tree; an account item carries its Account.</summary>
	[TzTableName(TzTable.COATreeView)]
	public class COATreeView : TzDataRow
	{
		public int CoaFID { get { return this[TzCOATreeViewFilter.CoaFID].IntValue; } set { this[TzCOATreeViewFilter.CoaFID].Value = value; } }
		public int AccAreaFID { get { return this[TzCOATreeViewFilter.AccAreaFID].IntValue; } set { this[TzCOATreeViewFilter.AccAreaFID].Value = value; } }
		public int AccountFID { get { return this[TzCOATreeViewFilter.AccountFID].IntValue; } set { this[TzCOATreeViewFilter.AccountFID].Value = value; } }
		public int ParentID { get { return this[TzCOATreeViewFilter.ParentID].IntValue; } set { this[TzCOATreeViewFilter.ParentID].Value = value; } }
		public int GroupID { get { return this[TzCOATreeViewFilter.GroupID].IntValue; } set { this[TzCOATreeViewFilter.GroupID].Value = value; } }
		public int CompareFID { get { return this[TzCOATreeViewFilter.CompareFID].IntValue; } set { this[TzCOATreeViewFilter.CompareFID].Value = value; } }
		public int Type { get { return this[TzCOATreeViewFilter.Type].IntValue; } set { this[TzCOATreeViewFilter.Type].Value = value; } }
		public string Code { get { return this[TzCOATreeViewFilter.Code].StringValue; } set { this[TzCOATreeViewFilter.Code].Value = value; } }
		public string Name { get { return this[TzCOATreeViewFilter.Name].StringValue; } set { this[TzCOATreeViewFilter.Name].Value = value; } }
		public string Name2 { get { return this[TzCOATreeViewFilter.Name2].StringValue; } set { this[TzCOATreeViewFilter.Name2].Value = value; } }
		public string Remarks { get { return this[TzCOATreeViewFilter.remarks].StringValue; } set { this[TzCOATreeViewFilter.remarks].Value = value; } }
		public bool IsCredit { get { return this[TzCOATreeViewFilter.isCredit].BooleanValue; } set { this[TzCOATreeViewFilter.isCredit].Value = value; } }
		public bool NoAccBalance { get { return this[TzCOATreeViewFilter.noAccBalance].BooleanValue; } set { this[TzCOATreeViewFilter.noAccBalance].Value = value; } }
		/// <summary>The item's print layout and the use of its second name, as the chart's save takes them (no column of the tree keeps them).</summary>
		public bool IsInvisible { get { return this["isInvisible"].BooleanValue; } set { this["isInvisible"].Value = value; } }
		public bool PageBefore { get { return this["pageBefore"].BooleanValue; } set { this["pageBefore"].Value = value; } }
		public int LinesBefore { get { return this["linesBefore"].IntValue; } set { this["linesBefore"].Value = value; } }
		public bool Name2Usage { get { return this["name2usage"].BooleanValue; } set { this["name2usage"].Value = value; } }
		/// <summary>The item's assignment, as the chart's save takes it (its Assignment table; -1: none).</summary>
		public int InterestFID { get { return Assignment("interestFID"); } set { this["interestFID"].Value = value; } }
		public int LiquidityGroupFID { get { return Assignment("liquidityGroupFID"); } set { this["liquidityGroupFID"].Value = value; } }
		public int DepreciationFID { get { return Assignment("depreciationFID"); } set { this["depreciationFID"].Value = value; } }
		public int CapitalPartnerFID { get { return Assignment("capitalPartnerFID"); } set { this["capitalPartnerFID"].Value = value; } }
		public int PrivatePartnerFID { get { return Assignment("privatePartnerFID"); } set { this["privatePartnerFID"].Value = value; } }
		private int Assignment(string column) { return this[column].IsNull ? -1 : this[column].IntValue; }
		public Account Account { get; set; }
		public AccountArea AccountArea { get; set; }
		/// <summary>Balance of the item for the dates the tree was loaded for.</summary>
		public decimal Balance { get; set; }
		/// <summary>Balance carried forward from the fiscal years before those dates.</summary>
		public decimal BalanceCF { get; set; }
		public decimal Budget { get; set; }
		public DataRowList<COATreeView> Nodes { get; } = new DataRowList<COATreeView>();
		internal IEnumerable<COATreeView> SelfAndDescendants { get { return new[] { this }.Concat(Nodes.SelectMany(n => n.SelfAndDescendants)); } }
		/// <summary>The group item the item belongs to (GroupID; set by the loader of the tree).</summary>
		public COATreeView Group { get; set; }
	}

	[TzTableName(TzTable.COAView)]
	public class COAView : TzDataRow
	{
		public string Name { get { return this[TzCOAViewFilter.Name].StringValue; } set { this[TzCOAViewFilter.Name].Value = value; } }
		public int CoaFID { get { return this[TzCOAViewFilter.COAFID].IntValue; } set { this[TzCOAViewFilter.COAFID].Value = value; } }
	}

	[TzTableName(TzTable.AccountArea)]
	public class AccountArea : TzDataRow
	{
		public string Name { get { return this[TzAccountAreaFilter.Name].StringValue; } set { this[TzAccountAreaFilter.Name].Value = value; } }
		public bool BalanceOrNominal { get { return this[TzAccountAreaFilter.BalanceOrNominal].BooleanValue; } set { this[TzAccountAreaFilter.BalanceOrNominal].Value = value; } }
	}

	[TzTableName(TzTable.Account)]
	public class Account : TzDataRow
	{
		public int AccTypeFID { get { return this[TzAccountFilter.AccTypeFID].IntValue; } set { this[TzAccountFilter.AccTypeFID].Value = value; } }
		public int CurrencyFID { get { return this[TzAccountFilter.CurrencyFID].IntValue; } set { this[TzAccountFilter.CurrencyFID].Value = value; } }
		public int VatFID { get { return this[TzAccountFilter.vatFID].IntValue; } set { this[TzAccountFilter.vatFID].Value = value; } }
		public string Code { get { return this[TzAccountFilter.Code].StringValue; } set { this[TzAccountFilter.Code].Value = value; } }
		public string Name { get { return this[TzAccountFilter.Name].StringValue; } set { this[TzAccountFilter.Name].Value = value; } }
		public bool IsMoneyAcc { get { return this[TzAccountFilter.IsMoneyAcc].BooleanValue; } set { this[TzAccountFilter.IsMoneyAcc].Value = value; } }
		public bool IsCcRequired { get { return this[TzAccountFilter.IsCCRequired].BooleanValue; } set { this[TzAccountFilter.IsCCRequired].Value = value; } }
		public bool NoDirectPosting { get { return this[TzAccountFilter.NoDirectPosting].BooleanValue; } set { this[TzAccountFilter.NoDirectPosting].Value = value; } }
		public bool NoAccDetails { get { return this[TzAccountFilter.NoAccDetails].BooleanValue; } set { this[TzAccountFilter.NoAccDetails].Value = value; } }
		public bool InclInValuation { get { return this[TzAccountFilter.InclInValuation].BooleanValue; } set { this[TzAccountFilter.InclInValuation].Value = value; } }
		public decimal Balance { get { return this[TzAccountFilter.Balance].DecimalValue; } set { this[TzAccountFilter.Balance].Value = value; } }
		public decimal StartingBalance { get { return this[TzAccountFilter.StartingBalance].DecimalValue; } set { this[TzAccountFilter.StartingBalance].Value = value; } }
		public decimal StartingBalanceFC { get { return this[TzAccountFilter.StartingBalanceFC].DecimalValue; } set { this[TzAccountFilter.StartingBalanceFC].Value = value; } }
		public decimal BalanceFC { get { return this["balanceFC"].DecimalValue; } set { this["balanceFC"].Value = value; } }
		/// <summary>Balance and foreign-currency balance carried forward from the years before.</summary>
		public decimal BalanceCF { get { return this["balanceCF"].DecimalValue; } set { this["balanceCF"].Value = value; } }
		public decimal BalanceCFFC { get { return this["balanceCFFC"].DecimalValue; } set { this["balanceCFFC"].Value = value; } }
		public int PostingsCount { get { return this["postingsCount"].IntValue; } set { this["postingsCount"].Value = value; } }
		/// <summary>The amounts and postings counts of the account's debit and credit side over the dates of the balances (GetAccounts).</summary>
		public decimal DebitAmount { get { return this["debitAmount"].DecimalValue; } set { this["debitAmount"].Value = value; } }
		public decimal CreditAmount { get { return this["creditAmount"].DecimalValue; } set { this["creditAmount"].Value = value; } }
		public int DebitPostingsCount { get { return this["debitPostingsCount"].IntValue; } set { this["debitPostingsCount"].Value = value; } }
		public int CreditPostingsCount { get { return this["creditPostingsCount"].IntValue; } set { this["creditPostingsCount"].Value = value; } }
		public bool IsInactiv { get { return this["isInactive"].BooleanValue; } set { this["isInactive"].Value = value; } }
		public string CurrencyCode { get { return this[TzAccountFrnFilter.CurrencyCode].StringValue; } set { this[TzAccountFrnFilter.CurrencyCode].Value = value; } }
	}

	/// <summary>A financial report tree (its items in Nodes).</summary>
	[TzTableName(TzTable.FRTree)]
	public class FrTree : TzDataRow
	{
		public string Name { get { return this[TzFRTreeFilter.Name].StringValue; } set { this[TzFRTreeFilter.Name].Value = value; } }
		public DataRowList<FrTreeView> Nodes { get; } = new DataRowList<FrTreeView>();
	}

	/// <summary>An item of a financial report tree: a group or a formula.</summary>
	[TzTableName(TzTable.FRTreeView)]
	public class FrTreeView : TzDataRow
	{
		/// <summary>Group or formula; set by the loader of the tree.</summary>
		public TzMisTreeViewItemType ItemType { get; set; }
		public DataRowList<FrTreeView> Nodes { get; } = new DataRowList<FrTreeView>();
	}

	[TzTableName(TzTable.Vat)]
	public class VAT : TzDataRow
	{
		public string Code { get { return this[TzVATFilter.Code].StringValue; } set { this[TzVATFilter.Code].Value = value; } }
		public string Description { get { return this[TzVATFilter.Description].StringValue; } set { this[TzVATFilter.Description].Value = value; } }
		public decimal Rate { get { return this[TzVATFilter.Rate].DecimalValue; } set { this[TzVATFilter.Rate].Value = value; } }
		public int AccountFID { get { return this[TzVATFilter.AccountFID].IntValue; } set { this[TzVATFilter.AccountFID].Value = value; } }
		public decimal Quote { get { return this["quote"].DecimalValue; } set { this["quote"].Value = value; } }
		public string AccountCode { get { return this[TzVATFrnFilter.AccountCode].StringValue; } set { this[TzVATFrnFilter.AccountCode].Value = value; } }
	}

	[TzTableName(TzTable.NumRange)]
	public class NumRange : TzDataRow
	{
		public int FiscalYearFID { get { return this[TzNumRangeFilter.FiscalYearFID].IntValue; } set { this[TzNumRangeFilter.FiscalYearFID].Value = value; } }
		public int StartNum { get { return this[TzNumRangeFilter.StartNum].IntValue; } set { this[TzNumRangeFilter.StartNum].Value = value; } }
		public int CurrNum { get { return this[TzNumRangeFilter.CurrNum].IntValue; } set { this[TzNumRangeFilter.CurrNum].Value = value; } }
		public bool IsDefault { get { return this[TzNumRangeFrnFilter.IsDefault].BooleanValue; } set { this[TzNumRangeFrnFilter.IsDefault].Value = value; } }
	}

	[TzTableName(TzTable.CostCenter)]
	public class CostCenter : TzDataRow
	{
		public string Code { get { return this[TzCostCenterFilter.Code].StringValue; } set { this[TzCostCenterFilter.Code].Value = value; } }
		public string Name { get { return this[TzCostCenterFilter.Name].StringValue; } set { this[TzCostCenterFilter.Name].Value = value; } }
		public string Comment { get { return this[TzCostCenterFilter.Comment].StringValue; } set { this[TzCostCenterFilter.Comment].Value = value; } }
		public bool IsGroup { get { return this[TzCostCenterFilter.IsGroup].BooleanValue; } set { this[TzCostCenterFilter.IsGroup].Value = value; } }
		public bool IsProject { get { return this[TzCostCenterFilter.IsProject].BooleanValue; } set { this[TzCostCenterFilter.IsProject].Value = value; } }
		public int ParentId { get { return this[TzCostCenterFilter.ParentId].IntValue; } set { this[TzCostCenterFilter.ParentId].Value = value; } }
		public DataRowList<CostCenterMethod> Methods { get; } = new DataRowList<CostCenterMethod>();
	}

	[TzTableName(TzTable.CostCenterMethod)]
	public class CostCenterMethod : TzDataRow
	{
		public decimal Percentage { get { return this[TzCostCenterMethodFilter.Percentage].DecimalValue; } set { this[TzCostCenterMethodFilter.Percentage].Value = value; } }
	}

	[TzTableName(TzTable.Currency)]
	public class Currency : TzDataRow
	{
		public string IsoCode { get { return this[TzCurrencyFilter.Isocode].StringValue; } set { this[TzCurrencyFilter.Isocode].Value = value; } }
		public string Name { get { return this[TzCurrencyFilter.Name].StringValue; } set { this[TzCurrencyFilter.Name].Value = value; } }
		public decimal Rate { get { return this[TzCurrencyFilter.Rate].DecimalValue; } set { this[TzCurrencyFilter.Rate].Value = value; } }
		public decimal Unit { get { return this[TzCurrencyFilter.Unit].DecimalValue; } set { this[TzCurrencyFilter.Unit].Value = value; } }
		public DataRowList<CurrencyRate> DailyRates { get; } = new DataRowList<CurrencyRate>();
	}

	[TzTableName(TzTable.CurrencyRate)]
	public class CurrencyRate : TzDataRow
	{
		public int CurrencyFID { get { return this[TzCurrencyRateFilter.CurrencyFID].IntValue; } set { this[TzCurrencyRateFilter.CurrencyFID].Value = value; } }
		public DateTime DateFrom { get { return this[TzCurrencyRateFilter.DateFrom].DateTimeValue; } set { this[TzCurrencyRateFilter.DateFrom].Value = value; } }
		public decimal Rate { get { return this[TzCurrencyRateFilter.Rate].DecimalValue; } set { this[TzCurrencyRateFilter.Rate].Value = value; } }
	}

	[TzTableName(TzTable.Interest)]
	public class Interest : TzDataRow
	{
		public string Name { get { return this[TzInterestFilter.Name].StringValue; } set { this[TzInterestFilter.Name].Value = value; } }
	}

	[TzTableName(TzTable.Partner)]
	public class Partner : TzDataRow
	{
		public string Name { get { return this[TzPartnerFilter.Name].StringValue; } set { this[TzPartnerFilter.Name].Value = value; } }
		public string Description { get { return this[TzPartnerFilter.Description].StringValue; } set { this[TzPartnerFilter.Description].Value = value; } }
		public decimal Participation { get { return this[TzPartnerFilter.Participation].DecimalValue; } set { this[TzPartnerFilter.Participation].Value = value; } }
	}

	[TzTableName(TzTable.Depreciation)]
	public class Depreciation : TzDataRow
	{
		public string Name { get { return this[TzDepreciationFilter.Name].StringValue; } set { this[TzDepreciationFilter.Name].Value = value; } }
	}

	[TzTableName(TzTable.Budget)]
	public class Budget : TzDataRow
	{
		public string Name { get { return this[TzBudgetFilter.Name].StringValue; } set { this[TzBudgetFilter.Name].Value = value; } }
		public string Comment { get { return this[TzBudgetFilter.Comment].StringValue; } set { this[TzBudgetFilter.Comment].Value = value; } }
	}
}
