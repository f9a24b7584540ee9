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
		// The payment's posting on the invoice (SavePayment) and its cash discount, as the payment's readers (GetPaymentDetail, PreparePostings) take them.
		PaymentAccount = Credit,
		Debit,
		Discount,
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
		PaymentDifference = 25,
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
