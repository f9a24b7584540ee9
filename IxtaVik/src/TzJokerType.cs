namespace IxtaVik
{
	public enum TzJokerType
	{
		AccountValuationText,
		BookText_Cash,
		BookText_ESR,
		BookText_Invoices,
		BookText_Payment,
		Booktext_PrePayments,
		cCreditNote,
		ceJokerInvoice,
		ceJokerPrePayment,
		cInvoice,
		DepositOrCheck,
		Esr,
		ESR = Esr,
		ExportMandator,
		InboundPayment,
		OutboundPayment,
		Payment,
		PaymentPayble_DTA,
		PaymentPayble_EZAG,
		PaymentPayble_Pain001,
		PaymentReceivable_DebitBlancoDirect,
		PaymentReceivable_LSV,
		PaymentRun
	}
}
