
/*
 * Adapts the shared pain.001.001 manager to the 03 schema by supplying its document, account-ID
 * and amount types, and by copying a bank's BIC into the institution identifier.
 */
namespace ZALVILIX
{
	public class pain_001_001_03Manager : pain_001_001Manager
	{
		public pain_001_001_03Manager(IParty client)
			: base(client, new ZALVILIX.pain_001_001_03.Document())
		{
		}

		public pain_001_001_03Manager(ZALVILIX.pain_001_001_03.Document document)
			: base(document)
		{

		}

		protected override object CreateAccountID()
		{
			return new ZALVILIX.pain_001_001_03.GenericAccountIdentification1();
		}

		protected override object CreateAmount()
		{
			return new ZALVILIX.pain_001_001_03.ActiveOrHistoricCurrencyAndAmount();
		}

		/// <summary>
		/// The bank is cast to dynamic, so a missing FinInstnId or BIC member only fails at
		/// runtime.
		/// </summary>
		protected override void OnFillBank(object bank, IBank sourceBank)
		{
			((dynamic)bank).FinInstnId.BIC = sourceBank.BICFI;
		}
	}
}
