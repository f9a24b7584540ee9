namespace IxtaVik
{
	public enum TzTransactionType
	{
		// The numbers the clients send: 2 a booking on G/L accounts (a new REST transaction's type), 3 an invoice
		// with its header (a REST invoice's, which the import books with its invoice), 4 a payment (the booking
		// texts' types 3 and 4); cINVOICE and cPAYMENT are OnInvoice's constants for them.
		GlAccount = 2,
		InvoicePayment = 3,
		cINVOICE = InvoicePayment,
		Payment = 4,
		PAYMENT = Payment,
		cPAYMENT = Payment,
		BalancedPosting = 10,
		balNextYearBefore,
		balThisYearAfter,
		balThisYearBefore,
		BankAccount,
		closingTransaction,
		createInvoiceBalance,
		Credit,
		Delete,
		General,
		GeneralJournal,
		Invoice,
		InvoiceWithAmountGross,
		Journal,
		No,
		None,
		normal,
		Offer,
		OPCreditCollection,
		OPDebitCollection,
		Opening,
		Salary,
		SOLVED_INVOICE,
		Standard,
		Statement,
		ttEinFak,
		ttMassBlock,
		UnclosedTransaction,
		Undefined,
		Unknown,
		Warehouse
	}
}
