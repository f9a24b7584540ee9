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
		// A payment run's payment of several parties' invoices (SavePayment; PreparePayment's outgoing one, with the
		// run's bank account and value date): the collective payment with its run that the payments' import takes.
		PaymentRun = CashOut,
		PostingOut = CashOut,
		Clearing,
		ClearingPosting,
		// The debtors' payment-run report's type: a run is stored as PaymentRun, of either role.
		DebtorPaymentRun = PaymentRun,
		DepositOrCheck = ClearingPosting + 2,
		DirectPayment,
		esr,
		EsrPay,
		Exchange,
		Inbound,
		Incoming,
		None,
		Payment,
		PaymentOrder,
		Purchase,
		// A payment of one party's invoices (a manual payment, as the payments' list takes it) and
		// one of several parties' (a collective one), as the payments' import takes them.
		Standard = CashIn,
		Sales = CashIn,
		Multiple = CashOut,
		Collective = CashOut,
		// An incoming payment to a bank account (SavePayment; PreparePayment's incoming one, as a bank's
		// camt.054 is booked): the import's CashIn payment.
		PostingIn = CashIn
	}
}
