namespace IxtaVik
{
	public enum TzPaymentOrderType
	{
		// The XML orders, pain.001 and pain.008, whose status the bank reports in pain.002 (SyncPaymentOrder: 5 and 6).
		[TzPersonRole(TzPersonRole.Creditor)]
		pmoXML_PAY = 5,
		[TzPersonRole(TzPersonRole.Debtor)]
		pmoXML_DD = 6,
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
		Pain001,
		[TzPersonRole(TzPersonRole.Debtor)]
		Pain008,
		[TzPersonRole(TzPersonRole.Creditor)]
		PayblesDTA,
		[TzPersonRole(TzPersonRole.Creditor)]
		PayblesESR,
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
		ReceivablesDebitBlancoDirect,
		[TzPersonRole(TzPersonRole.Debtor)]
		ReceivablesLSV
	}
}
