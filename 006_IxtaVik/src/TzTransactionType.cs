namespace IxtaVik
{
	public enum TzTransactionType
	{
		// As the REST models number them: a booking (payment) 2, an invoice's booking with its invoice 3.
		Payment = 2,
		PAYMENT = Payment,
		cPAYMENT = Payment,
		InvoicePayment = 3,
		cINVOICE = InvoicePayment,
		BalancedPosting,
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
		GlAccount,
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
