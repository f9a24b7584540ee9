using System;
using System.Collections;
using Obbenix.EPC21708;

namespace ZALVILIX
{
	/// <summary>
	/// Writes a pain.008 direct debit initiation from DebtorPayment blocks. The schema variants
	/// override the hooks where their documents differ; all members are reached through dynamic.
	/// </summary>
	public abstract class pain_008_001Manager : XmlDocumentManager
	{
		private IParty _client;
		private string _softwareName;
		private string _softwareVersion;

		/// <summary>
		/// Creates the manager for a new document; the client is the creditor and initiating party.
		/// </summary>
		public pain_008_001Manager(IParty client, object document)
			: base(document)
		{
			_client = client;
			this.Document.CstmrDrctDbtInitn.GrpHdr.MsgId = GetMessageID();
			this.Document.CstmrDrctDbtInitn.GrpHdr.CreDtTm = DateTime.Now;
			this.Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.Nm = SepaTextConverter.SepaConvert(client.Nm);
			OnSetHeader(client);
		}

		/// <summary>
		/// Creates the manager for an existing document; no header field is set.
		/// </summary>
		public pain_008_001Manager(object document)
			: base(document)
		{
			_client = new Party();
		}

		public IParty Client
		{
			get { return _client; }
		}

		public string MessageID
		{
			get { return this.Document.CstmrDrctDbtInitn.GrpHdr.MsgId; }
			set { this.Document.CstmrDrctDbtInitn.GrpHdr.MsgId = value; }
		}

		public string SoftwareName
		{
			get { return SepaTextConverter.SepaConvert(_softwareName); }
			set
			{
				_softwareName = value;
				OnSetHeader(_client);
			}
		}

		public string SoftwareVersion
		{
			get { return _softwareVersion; }
			set
			{
				_softwareVersion = value;
				OnSetHeader(_client);
			}
		}

		/// <summary>
		/// False leaves the currency attribute of the instructed amounts unset.
		/// </summary>
		protected virtual bool SetCurrency
		{
			get { return true; }
		}

		protected abstract object CreatePersonID();

		protected virtual object CreateAccountID()
		{
			return new pain_008_001_02.GenericAccountIdentification1();
		}

		protected virtual void OnSetHeader(IParty client)
		{
			this.Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.CtctDtls.Nm = SoftwareName;
			this.Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.CtctDtls.Othr = SepaTextConverter.SepaConvert(SoftwareVersion);
		}

		/// <summary>
		/// Adds one payment block with all its debits and updates the counts and control sums of
		/// the block and of the group header.
		/// </summary>
		public void AddPayment(DebtorPayment payment)
		{
			dynamic instruction = CreateListPropertyObject(this.Document.CstmrDrctDbtInitn.PmtInf);
			instruction = OnCreatePaymentInstruction(instruction, _client);
			instruction.PmtInfId = payment.PmtInfId;
			instruction.ReqdColltnDt = payment.ReqdColltnDt;
			OnSetPmtTpInf(instruction, payment);
			OnSetFinInstID(instruction.CdtrAgt.FinInstnId, payment);
			FillAccount(instruction.CdtrAcct, payment.CdtrAcct);
			SetSenderId(instruction, payment.SenderId);
			OnSetCdtrSchmeId(instruction.CdtrSchmeId, payment.PmtTpInf.SvcLvl, payment.SenderId);

			decimal sum = 0;
			foreach (DebtorPaymentDetail paymentDetail in payment.DrctDbtTxInf)
			{
				AddPaymentDetail(instruction, payment, paymentDetail);
				sum += paymentDetail.Amount;
			}
			instruction.NbOfTxs = payment.DrctDbtTxInf.Count.ToString();
			instruction.CtrlSum = sum;
			instruction.CtrlSumSpecified = true;
			this.Document.CstmrDrctDbtInitn.PmtInf.Add(instruction);

			int count;
			int.TryParse(this.Document.CstmrDrctDbtInitn.GrpHdr.NbOfTxs, out count);
			this.Document.CstmrDrctDbtInitn.GrpHdr.NbOfTxs = (count + payment.DrctDbtTxInf.Count).ToString();
			this.Document.CstmrDrctDbtInitn.GrpHdr.CtrlSum += sum;
			this.Document.CstmrDrctDbtInitn.GrpHdr.CtrlSumSpecified = true;
		}

		private void AddPaymentDetail(dynamic instruction, DebtorPayment payment, DebtorPaymentDetail paymentDetail)
		{
			dynamic transfer = CreateListPropertyObject(instruction.DrctDbtTxInf);
			transfer.PmtId.InstrId = paymentDetail.InstrId;
			transfer.PmtId.EndToEndId = paymentDetail.EndToEndId;
			transfer.InstdAmt.Value = paymentDetail.Amount;
			if (SetCurrency)
				transfer.InstdAmt.Ccy = paymentDetail.CurrencyCode;
			OnAddPaymentDetail(paymentDetail, transfer);
			OnSetFinInstnId(transfer, payment, paymentDetail);
			transfer.Dbtr.Nm = SepaTextConverter.SepaConvert(paymentDetail.Dbtr.Nm);
			FillAddress(transfer.Dbtr.PstlAdr, paymentDetail.Dbtr.PstlAdr);
			FillAccount(transfer.DbtrAcct, paymentDetail.DbtrAcct);

			// Structured references first: a format may drop the free text when one is set.
			foreach (IStandartRemittanceInformation rmtInf in paymentDetail.RmtInf.Strd)
			{
				foreach (IDocumentInformation docInf in rmtInf.RfrdDocInf)
				{
					// Strd is a list in most formats and a single object in others.
					dynamic strd = transfer.RmtInf.Strd;
					if (strd is IList)
					{
						dynamic item = CreateListPropertyObject(strd);
						strd.Add(item);
						strd = item;
					}
					OnSetCdtrRefInf(strd, docInf);
				}
			}
			foreach (string line in paymentDetail.RmtInf.Ustrd)
				OnAddUstrdRemittanceInfo(transfer, line);

			instruction.DrctDbtTxInf.Add(transfer);
		}

		private void FillAccount(dynamic account, IAccount sourceAccount)
		{
			if (!string.IsNullOrEmpty(sourceAccount.IBAN))
				account.Id.Item = sourceAccount.IBAN;
			else
			{
				dynamic id = CreateAccountID();
				id.Id = sourceAccount.Id;
				account.Id.Item = id;
			}
		}

		/// <summary>
		/// Fills the creditor from the client; the result replaces the new payment block.
		/// </summary>
		protected virtual object OnCreatePaymentInstruction(object instruction, IParty client)
		{
			((dynamic)instruction).Cdtr.Nm = SepaTextConverter.SepaConvert(client.Nm);
			FillAddress(((dynamic)instruction).Cdtr.PstlAdr, client.PstlAdr);
			return instruction;
		}

		/// <summary>
		/// Service level and local instrument as proprietary codes.
		/// </summary>
		protected virtual void OnSetPmtTpInf(object instruction, DebtorPayment payment)
		{
			dynamic paymentType = ((dynamic)instruction).PmtTpInf;
			paymentType.SvcLvl.Item = GetXmlName(payment.PmtTpInf.SvcLvl);
			paymentType.SvcLvl.ItemElementName = GetEnumValue(paymentType.SvcLvl.ItemElementName, ItemType.Prtry);
			paymentType.LclInstrm.Item = GetXmlName(payment.PmtTpInf.LclInstrm);
			paymentType.LclInstrm.ItemElementName = GetEnumValue(paymentType.LclInstrm.ItemElementName, ItemType.Prtry);
		}

		/// <summary>
		/// The creditor agent: BIC, clearing member id and other id as far as given.
		/// </summary>
		protected virtual void OnSetFinInstID(object FinInstnId, DebtorPayment payment)
		{
			((dynamic)FinInstnId).BIC = payment.CdtrAgt.BICFI;
			((dynamic)FinInstnId).ClrSysMmbId.MmbId = payment.CdtrAgt.BC;
			((dynamic)FinInstnId).Othr.Id = payment.CdtrAgt.Id;
		}

		/// <summary>
		/// The debtor agent: BIC and clearing member id as far as given.
		/// </summary>
		protected virtual void OnSetFinInstnId(object transfer, DebtorPayment payment, DebtorPaymentDetail paymentDetail)
		{
			((dynamic)transfer).DbtrAgt.FinInstnId.BIC = paymentDetail.DbtrAgt.BICFI;
			((dynamic)transfer).DbtrAgt.FinInstnId.ClrSysMmbId.MmbId = paymentDetail.DbtrAgt.BC;
		}

		protected virtual void OnAddPaymentDetail(DebtorPaymentDetail paymentDetail, object transfer)
		{
			((dynamic)transfer).DrctDbtTx.MndtRltdInf.MndtId = SepaTextConverter.SepaConvert(paymentDetail.MndtId);
			((dynamic)transfer).DrctDbtTx.MndtRltdInf.DtOfSgntr = paymentDetail.DtOfSgntr;
		}

		protected virtual void SetSenderId(object payment, string senderId)
		{
			OnSetSenderId(senderId);
		}

		/// <summary>
		/// Hook for the formats that name the sender in the initiating party's id.
		/// </summary>
		protected virtual void OnSetSenderId(string senderId)
		{
		}

		/// <summary>
		/// The creditor scheme id as private identification holding the sender id.
		/// </summary>
		protected virtual void OnSetCdtrSchmeId(object CdtrSchmeId, DebtorServiceLevel serviceLevel, string senderID)
		{
			dynamic id = CreatePersonID();
			id.Othr.Id = SepaTextConverter.SepaConvert(senderID);
			((dynamic)CdtrSchmeId).Id.Item = id;
		}

		protected virtual void OnSetCdtrRefInf(object rmtInfo, IDocumentInformation remittanceDocInfo)
		{
			((dynamic)rmtInfo).CdtrRefInf.Ref = remittanceDocInfo.Ref;
		}

		protected virtual void OnAddUstrdRemittanceInfo(object transfer, string value)
		{
			((dynamic)transfer).RmtInf.Ustrd.Add(SepaTextConverter.SepaConvert(value));
		}

		protected virtual void FillAddress(object address, IPostalAddress sourceAddress)
		{
			dynamic target = address;
			target.StrtNm = SepaTextConverter.SepaConvert(sourceAddress.StrtNm);
			target.BldgNb = SepaTextConverter.SepaConvert(sourceAddress.BldgNb);
			target.PstCd = SepaTextConverter.SepaConvert(sourceAddress.PstCd);
			target.TwnNm = SepaTextConverter.SepaConvert(sourceAddress.TwnNm);
			target.Ctry = SepaTextConverter.SepaConvert(sourceAddress.Ctry);
			foreach (string adrLine in sourceAddress.AdrLine)
				target.AdrLine.Add(SepaTextConverter.SepaConvert(adrLine));
		}
	}
}
