namespace IxtaVik
{
	public enum TzPostingType
	{
		ASSIGNTOBILL,
		ASSIGNTOPAYMENT,
		CCPosting = 3,
		ClosingBalance,
		ClosingPosting,
		ContraCurrency,
		Credit,
		// The payment's posting on an invoice (SavePayment), as its readers (PreparePostings, GetPaymentDetail) take it.
		PaymentAccount = Credit,
		Debit,
		Discount,
		// The payment's cash discount posting (SavePayment), as the payment's reader (GetPaymentDetail) takes it.
		CashDiscount = Discount,
		Excise,
		ImportedPosting,
		Invoice,
		INVOICEBILL,
		InvoiceCorrection,
		INVOICEITEM,
		khType,
		OPCredit,
		OPDebit,
		OpeningBalance,
		OpeningPayment,
		OrdinaryPosting,
		Original,
		Payment,
		PaymentDifference,
		PAYMENTITEM,
		PAYMEXDIFF,
		SplitOff,
		StatisticPosition,
		unchecked_calc_cost_center,
		WriteOff,
		Write_Off = WriteOff,
		Writeoff = WriteOff
	}
}
