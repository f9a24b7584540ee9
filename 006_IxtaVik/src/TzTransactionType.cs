namespace IxtaVik
{
	public enum TzTransactionType
	{
		// The numbers the clients send: 2 a booking on G/L accounts (a new REST transaction's type), 3 an invoice's.
		GlAccount = 2,
		Invoice = 3,
		BalancedPosting = 10,
		balNextYearBefore,
		balThisYearAfter,
		balThisYearBefore,
		BankAccount,
		cINVOICE,
		closingTransaction,
		cPAYMENT,
		createInvoiceBalance,
		Credit,
		Delete,
		General,
		GeneralJournal,
		InvoicePayment,
		InvoiceWithAmountGross,
		Journal,
		No,
		None,
		normal,
		Offer,
		OPCreditCollection,
		OPDebitCollection,
		Opening,
		Payment,
		PAYMENT = Payment,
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
