using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// A formula's value between two dates (FormulaCalc; table FRFormula: formula, dateFrom, dateUntil),
	/// as the financial report items evaluate theirs: TzScriptManagerPolish over the client's monthly
	/// account balances of those dates (MethodsProvider_FCR, e.g. balance("1020")). The answer's
	/// FRFormula row has the value (0 for none) and the evaluator's message (empty for a good formula).
	/// </summary>
	internal static class OnFormula
	{
		internal static TzCommandError bllCalc(TzNetClient TZ_CI)
		{
			TzCommandError err = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "FRFormula", 1, "formula", "System.String", -1, "dateFrom", "System.DateTime", "dateUntil", "System.DateTime");
			if (err != TzCommandError.OK)
				return err;
			DataRow input = TZ_CI.ds_in.Tables["FRFormula"].Rows[0];
			DataTable balances;
			err = TZ_CI.GetMonthlyAccountBalances(TZ_CI.ClientID, (DateTime)input["dateFrom"], (DateTime)input["dateUntil"], out balances);
			if (err != TzCommandError.OK)
				return err;
			string message;
			object value = new TzScriptManagerPolish { MethodsProvider = new MethodsProvider_FCR(balances) }.Execute(Convert.ToString(input["formula"]), out message);
			DataTable result = new DataTable("FRFormula");
			result.Columns.Add("value", typeof(decimal));
			result.Columns.Add("message", typeof(string));
			result.Rows.Add(value ?? 0m, message);
			TZ_CI.AddOutTable(result);
			return err;
		}
	}
}
