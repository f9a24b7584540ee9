namespace ZALVILIX
{
	/// <summary>
	/// pain.001 in the Swiss version pain.001.001.03.ch.02, written with the message classes of
	/// version 03; like version 03 it names the BIC "BIC".
	/// </summary>
	public class pain_001_001_03_ch_02Manager : pain_001_001Manager
	{
		public pain_001_001_03_ch_02Manager(IParty client)
			: base(client, new pain_001_001_03_ch_02.Document())
		{
		}

		public pain_001_001_03_ch_02Manager(pain_001_001_03_ch_02.Document document)
			: base(document)
		{
		}

		protected override object CreateAccountID()
		{
			return new pain_001_001_03.GenericAccountIdentification1();
		}

		protected override object CreateAmount()
		{
			return new pain_001_001_03.ActiveOrHistoricCurrencyAndAmount();
		}

		protected override void OnFillBank(object bank, IBank sourceBank)
		{
			((dynamic)bank).FinInstnId.BIC = sourceBank.BICFI;
		}
	}
}
