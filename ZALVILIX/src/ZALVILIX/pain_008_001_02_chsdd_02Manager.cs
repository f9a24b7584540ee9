/*
 * Specializes a generic direct-debit manager for the pain_008_001_02_chsdd_02 document schema by
 * supplying schema-specific identification objects and filling schema-specific fields through the
 * base class's override hooks. Each hook receives untyped objects and reaches into them through
 * dynamic member access, so a schema mismatch surfaces only at run time as a binder exception.
 * Text taken from parties, addresses and mandates goes through SepaTextConverter.SepaConvert
 * before it is stored. Postal addresses are written one way in both the creditor and generic
 * address paths: explicit address lines are copied if present; otherwise two lines are built from
 * street, town and postcode.
 */
namespace ZALVILIX
{
    public class pain_008_001_02_chsdd_02Manager : pain_008_001Manager
    {
        /// <summary>
        /// Starts from a fresh chsdd_02 Document for the given client, so the base class works on
        /// an empty tree of this schema.
        /// </summary>
        public pain_008_001_02_chsdd_02Manager(IParty client) :
            base(client, new pain_008_001_02_chsdd_02.Document())
        {

        }
        /// <summary>
        /// Wraps an existing chsdd_02 Document instead of creating one.
        /// </summary>
        public pain_008_001_02_chsdd_02Manager(pain_008_001_02_chsdd_02.Document document)
            : base(document)
        {
        }

        protected override object CreateAccountID()
        {
            return new pain_008_001_02_chsdd_02.GenericAccountIdentification1();
        }


        protected override void OnSetSenderId(string senderId)
        {
            // The base call runs first; the next line then replaces InitgPty.Id.Item, so any
            // identification the base placed there is overwritten.
            base.OnSetSenderId(senderId);
            Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.Id.Item = new pain_008_001_02_chsdd_02.OrganisationIdentification4();
            // The organisation identification carries the converted sender id as its single Othr
            // entry.
            Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.Id.Item.Othr.Add(new pain_008_001_02_chsdd_02.GenericOrganisationIdentification1()
            {
                Id = Obbenix.EPC21708.SepaTextConverter.SepaConvert(senderId)
            });
        }

        protected override object OnCreatePaymentInstruction(object instruction, IParty client)
        {
            (instruction as dynamic).
                Cdtr.PstlAdr.Ctry = Obbenix.EPC21708.SepaTextConverter.SepaConvert(client.PstlAdr.Ctry);

            // With no explicit address lines, two lines are built, e.g. StrtNm "Hauptstrasse 1",
            // TwnNm "Bern", PstCd "3000" yields "Hauptstrasse 1" and "Bern 3000".
            if (client.PstlAdr.AdrLine.Count == 0)
            {
                (instruction as dynamic).
                    Cdtr.PstlAdr.AdrLine.Add(Obbenix.EPC21708.SepaTextConverter.SepaConvert(client.PstlAdr.StrtNm));
                (instruction as dynamic).
                    Cdtr.PstlAdr.AdrLine.Add(Obbenix.EPC21708.SepaTextConverter.SepaConvert(client.PstlAdr.TwnNm)
                        + " " + Obbenix.EPC21708.SepaTextConverter.SepaConvert(client.PstlAdr.PstCd));
            }
            else
            {
                // Explicit lines are copied in order, each converted separately.
                foreach (string s in client.PstlAdr.AdrLine)
                {
                    (instruction as dynamic).
                        Cdtr.PstlAdr.AdrLine.Add(Obbenix.EPC21708.SepaTextConverter.SepaConvert(s));
                }
            }

            (instruction as dynamic).
                Cdtr.Nm = Obbenix.EPC21708.SepaTextConverter.SepaConvert(client.Nm);

            return instruction;
        }

        protected override void OnSetCdtrSchmeId(object CdtrSchmeId, DebtorServiceLevel serviceLevel, string senderID)
        {
            // The creditor scheme id is a person identification whose Othr entry holds senderID
            // under the proprietary scheme name "SEPA".
            pain_008_001_02_chsdd_02.PersonIdentification5 personId = new pain_008_001_02_chsdd_02.PersonIdentification5();
            (CdtrSchmeId as dynamic).Id.Item = personId;

            personId.Othr.Id = senderID;
            // Setting ItemElementName to Prtry selects which XML element the Item value is
            // serialized as.
            personId.Othr.SchmeNm.ItemElementName = pain_008_001_02_chsdd_02.ItemChoiceType1.Prtry;
            personId.Othr.SchmeNm.Item = "SEPA";
        }

        protected override void OnAddPaymentDetail(DebtorPaymentDetail paymentDetail, object transfer)
        {
            (transfer as dynamic).
                DrctDbtTx.MndtRltdInf.MndtId = Obbenix.EPC21708.SepaTextConverter.SepaConvert(paymentDetail.MndtId);
            (transfer as dynamic).
                DrctDbtTx.MndtRltdInf.DtOfSgntr = paymentDetail.DtOfSgntr;
        }

        protected override void OnSetPmtTpInf(object instruction, DebtorPayment payment)
        {
            (instruction as dynamic).
                PmtTpInf.SvcLvl.Item = "SEPA";

            // Only DebtorInstrument.B2B maps to "B2B"; every other instrument value falls through
            // to "CORE".
            if (payment.PmtTpInf.LclInstrm == DebtorInstrument.B2B)
                (instruction as dynamic).
                    PmtTpInf.LclInstrm.Item = "B2B";
            else
                (instruction as dynamic).
                    PmtTpInf.LclInstrm.Item = "CORE";

            (instruction as dynamic).
                CdtrAgt.FinInstnId.BIC = payment.CdtrAgt.BICFI;
            (instruction as dynamic).
                CdtrAgt.FinInstnId.Othr.Id = payment.CdtrAgt.Id;
        }

        /// <summary>
        /// Only the debtor agent's BIC is set here; the payment argument is not read.
        /// </summary>
        protected override void OnSetFinInstnId(object transfer, DebtorPayment payment, DebtorPaymentDetail paymentDetail)
        {
            (transfer as dynamic)
                .DbtrAgt.FinInstnId.BIC = paymentDetail.DbtrAgt.BICFI;
        }

        protected override void FillAddress(object address, IPostalAddress sourceAddress)
        {
            (address as dynamic).Ctry = Obbenix.EPC21708.SepaTextConverter.SepaConvert(sourceAddress.Ctry);

            // Same two-line fallback as the creditor address in OnCreatePaymentInstruction.
            if (sourceAddress.AdrLine.Count == 0)
            {
                (address as dynamic).AdrLine.Add(Obbenix.EPC21708.SepaTextConverter.SepaConvert(sourceAddress.StrtNm));
                (address as dynamic).AdrLine.Add(
                    Obbenix.EPC21708.SepaTextConverter.SepaConvert(sourceAddress.TwnNm) + " "
                    + Obbenix.EPC21708.SepaTextConverter.SepaConvert(sourceAddress.PstCd));
            }
            else
            {
                foreach (string s in sourceAddress.AdrLine)
                {
                    (address as dynamic).AdrLine.Add(Obbenix.EPC21708.SepaTextConverter.SepaConvert(s));
                }
            }
        }

        protected override object CreatePersonID()
        {
            return new pain_008_001_02_chsdd_02.PersonIdentification5();
        }

        /// <summary>
        /// Copies the remittance document reference as-is, without SepaConvert.
        /// </summary>
        protected override void OnSetCdtrRefInf(object rmtInfo, IDocumentInformation remittanceDocInfo)
        {
            (rmtInfo as dynamic).CdtrRefInf.Ref = remittanceDocInfo.Ref;
        }

        protected override void OnAddUstrdRemittanceInfo(object transfer, string value)
        {
            (transfer as dynamic).RmtInf.Ustrd = null;
        }
    }
}
