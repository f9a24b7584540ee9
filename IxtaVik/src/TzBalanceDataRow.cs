/*
 * Row type marked for the Balance table that adds nothing to TzDataRow.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.Balance)]
  public class TzBalanceDataRow : TzDataRow
  {
 }
}
