/*
 * Row type for the AccountArea table; it shows itself as its trimmed name cell.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.AccountArea)]
  public class TzAccountAreaDataRow : TzDataRow
  {
    public override string ToString()
    {
      return this[TzAccountAreaFilter.name].StringTrimValue;
    }
  }
}
