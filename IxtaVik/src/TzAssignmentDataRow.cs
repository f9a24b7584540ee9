/*
 * Row type marked for the Assignment table that adds nothing to TzDataRow.
 */
using System.Windows.Forms;

namespace IxtaVik
{
  [TzTableName(TzTable.Assignment)]
  public class TzAssignmentDataRow : TzDataRow
  {

  }
}
