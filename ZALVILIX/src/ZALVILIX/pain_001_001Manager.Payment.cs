namespace ZALVILIX
{
	// ReSharper disable once InconsistentNaming
	public abstract partial class pain_001_001Manager : XmlDocumentManager
	{
		public void AddPayment(ICreditorPayment payment)
		{
			var paymentInformation = CreateListPropertyObject(Document.CstmrCdtTrfInitn.PmtInf);
			// The override may return a different instance, so the result must be reassigned.
			paymentInformation = OnCreatePaymentInstruction(paymentInformation);
			paymentInformation.PmtInfId = payment.PmtInfId;
			paymentInformation.PmtMtd = GetEnumValue(paymentInformation.PmtMtd, payment.PmtMtd);
			paymentInformation.BtchBookg = payment.BtchBookg;
			// XmlSerializer writes BtchBookg only when this flag is true.
			paymentInformation.BtchBookgSpecified = true;
			paymentInformation.ReqdExctnDt = payment.ReqdExctnDt;

			//If the specified value for Instruction Priority is anything but Normal, then initialize the InstrPrty
			//property with the specified value.
			if (payment.InstrPrty != PriorityCode.NORM1)
			{
				paymentInformation.PmtTpInf.InstrPrty = GetEnumValue(paymentInformation.PmtTpInf.InstrPrty, payment.InstrPrty);
				paymentInformation.PmtTpInf.InstrPrtySpecified = true;
			}

			FillParty(paymentInformation.Dbtr, _client, AddDebtorAddress);
			FillAccount(paymentInformation.DbtrAcct, payment.DbtrAcct);
			paymentInformation.DbtrAcct.Tp.Item = payment.Tp.ToString();
			OnFillBank(paymentInformation.DbtrAgt, payment.Bank);

			//Determine if the ServiceLevel values are the same in all PaymentTransactions:
			string paymentServiceLevelCode = null;
			ChargeBearerTypeCode? paymentMethodChargeBearer = null;
			// With no transactions both shared values stay null, so nothing is set at payment
			// level and no transaction is added.
			for (int i = 0; i < payment.CdtTrfTxInf.Count; i++)
			{
				var paymentDetail = payment.CdtTrfTxInf[i];
				if (i == 0)
				{
					paymentServiceLevelCode = paymentDetail.SvcLvl;
					paymentMethodChargeBearer = paymentDetail.ChrgBr;
				}
				else
				{
					// Once this becomes null it stays null, because null never equals a later
					// code. For example "SEPA", "URGP", "SEPA" gives null, and so does any
					// transaction without a service level.
					paymentServiceLevelCode = (paymentServiceLevelCode != paymentDetail.SvcLvl || paymentDetail.SvcLvl == null) ? null : paymentDetail.SvcLvl;
					// Same rule for the charge bearer: a mismatch or a missing value keeps it null
					// for the rest of the loop.
					paymentMethodChargeBearer = (paymentMethodChargeBearer == null || paymentDetail.ChrgBr != paymentMethodChargeBearer) ? null : paymentDetail.ChrgBr;
				}
			}

			//If ServiceLevel values are the same in all PaymentTransactions then set ServiceLevel at Payment level otherwise set ServiceLevel at PaymentTransaction level
			if (!string.IsNullOrWhiteSpace(paymentServiceLevelCode))
			{
				paymentInformation.PmtTpInf.SvcLvl.Item = paymentServiceLevelCode;
				paymentInformation.PmtTpInf.SvcLvl.ItemElementName = GetEnumValue(paymentInformation.PmtTpInf.SvcLvl.ItemElementName, ItemType.Cd);
			}

			//If ChargeBearer values are the same in all Payment transactions then set ChargeBearer at Payment level otherwise set ChargeBearer at
			//PaymentTransaction level
			if (paymentMethodChargeBearer != null)
			{
				paymentInformation.ChrgBr = GetEnumValue(paymentInformation.ChrgBr, paymentMethodChargeBearer);
				paymentInformation.ChrgBrSpecified = true;
			}

			//Add a transaction for each payment detail.
			for (int i = 0; i < payment.CdtTrfTxInf.Count; i++)
			{
				var paymentDetail = payment.CdtTrfTxInf[i];

				//If ServiceLevel values are identical, the ServiceLevel is already set at the Payment level, so clear it at the PaymentTransaction level.
				//If ServiceLevel values are not the same across all payment transactions this statement will be a no op.
				if (!string.IsNullOrWhiteSpace(paymentServiceLevelCode))
				{
					// This clears the service level on the caller's own transaction objects, so
					// they no longer hold it after this call.
					paymentDetail.SvcLvl = null;
				}

				//No need to initialize ChargeBearer property at the transaction level, if the ChargeBearer is already initialized at the Payment level.
				AddPaymentDetail(paymentInformation, paymentDetail, !paymentMethodChargeBearer.HasValue);
			}
			Document.CstmrCdtTrfInitn.PmtInf.Add(paymentInformation);
		}
	}
}
