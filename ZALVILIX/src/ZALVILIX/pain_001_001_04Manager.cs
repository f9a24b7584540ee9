/*
 * Ties the shared pain_001_001Manager logic to the pain_001_001_04 types: the constructors supply
 * a new or existing Document, and the overrides return that namespace's account-identification and
 * amount objects.
 */
namespace ZALVILIX
{
    public class pain_001_001_04Manager : pain_001_001Manager
    {
        /// <summary>
        /// Starts from a freshly created, empty Document of this version.
        /// </summary>
        public pain_001_001_04Manager(IParty client)
            : base(client, new ZALVILIX.pain_001_001_04.Document())
        {
        }

        public pain_001_001_04Manager(ZALVILIX.pain_001_001_04.Document document)
            : base(document)
        {
        }

        protected override object CreateAccountID()
        {
            return new ZALVILIX.pain_001_001_04.GenericAccountIdentification1();
        }

        protected override object CreateAmount()
        {
            return new ZALVILIX.pain_001_001_04.ActiveOrHistoricCurrencyAndAmount();
        }
    }
}
