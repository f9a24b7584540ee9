/*
 * Builds a pain_008_001_02_ch_01.Document by overriding hooks that pain_008_001Manager calls,
 * filling the document's objects with data from IParty, DebtorPayment and DebtorPaymentDetail.
 * Most members are reached through dynamic, so a missing member fails only at run time with a
 * binder exception. Most text passes through SepaTextConverter.SepaConvert first, but BIC values,
 * the signature date and the group-header organisation id are copied unchanged.
 */
using Obbenix.EPC21708;

namespace ZALVILIX
{
    public class pain_008_001_02_ch_01Manager : pain_008_001Manager
    {
		/// <summary>
		/// Starts from a new, empty document for this client.
		/// </summary>
		public pain_008_001_02_ch_01Manager(
			ZALVILIX.IParty client) : base(client, new pain_008_001_02_ch_01.Document())
        {

		}

		/// <summary>
		/// Wraps a document that has already been built.
		/// </summary>
		public pain_008_001_02_ch_01Manager(
			ZALVILIX.pain_008_001_02_ch_01.Document document) : base(document)
		{

		}



		protected override bool SetCurrency
		{
			get { return false; }
		}

		protected override void OnSetHeader(ZALVILIX.IParty client)
		{
            base.OnSetHeader(client);

        }

		/// <summary>
		/// The as cast yields null if the base holds another document type, and OnSetSenderId would
		/// then throw NullReferenceException.
		/// </summary>
		private ZALVILIX.pain_008_001_02_ch_01.Document Document
		{
			get
			{
				return base.Document as ZALVILIX.pain_008_001_02_ch_01.Document;
			}
		}

		protected override void OnSetFinInstID(object FinInstnId, ZALVILIX.DebtorPayment payment)
		{
            ((dynamic)FinInstnId).ClrSysMmbId.MmbId = payment.CdtrAgt.BC;
        }

		/// <summary>
		/// If transfer is not a DirectDebitTransactionInformation9CH, the as cast gives null and
		/// the assignment throws NullReferenceException.
		/// </summary>
		protected override void OnAddPaymentDetail(ZALVILIX.DebtorPaymentDetail paymentDetail, object transfer)
		{
			(transfer as ZALVILIX.pain_008_001_02_ch_01.DirectDebitTransactionInformation9CH).DrctDbtTx.MndtRltdInf.MndtId = SepaTextConverter.SepaConvert(paymentDetail.MndtId);
			(transfer as ZALVILIX.pain_008_001_02_ch_01.DirectDebitTransactionInformation9CH).DrctDbtTx.MndtRltdInf.DtOfSgntr = paymentDetail.DtOfSgntr;
        }

        protected override void OnSetFinInstnId(object transfer, ZALVILIX.DebtorPayment payment, ZALVILIX.DebtorPaymentDetail paymentDetail)
        {
			((dynamic)transfer).DbtrAgt.FinInstnId.BIC = paymentDetail.DbtrAgt.BICFI;
        }

        protected override object CreatePersonID()
		{
			return new pain_008_001_02_ch_01.PersonIdentification5CH();
		}

		/// <summary>
		/// The payment gets the converted id, and the group header gets the raw id through
		/// OnSetSenderId.
		/// </summary>
		protected override void SetSenderId(object payment, string senderId)
		{
			((dynamic)payment).CdtrSchmeId.Id.PrvtId.Othr.Id = SepaTextConverter.SepaConvert(senderId);
			OnSetSenderId(senderId);
		}

		protected override void OnSetSenderId(string senderId)
        {
            base.OnSetSenderId(senderId);
			// Each call replaces any OrgId already present.
			Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.Id.OrgId = new ZALVILIX.pain_008_001_02_ch_01.OrganisationIdentification4CH2()
			{
				Othr = new ZALVILIX.pain_008_001_02_ch_01.GenericOrganisationIdentification1() { Id = senderId }
			};
        }

        protected override void OnSetCdtrSchmeId(object CdtrSchmeId, DebtorServiceLevel serviceLevel, string senderID)
        {
            ((dynamic)CdtrSchmeId).Id.PrvtId.Othr.Id = SepaTextConverter.SepaConvert(senderID);
        }

        protected override void OnSetPmtTpInf(object instruction, ZALVILIX.DebtorPayment payment)
		{
			((dynamic)instruction).CdtrAgt.FinInstnId.BIC = payment.CdtrAgt.BICFI;
		}

		protected override object OnCreatePaymentInstruction(object instruction, ZALVILIX.IParty client)
		{
			((dynamic)instruction).Cdtr.Nm = SepaTextConverter.SepaConvert(client.Nm);
			((dynamic)instruction).Cdtr.PstlAdr.Ctry = SepaTextConverter.SepaConvert(client.PstlAdr.Ctry);
			// With no address lines, two lines are built, for example street "Main 1", town "Bern"
			// and postal code "3000" become "Main 1" and "Bern 3000" before conversion. Lines are
			// appended to whatever AdrLine already holds.
			if (client.PstlAdr.AdrLine.Count == 0)
			{
				((dynamic)instruction).Cdtr.PstlAdr.AdrLine.Add(SepaTextConverter.SepaConvert(client.PstlAdr.StrtNm));
				((dynamic)instruction).Cdtr.PstlAdr.AdrLine.Add(SepaTextConverter.SepaConvert(client.PstlAdr.TwnNm) + " " + SepaTextConverter.SepaConvert(client.PstlAdr.PstCd));
			}
			else
			{
				foreach (string adrLine in client.PstlAdr.AdrLine)
				{
					((dynamic)instruction).Cdtr.PstlAdr.AdrLine.Add(SepaTextConverter.SepaConvert(adrLine));
				}
			}
			return instruction;
		}

		/// <summary>
		/// Uses the same two-line fallback as OnCreatePaymentInstruction, but sets no name.
		/// </summary>
		protected override void FillAddress(object address, ZALVILIX.IPostalAddress sourceAddress)
		{
			((dynamic)address).Ctry = SepaTextConverter.SepaConvert(sourceAddress.Ctry);
			if (sourceAddress.AdrLine.Count == 0)
			{
				((dynamic)address).AdrLine.Add(SepaTextConverter.SepaConvert(sourceAddress.StrtNm));
				((dynamic)address).AdrLine.Add(SepaTextConverter.SepaConvert(sourceAddress.TwnNm) + " " + SepaTextConverter.SepaConvert(sourceAddress.PstCd));
			}
			else
			{
				foreach (string adrLine in sourceAddress.AdrLine)
				{
					((dynamic)address).AdrLine.Add(SepaTextConverter.SepaConvert(adrLine));
				}
			}
		}

		/// <summary>
		/// Returns a bare object that the base manager then fills.
		/// </summary>
		protected override object CreateAccountID()
		{
			return new pain_008_001_02_ch_01.GenericAccountIdentification1CH();
		}

	}
}
