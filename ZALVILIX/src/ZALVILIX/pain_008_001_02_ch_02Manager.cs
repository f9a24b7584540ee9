/*
 * Adapts the shared pain.008 direct-debit manager to the pain_008_001_02_ch_02 schema. The
 * constructors bind the base to a document of this schema, and the overrides fill schema-specific
 * nodes: the creditor agent's clearing member id, the creditor reference, fresh person and account
 * id objects, and the initiating party's organisation id.
 */
using Obbenix.EPC21708;

namespace ZALVILIX
{
    public class pain_008_001_02_ch_02Manager : pain_008_001Manager
    {
        public pain_008_001_02_ch_02Manager(IParty client) : base(client, new pain_008_001_02_ch_02.Document())
        {
        }
        public pain_008_001_02_ch_02Manager(pain_008_001_02_ch_02.Document document) : base(document)
        {
        }


        protected override void OnSetHeader(IParty client)
        {
            base.OnSetHeader(client);
        }

        /// <summary>
        /// The dynamic access binds at run time, so FinInstnId must have a non-null ClrSysMmbId, or
        /// the assignment throws.
        /// </summary>
        protected override void OnSetFinInstID(object FinInstnId, DebtorPayment payment)
        {
            (FinInstnId as dynamic).ClrSysMmbId.MmbId = payment.CdtrAgt.BC;
        }
        protected override void OnSetCdtrRefInf(object rmtInfo, IDocumentInformation remittanceDocInfo)
        {
            (rmtInfo as dynamic).CdtrRefInf.Tp.CdOrPrtry.Item = remittanceDocInfo.Prtry;
            (rmtInfo as dynamic).CdtrRefInf.Ref = remittanceDocInfo.Ref;
        }

        protected override object CreatePersonID()
        {
            return new pain_008_001_02_ch_02.PersonIdentification5();
        }

        protected override void OnSetSenderId(string senderId)
        {
            base.OnSetSenderId(senderId);
            // Runs after the base step, so this organisation id replaces any id the base set.
            // InitgPty.Id must already exist.
            Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.Id.Item = new pain_008_001_02_ch_02.OrganisationIdentification4() { Othr = new pain_008_001_02_ch_02.GenericOrganisationIdentification1() { Id = SepaTextConverter.SepaConvert(senderId) } };
        }

        /// <summary>
        /// The as cast yields null if the base holds another schema's document.
        /// </summary>
        pain_008_001_02_ch_02.Document Document => base.Document as pain_008_001_02_ch_02.Document;
        protected override object CreateAccountID()
        {
            return new pain_008_001_02_ch_02.GenericAccountIdentification1();
        }
    }
}
