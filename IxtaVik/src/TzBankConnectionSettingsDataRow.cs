/*
 * Row type for the BankConnectionSettings table, with a static helper that returns the trimmed
 * name of any row passed in.
 */
using System.Windows.Forms;

namespace IxtaVik {
  [TzTableName(TzTable.BankConnectionSettings)]
  public class TzBankConnectionSettingsDataRow : TzDataRow {
    public static string NameStringMethod(TzDataRow row) {
      return row[TzBankConnectionSettingsFilter.name].StringTrimValue;
    }
  }
}
