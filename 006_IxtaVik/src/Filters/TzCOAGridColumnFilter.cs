namespace IxtaVik
{
	[TzSetupTable(TzTable.COAGridColumn)]
	public enum TzCOAGridColumnFilter
	{
		ID,
		balanceTitle,
		[TzField("BalCarriedFwd", TzFieldType.False)]
		BalCarriedFwd,
		[TzField("BudgetScenarioFID", TzFieldType.Integer1m)]
		BudgetScenarioFID,
		ClientFID,
		clientId,
		[TzField("COAGridColTypeFID", TzFieldType.Integer1m)]
		COAGridColTypeFID,
		coaTreeViewFId,
		[TzField("columnOrder", TzFieldType.Integer0)]
		columnOrder,
		columnType,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		dateFrom = DateFrom,
		[TzField("dateTo", TzFieldType.Date)]
		dateTo,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		[TzField("fiscalYearId", TzFieldType.Integer1m)]
		fiscalYearId,
		formatString,
		formula,
		[TzField("ID_COAGridColumnBaseColID", TzFieldType.Integer1m)]
		ID_COAGridColumnBaseColID,
		ID_COAGridColumnClientID,
		ID_COAGridColumnColumnType,
		ID_COAGridColumnFromID,
		ID_COAGridColumnFromIDString,
		ID_COAGridColumnID,
		[TzField("ID_COAGridColumnRepColID", TzFieldType.Integer1m)]
		ID_COAGridColumnRepColID,
		ID_COAGridColumnSeparatorColumn,
		[TzField("ID_COAGridColumnSortOrder", TzFieldType.Integer0)]
		ID_COAGridColumnSortOrder,
		[TzField("isCFColumn", TzFieldType.False)]
		isCFColumn,
		isCFIColumn,
		isPercentage,
		[TzField("ItemNo", TzFieldType.String)]
		ItemNo,
		[TzField("jokerDateFrom", TzFieldType.String)]
		jokerDateFrom,
		[TzField("jokerDateTo", TzFieldType.String)]
		jokerDateTo,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name,
		plainTitle,
		[TzField("Position", TzFieldType.Integer0)]
		Position,
		[TzField("PrevYearBudget", TzFieldType.False)]
		PrevYearBudget,
		[TzField("PrintText", TzFieldType.String)]
		PrintText,
		rowId,
		[TzField("Text", TzFieldType.String)]
		Text
	}
}
