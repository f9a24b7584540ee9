namespace IxtaVik
{
	public enum TzPaymentTransactionType
	{
		Advance,
		All,
		bank,
		BankCashIn,
		BankCashOut,
		cash,
		CashIn,
		CashOut,
		Clearing,
		ClearingPosting,
		DebtorPaymentRun,
		DepositOrCheck,
		DirectPayment,
		esr,
		EsrPay,
		Exchange,
		Inbound,
		Incoming,
		None,
		Payment,
		PaymentOrder,
		PaymentRun,
		// The outgoing payment of a payment run, as PreparePayment takes it (with the run's bank account and value date).
		PostingOut = PaymentRun,
		PostingIn,
		Purchase,
		// A payment of one party's invoices (a manual payment, as the payments' list takes it) and
		// one of several parties' (a collective one), as the payments' import takes them.
		Standard = CashIn,
		Sales = CashIn,
		Multiple = CashOut,
		Collective = CashOut
	}
}
