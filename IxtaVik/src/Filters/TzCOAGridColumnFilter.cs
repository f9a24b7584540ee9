namespace IxtaVik
{
	/// <summary>
	/// A column of the client's chart grid. Its handlers name its columns in three ways: the grid's computation and
	/// AddCOAGridColumn (ID, Position, ClientFID, COAGridColTypeFID, ItemNo, DateUntil, BalCarriedFwd), the grid column
	/// commands of OnAT.COAGridColumns (rowId, columnOrder, clientId, columnType, formula, dateTo, isCFColumn) and the import
	/// (ID_COAGridColumn*): one column each.
	/// </summary>
	[TzSetupTable(TzTable.COAGridColumn)]
	public enum TzCOAGridColumnFilter
	{
		[TzField("ID", TzFieldType.Integer1m)]
		ID,
		rowId = ID,
		ID_COAGridColumnID = ID,
		[TzField("balanceTitle", TzFieldType.String)]
		balanceTitle,
		[TzField("BalCarriedFwd", TzFieldType.False)]
		BalCarriedFwd,
		isCFColumn = BalCarriedFwd,
		[TzField("BudgetScenarioFID", TzFieldType.Integer1m)]
		BudgetScenarioFID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		clientId = ClientFID,
		ID_COAGridColumnClientID = ClientFID,
		[TzField("COAGridColTypeFID", TzFieldType.Integer0)]
		COAGridColTypeFID,
		columnType = COAGridColTypeFID,
		ID_COAGridColumnColumnType = COAGridColTypeFID,
		[TzField("coaTreeViewFId", TzFieldType.Integer1m)]
		coaTreeViewFId,
		[TzField("Position", TzFieldType.Integer0)]
		Position,
		columnOrder = Position,
		ID_COAGridColumnSortOrder = Position,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		dateFrom = DateFrom,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		dateTo = DateUntil,
		[TzField("fiscalYearId", TzFieldType.Integer1m)]
		fiscalYearId,
		formatString,
		// The formula of a formula column (UpdateCOAGridColumnsOrder takes it from the grid's "value", which is ItemNo).
		[TzField("ItemNo", TzFieldType.String)]
		ItemNo,
		formula = ItemNo,
		[TzField("ID_COAGridColumnBaseColID", TzFieldType.Integer1m)]
		ID_COAGridColumnBaseColID,
		ID_COAGridColumnFromID,
		ID_COAGridColumnFromIDString,
		[TzField("ID_COAGridColumnRepColID", TzFieldType.Integer1m)]
		ID_COAGridColumnRepColID,
		ID_COAGridColumnSeparatorColumn,
		[TzField("isCFIColumn", TzFieldType.False)]
		isCFIColumn,
		[TzField("isPercentage", TzFieldType.False)]
		isPercentage,
		[TzField("jokerDateFrom", TzFieldType.String)]
		jokerDateFrom,
		[TzField("jokerDateTo", TzFieldType.String)]
		jokerDateTo,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name,
		[TzField("plainTitle", TzFieldType.String)]
		plainTitle,
		[TzField("PrevYearBudget", TzFieldType.False)]
		PrevYearBudget,
		[TzField("PrintText", TzFieldType.String)]
		PrintText,
		[TzField("Text", TzFieldType.String)]
		Text
	}
}
