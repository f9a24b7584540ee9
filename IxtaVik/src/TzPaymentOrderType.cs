namespace IxtaVik
{
	public enum TzPaymentOrderType
	{
		// The XML orders, pain.001 and pain.008, whose status the bank reports in pain.002 (SyncPaymentOrder: 5 and 6).
		[TzPersonRole(TzPersonRole.Creditor)]
		pmoXML_PAY = 5,
		// The generator's and the order record's spellings of the pain.001 order.
		PayblesESR = pmoXML_PAY,
		Pain001 = pmoXML_PAY,
		[TzPersonRole(TzPersonRole.Debtor)]
		pmoXML_DD = 6,
		ReceivablesDebitBlancoDirect = pmoXML_DD,
		Pain008 = pmoXML_DD,
		[TzPersonRole(TzPersonRole.Creditor)]
		BankWire,
		[TzPersonRole(TzPersonRole.Creditor)]
		Cash,
		[TzPersonRole(TzPersonRole.Creditor)]
		ChequeWire,
		[TzPersonRole(TzPersonRole.Debtor)]
		DirectDebitPostal,
		[TzPersonRole(TzPersonRole.Creditor)]
		DTA,
		[TzPersonRole(TzPersonRole.Creditor)]
		EZAG,
		[TzPersonRole(TzPersonRole.Creditor)]
		InternalBankWire,
		[TzPersonRole(TzPersonRole.Creditor)]
		InternalCash,
		[TzPersonRole(TzPersonRole.Debtor)]
		LSV,
		[TzPersonRole(TzPersonRole.Creditor)]
		MemberBankWire,
		[TzPersonRole(TzPersonRole.Creditor)]
		PayblesDTA,
		[TzPersonRole(TzPersonRole.Creditor)]
		PayblesESRPostal,
		[TzPersonRole(TzPersonRole.Creditor)]
		pmoAmerikan,
		[TzPersonRole(TzPersonRole.Debtor)]
		pmoEurodebit,
		[TzPersonRole(TzPersonRole.Creditor)]
		pmoEuropean,
		[TzPersonRole(TzPersonRole.Debtor)]
		pmoLSVPlus,
		[TzPersonRole(TzPersonRole.Debtor)]
		ReceivablesDebitBlanco,
		[TzPersonRole(TzPersonRole.Debtor)]
		ReceivablesLSV
	}
}
