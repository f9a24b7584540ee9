/*
 * Row type for the Account table; it shows itself as the trimmed value of its code cell.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.Account)]
  public class TzAccountDataRow : TzDataRow
  {
    public override string ToString()
    {
      return this[TzAccountFrnFilter.code].StringTrimValue;
    }
  }
}
