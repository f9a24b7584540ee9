/*
 * Declares row types for the Budget and BudgetPeriod tables; only a budget row overrides ToString,
 * which gives its trimmed name.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.Budget)]
  public class TzBudgetDataRow : TzDataRow
  {
    public override string ToString()
    {
      return this[TzBudgetFilter.name].StringTrimValue;
    }
  }

  [TzTableName(TzTable.BudgetPeriod)]
  public class TzBudgetPeriodDataRow : TzDataRow
  {
  }
}
