/*
 * Row type marked for the BankLink table that adds nothing to TzDataRow.
 */
using System.Windows.Forms;

namespace IxtaVik {
	[TzTableName(TzTable.BankLink)]
	public class TzBankLinkDataRow : TzDataRow {
	}
}
