/*
 * Row type marked for the AccountType table that adds nothing to TzDataRow.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.AccountType)]
  public class TzAccountTypeDataRow : TzDataRow
  {
  }
}
