namespace JalraRex
{
	/// <summary>
	/// The defaults a client gets for a new or edited chart of accounts tree item (sent as the
	/// one-row table "Settings"): the compare item and side of the item before it, the key
	/// currency, the account type, money-account flag and VAT code of its account, and whether
	/// the account may still be changed (not when it is used).
	/// </summary>
	public class TzCOATreeViewSettingsConfig
	{
		public int compareFIDDefault = -1;
		public bool debitCreditDefault;
		public int keyCurrency = -1;
		public int accTypeDefault = -1;
		public bool isMoneyAccDefault;
		public int vatFIDDefault = -1;
		public bool isModifiable = true;
	}
}
