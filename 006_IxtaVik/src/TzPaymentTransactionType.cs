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
		PostingIn,
		PostingOut,
		Purchase,
		// A payment of one party's invoices (a manual payment, as the payments' list takes it) and
		// one of several parties' (a collective one), as the payments' import takes them.
		Standard = CashIn,
		Sales = CashIn,
		Multiple = CashOut,
		Collective = CashOut
	}
}
