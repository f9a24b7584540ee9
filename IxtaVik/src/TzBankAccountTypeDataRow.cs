/*
 * Row type marked for the BankAccountType table that adds nothing to TzDataRow.
 */
using System.Windows.Forms;

namespace IxtaVik {
  [TzTableName(TzTable.BankAccountType)]
  public class TzBankAccountTypeDataRow : TzDataRow {
  }
}
