/*
 * Row type for the BankAccount table: ToString gives the name cell untrimmed, while
 * NameStringMethod gives the trimmed name of any TzDataRow passed in.
 */
using System.Windows.Forms;

namespace IxtaVik {
  [TzTableName(TzTable.BankAccount)]
  public class TzBankAccountDataRow : TzDataRow {
    public override string ToString() {
      return this[TzBankAccountFilter.name].StringValue;
    }
    public static string NameStringMethod(TzDataRow row) {
      return row[TzBankAccountFilter.name].StringTrimValue;
    }
  }
}
