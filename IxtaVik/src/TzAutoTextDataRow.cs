/*
 * Row type marked for the AutoText table that adds nothing to TzDataRow.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.AutoText)]
  public class TzAutoTextDataRow : TzDataRow
  {
  }
}
