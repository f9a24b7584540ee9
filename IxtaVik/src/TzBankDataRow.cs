/*
 * Row type for the Bank table, with static helpers that take any TzDataRow and return its trimmed
 * code or trimmed name.
 */
using System.Windows.Forms;

namespace IxtaVik {
  [TzTableName(TzTable.Bank)]
  public class TzBankDataRow : TzDataRow {
    public static string CodeStringMethod(TzDataRow row) {
      return row[TzBankFilter.code].StringTrimValue;
    }
    public static string NameStringMethod(TzDataRow row) {
      return row[TzBankFilter.name].StringTrimValue;
    }
  }
}
