namespace IxtaVik
{
	[TzSetupTable(TzTable.Posting, true)]
	public enum TzPostingFrnFilter
	{
		accCode,
		accName,
		AccountAccountPlanID,
		AccountBookEntry,
		AccountCaption,
		// The code of the posting's account.
		[TzReference("AccountCode", TzPostingFilter.AccountFID, TzAccountFilter.Code)]
		AccountCode,
		AccFrnFilter = AccountCode,
		// The party statements' account code.
		POSTINGCODE = AccountCode,
		AccountCurrency,
		AccountCurrencyPrecision,
		AccountDesc,
		AccountDescr,
		// The posting's account and VAT code, its account's name and its transaction's fiscal year (the VAT control report).
		[TzReference("AccountFID", TzPostingFilter.PostingID, TzPostingFilter.AccountFID)]
		AccountFID,
		accountFID = AccountFID,
		AccountID,
		AccountIndexList,
		AccountKey,
		AccountList,
		[TzReference("AccountName", TzPostingFilter.AccountFID, TzAccountFilter.Name)]
		AccountName,
		AccountNo,
		AccountNum,
		AccountPersonFID,
		[TzField("AccountPersonRoleFID", TzFieldType.Integer1m)]
		AccountPersonRoleFID,
		AccountShortName,
		// The type of the posting's account (the reversal of the year's balance sheet postings: 1 and 2).
		[TzReference("accountTo", TzPostingFilter.AccountFID, TzAccountFilter.AccTypeFID)]
		accountTo,
		// The person role of the posting's invoice (the party statements compare it with debtor or creditor).
		[TzReference("ACCOUNTTYPE", TzPostingFrnFilter.InvoiceID, TzInvoiceFilter.PersonRoleFID)]
		ACCOUNTTYPE,
		AccountTypeFID,
		AccountTypeName,
		accPeriodFID,
		AcctBgColor,
		AcctName,
		AcctNo,
		// The schema's account types hold no balance or active flag: no type is a balance type, every
		// type is active.
		[TzField("AccTypeBalance", TzFieldType.False)]
		AccTypeBalance,
		[TzField("AccTypeIsActive", TzFieldType.True)]
		AccTypeIsActive,
		AdvisorFID,
		AltAccList,
		Amount,
		Amount_C,
		BankAccount,
		BankAccountIsError,
		BankDetails,
		BILLADJUSTEDBYPAYER,
		BuildSpecName,
		BuildSpecNo,
		[TzField("CalculatedCustomPostingDate", TzFieldType.Date)]
		CalculatedCustomPostingDate,
		changeDate,
		changerFiscalID,
		changerPersRelID,
		chargeBackFID,
		CheckNo,
		CheckRow,
		[TzReference("ClientFID", TzPostingFilter.TransactionFID, TzTransactionFrnFilter.ClientFID), TzJoin(TzClientFilter.ID)]
		ClientFID,
		clientFID = ClientFID,
		// The client of the postings a client's export takes.
		SourceID = ClientFID,
		ClientID = ClientFID,
		// The invoice calculator selects a client's postings by this name.
		CompanyID = ClientFID,
		ClientNum,
		ClientOTRNumberingFID,
		ClientReferenceName,
		connNumber2,
		ContraAccountID,
		// The code of the posting's contra account, as the account statement lists it.
		[TzReference("contraAccountCode", TzPostingFilter.ContraAccountFID, TzAccountFilter.Code)]
		ContraAccountNum,
		// The same code as the posting data view (TzPostingDataView) names it.
		[TzReference("contraAccount", TzPostingFilter.ContraAccountFID, TzAccountFilter.Code)]
		ContraAccount,
		POSTINGCONTRACODE = ContraAccount,
		ContraAccountShortName,
		CONTRADESCRIPTION,
		ContraValCurrCode,
		ContraValCurrSign,
		costCenterFID,
		CostCenterID,
		CostCenterName,
		CostCentreFID,
		CostFrnFID,
		CostFrnName,
		CostFrnNo,
		CounterAccountCode,
		CounterAccountName,
		CounterAccountName2,
		// When the posting's transaction was added (the similar texts, newest first).
		[TzReference("Created", TzPostingFilter.TransactionFID, TzTransactionFilter.DateOfAddition)]
		Created,
		CreationDate,
		creationDate = CreationDate,
		creatorFiscalID,
		creatorPersRelID,
		CreditPaymentCaption,
		CurrCode,
		// The currency code of the posting's account.
		[TzReference("CurrencyCode", TzPostingFilter.AccountFID, TzAccountFrnFilter.CurrencyCode)]
		CurrencyCode,
		currencyCode = CurrencyCode,
		CurrFrnFilter = CurrencyCode,
		Currency = CurrencyCode,
		CurrencyDescr,
		// The currency of the posting's account.
		[TzReference("CurrencyFID", TzPostingFilter.AccountFID, TzAccountFilter.CurrencyFID)]
		CurrencyFID,
		currencyFID = CurrencyFID,
		CurrencyID,
		CurrencyName,
		currencyRate,
		CurrencyUnit,
		CurrSign,
		CustomerName,
		CustomerType,
		CustomPostingDate,
		[TzField("DASH", TzFieldType.String)]
		DASH,
		DCAmount,
		DCCurrencyCode,
		DCVatAmount,
		DebitCreditFID,
		DebitPaymentCaption,
		Department,
		Description,
		DESCRIPTION = Description,
		[TzField("DirectDebit", TzFieldType.False)]
		DirectDebit,
		DocCurrencyDescr,
		DocCurrencyID,
		DocCurrencyName,
		[TzReference("DocDate", TzPostingFilter.TransactionFID, TzTransactionFilter.DocDate)]
		DocDate,
		DOCDATE = DocDate,
		DocRegDate = DocDate,
		DocumentDate = DocDate,
		// The posting's date (the cost-centre reports' period), its transaction's.
		Date = DocDate,
		// A cost centre's postings (GetCCPostings) are ordered by it.
		PostingDate = DocDate,
		DocEntryID,
		DocID,
		[TzReference("docNum", TzPostingFilter.TransactionFID, TzTransactionFilter.DocNum)]
		DocNum,
		DocNumber,
		DocnumPrefixSort,
		DocOpenAreaName,
		DocRelType,
		DocText,
		DocTypeName,
		[TzField("DTP_TransactionType", TzFieldType.Integer0)]
		DTP_TransactionType,
		EffectCount,
		EmployeeFName,
		Empty,
		[TzField("enumAccountToForeign", TzFieldType.String)]
		enumAccountToForeign,
		[TzField("enumDocPrmKey", TzFieldType.String)]
		enumDocPrmKey,
		[TzField("enumHasForeign", TzFieldType.False)]
		enumHasForeign,
		[TzField("enumPersonRole", TzFieldType.Integer0)]
		enumPersonRole,
		[TzField("enumPostingAccount", TzFieldType.String)]
		enumPostingAccount,
		[TzField("enumVATCode", TzFieldType.String)]
		enumVATCode,
		ESRIsLink,
		ESRTechnicalMethod,
		ExchangeRate,
		ExternalDocState,
		FcAbbreviation,
		FcAmount,
		FcAmt_C,
		[TzField("FID_InvoiceNum", TzFieldType.Integer0)]
		FID_InvoiceNum,
		[TzField("FID_VendorName", TzFieldType.String)]
		FID_VendorName,
		[TzField("FID_VendorNumber", TzFieldType.Integer0)]
		FID_VendorNumber,
		[TzField("FID_VendorShortName", TzFieldType.String)]
		FID_VendorShortName,
		FiscalPeriodIndex,
		// The fiscal year, the date and the simulation flag of the posting's transaction.
		[TzReference("FiscalYearFID", TzPostingFilter.TransactionFID, TzTransactionFilter.FiscalYearFID), TzJoin(TzFiscalYearFilter.ID)]
		FiscalYearFID,
		FiscalYear_FID = FiscalYearFID,
		fiscalYearFId = FiscalYearFID,
		FiscalYear = FiscalYearFID,
		FiscalYearID = FiscalYearFID,
		Fkey_FiscalYear = FiscalYearFID,
		fl_transactionDate,
		FreeInvoiceNum,
		FreePartyNum,
		[TzField("FromPerson", TzFieldType.False)]
		FromPerson,
		FULLYAUTHORIZED,
		[TzReference("FYIDFY", TzPostingFilter.TransactionFID, TzTransactionFilter.FiscalYearFID)]
		FYIDFY,
		HasExchangeRate,
		// No posting is split (the schema keeps no splits of a posting).
		[TzField("HasSplits", TzFieldType.False)]
		HasSplits,
		// No posting of a cost centre's list (GetCCPostings) is one.
		[TzField("IboFlag", TzFieldType.False)]
		IboFlag,
		Index,
		inflowApportionment,
		[TzField("InvoiceAmount", TzFieldType.Decimal0)]
		InvoiceAmount,
		[TzField("InvoiceAmountFC", TzFieldType.Decimal0)]
		InvoiceAmountFC,
		[TzField("InvoiceAmountLC", TzFieldType.Decimal0)]
		InvoiceAmountLC,
		// No posting is an invoice clearing of its own (the schema keeps no such flag).
		[TzField("INVOICECLEARING", TzFieldType.False)]
		INVOICECLEARING,
		InvoiceCurrencyCode,
		// The currency of the posting's invoice.
		[TzReference("InvoiceCurrencyFID", TzPostingFrnFilter.InvoiceID, TzInvoiceFilter.CurrencyFID)]
		InvoiceCurrencyFID,
		INVOICECURRENCYFID = InvoiceCurrencyFID,
		InvoiceCurrencyID,
		InvoiceCurrencyUnit,
		InvoiceCustomBalance,
		InvoiceCustomBalanceNoValuation,
		[TzField("InvoiceDate", TzFieldType.Date)]
		InvoiceDate,
		INVOICEDATE = InvoiceDate,
		invoiceDate = InvoiceDate,
		[TzField("InvoiceDebitCredit", TzFieldType.Integer0)]
		InvoiceDebitCredit,
		InvoiceDueDate,
		InvoiceExchangeRate,
		InvoiceFID,
		invoiceFID = InvoiceFID,
		// The posting's invoice: the one it is on (a payment's), else the invoice its transaction books.
		[TzReference("InvoiceID", "IsNull(<?>, (SELECT TOP 1 i.[InvoiceID] FROM [Invoice] i WHERE i.[InvoiceID] = <@>.[TransactionFID]))", TzPostingFilter.InvoiceFID, TzInvoiceFilter.InvoiceID)]
		InvoiceID,
		InvoiceIsCreditNote,
		// Whether the posting is its invoice's party posting (on the account of the invoice's pay method).
		[TzReference("INVOICELINKED", "CAST(CASE WHEN <?> = <@>.[AccountFID] THEN 1 ELSE 0 END AS bit)", TzPostingFrnFilter.InvoiceID, TzInvoiceFilter.accountFID)]
		INVOICELINKED,
		INVOICENO,
		InvoiceNum,
		InvoiceNumber,
		invoiceNumber = InvoiceNumber,
		InvoicePeriodBalance,
		InvoicePeriodBalanceNoValuation,
		invoicePersonRoleFID,
		InvoicePersonRoleID,
		InvoicePostingsVatAmount,
		InvoicePostingsVATCode,
		InvoicePostingsVatFcAmount,
		InvoicePostingsVatPercent,
		InvoicePostingsVatQuote,
		[TzField("InvoicePostingTypeFID", TzFieldType.Integer1m)]
		InvoicePostingTypeFID,
		InvoiceReference,
		InvoiceText,
		invoiceTransaction,
		[TzField("InvoiceVATCode", TzFieldType.Integer0)]
		InvoiceVATCode,
		invPeriodFID,
		ISACCOUNTDEBIT,
		IsAddressAlias,
		IsBalanceRow,
		ISBILLADJUSTEDBYPAYER,
		IsBILTransaction,
		IsCancelled,
		isCarryForward,
		IsDebit,
		IsDebitTransaction,
		[TzReference("IsDeleted", TzPostingFilter.TransactionFID, TzTransactionFilter.IsDeleted)]
		IsDeleted,
		// The invoice calculator leaves out the postings of a replaced (deleted) booking by this name.
		Versioned = IsDeleted,
		[TzField("isExportCostCtr", TzFieldType.False)]
		isExportCostCtr,
		IsExportPst,
		// The postings GetPartyInvoices leaves out of an invoice's: a flag no posting has.
		[TzField("IsForeign", TzFieldType.False)]
		IsForeign,
		IsKeyPosting,
		IsMoneyAmount,
		// No posting opens a year (the years open with the accounts' starting and carried-forward balances).
		[TzField("IsOpening", TzFieldType.False)]
		IsOpening,
		IsPayment,
		IsPosted,
		[TzReference("IsRegistered", TzPostingFilter.TransactionFID, TzTransactionFilter.isPosted)]
		IsRegistered,
		[TzReference("IsSimulation", TzPostingFilter.TransactionFID, TzTransactionFilter.IsSimulation)]
		IsSimulation,
		// A posting's state: transferred (TzPostingState.Transfered, 0) when its booking is no simulation.
		PostingStateID = IsSimulation,
		IsSystem,
		IsTaxStatementPosting,
		IsTotalPosting,
		// The balances take the postings whose IsVisible is false: those not hidden (the posting's IsInvisible).
		[TzReference("IsVisible", TzPostingFilter.PostingID, TzPostingFilter.IsInvisible)]
		IsVisible,
		ITCAccount,
		ITCPosting,
		ITEmPst,
		ITMsPst,
		ITPhPst,
		ITUrPst,
		KCAmount,
		KCVatAmount,
		KeyPostingLink,
		Language,
		lCustomerTypeImg,
		LinkAgainstInvoice,
		LinkPosting,
		LogDate,
		logicalDateDescr,
		[TzField("M_InvoiceCurrency", TzFieldType.String)]
		M_InvoiceCurrency,
		MainAccountCode,
		MainAccountName,
		MainAccountName2,
		MainGroupUnit,
		None,
		NoTaxCode,
		[TzField("Num_PreviousPostingSort", TzFieldType.Integer0)]
		Num_PreviousPostingSort,
		OpenCredit,
		OpenDebit,
		Opening,
		OperType,
		oppCostCenterFID,
		orderInvoiceDate,
		outflowApportionment,
		PaidFlag,
		// The party of the posting's invoice.
		[TzReference("PartyFID", TzPostingFrnFilter.InvoiceID, TzInvoiceFilter.PartyFID)]
		PartyFID,
		PARTYFID = PartyFID,
		PartyID,
		PartyKey,
		PartyName,
		// The pay method of the posting's invoice and its payment type, by which a direct debit's postings are combined (CombinePayments).
		[TzReference("payMethodFID", TzPostingFilter.InvoiceFID, TzInvoiceFilter.PayMethodFID)]
		PayMethodFID,
		[TzReference("payTypeFID", TzPostingFilter.InvoiceFID, TzInvoiceFrnFilter.payTypeFID)]
		PayTypeFID,
		PartyNum,
		PartyShortName,
		PaymentCurrencyID,
		PaymentDate,
		paymentDate = PaymentDate,
		PaymentDays,
		paymentFID,
		PaymentGLAccountID,
		PaymentID,
		PaymentIsConfirmed,
		[TzField("PaymentKindFID", TzFieldType.Integer1m)]
		PaymentKindFID,
		paymentNumber,
		[TzField("PaymentOrderDetailID", TzFieldType.String)]
		PaymentOrderDetailID,
		[TzField("PaymentOrderTransactionID", TzFieldType.String)]
		PaymentOrderTransactionID,
		PaymentTerms,
		PaymentText,
		[TzField("PaymentTransactionType", TzFieldType.Integer0)]
		PaymentTransactionType,
		PaymentTransactionTypeID,
		PayslipCode,
		PersonFID,
		PersonName,
		PersonNo,
		PersonNotDistinct,
		PersonRole,
		// The person role of the posting's invoice (a payment's posting is on the invoice it pays).
		[TzField("PersonRoleFID", TzFieldType.Integer1m)]
		[TzReference("PersonRoleFID", TzPostingFilter.InvoiceFID, TzInvoiceFilter.PersonRoleFID)]
		PersonRoleFID,
		PersonRoleID,
		PosPartyFID,
		PosPartyNum,
		PostingBankAccount,
		POSTINGCONTRANO,
		PostingDiscountExpired,
		PostingDiscountForeignAmount,
		PostingDiscountMoneyAmount,
		PostingIndex,
		PostingMemberPartnerNumber,
		PostingNumber,
		PostingPartialPayment,
		PostingPartner,
		PostingRelType,
		PostingType,
		PostingTypeDescr,
		PostingTypeFID,
		postingTypeFID = PostingTypeFID,
		PostingTypeID,
		PostingTypeLoc,
		PostTypeFID,
		PrimaryAccountCode,
		PrimaryAccountDesc,
		PrintOffer,
		Project,
		ProjectFID,
		ProjectFName,
		Purpose,
		Quantity,
		Quantity2,
		RefDiscountepenseFID,
		Reference,
		ReferenceNo,
		RemindDate,
		RestorePKClientID,
		SaldoNC,
		[TzField("Sapf", TzFieldType.Integer0)]
		Sapf,
		[TzField("Scanned_DocNum", TzFieldType.Integer0)]
		Scanned_DocNum,
		SCCARTICLEFID,
		SCCDEPARTMENTFID,
		SCCDIVISIONFID,
		SearchPosting,
		SortedIndex,
		StandardUnitFID,
		Subaccount,
		SubaccountName,
		[TzField("SYS_TotalAmount", TzFieldType.Decimal0)]
		SYS_TotalAmount,
		sysComp,
		sysRecLocked,
		sysVersion,
		Text,
		TEXT = Text,
		TitlePst,
		[TzReference("TransactionDate", TzPostingFilter.TransactionFID, TzTransactionFilter.DocDate)]
		TransactionDate,
		transactionDate = TransactionDate,
		transactionDescr,
		transactionFID,
		// The type of the posting's transaction (SelectSimilarText reads it as transactionTypeFID).
		[TzReference("transactionTypeFID", TzPostingFilter.TransactionFID, TzTransactionFilter.TransactionTypeFID)]
		TransactionType,
		TransactionTypeFID = TransactionType,
		transPeriodFID,
		txAccountFID,
		txAlkFrn,
		txAmount,
		txAttachmentFID,
		txAutotaxFlg,
		txBalanceCustomDate,
		txBalanceDate,
		txBankAccountFID,
		txBankFID,
		txBatchID,
		txBookingNumber,
		txButtonText,
		txContraFID,
		txCostCenterFID,
		txCostUnitFID,
		txCreatedBy,
		txCreatedOn,
		txCreditFlg,
		txCreditLine,
		txCustomAmount,
		txCustomAmountFC,
		txCustomFreeText,
		txDependentFID,
		txDocumentDate,
		txDocumentNumber,
		txDunningLevel,
		txEighthPlace,
		txElevenPlace,
		txExchangeRate,
		txExportDates,
		txExternalID,
		txFCAmount,
		txFlags,
		txForeignCurrencyFID,
		txInstructionID,
		txInvoiceAmount,
		txInvoiceCustomBalance,
		txInvoiceFID,
		txLineNumber,
		txLocalAmount,
		txMaturityDate,
		txModifiedBy,
		txModifiedOn,
		txNotationsID,
		txPartyFID,
		txPartyInfo,
		txPaymentFID,
		txPostingDate,
		txPostingText,
		txProjectFID,
		txQuantity,
		txReference,
		txRefNumber,
		txReverseFID,
		txReverseFlg,
		txSettlementFID,
		txTypeID,
		txUnitFID,
		txUserInfoFID,
		txValueDate,
		txVATAmount,
		txVATCode,
		txVATFCAmount,
		txVATPeriod,
		txVATRate,
		txVATSettingFID,
		[TzField("Type", TzFieldType.Integer0)]
		Type,
		type = Type,
		UserID,
		VATAccountCode,
		[TzField("VatAccountFID", TzFieldType.Integer1m)]
		VatAccountFID,
		vatAccountFID = VatAccountFID,
		VatAmount,
		VATCalculationModeDisplay,
		// The code of the posting's VAT (its column named apart from the Posting table's own VATCode, which nothing writes).
		[TzReference("VatFrnFilter", TzPostingFilter.vatFID, TzVATFilter.Code)]
		VATCode,
		VatCode = VATCode,
		vatCode = VATCode,
		VatFrnFilter = VATCode,
		VatCodeID,
		VatCodeName,
		vatCorrectionRelID,
		VatFCAmount,
		[TzReference("vatFID", TzPostingFilter.PostingID, TzPostingFilter.vatFID)]
		VatFID,
		vatFID = VatFID,
		VatFrnName,
		VATName,
		VATPercent,
		VatPosting,
		VatSplitDate,
		VATTypeDisplay,
		woBAccountNumber,
		woBApportionmentAmount,
		woBCredInvoiceSum,
		woBCredPaymentSum,
		woBCurrencySymbol,
		woBDebInvoiceSum,
		woBDebPaymentSum,
		woBDetailRelID,
		woBEndDate,
		woBInterestSum,
		woBNumOfMonth,
		woBPostingRelID,
		woBStartDate,
		woBSubAccount,
		woBTransactionRelID,
		woBValue,
		woBValueForControl,
		woBWithholdingtax,
		woBWithholdingtaxBase,
		woBWriteOffSum,
		// The account statement's columns (OnAT.GetStatement): each posting's amount by side, its
		// gross amount and the account's running balance, in home and foreign currency.
		[TzField("debitAmount", TzFieldType.Decimal0)]
		DebitAmount,
		[TzField("creditAmount", TzFieldType.Decimal0)]
		CreditAmount,
		[TzField("debitFcAmount", TzFieldType.Decimal0)]
		DebitFcAmount,
		[TzField("creditFcAmount", TzFieldType.Decimal0)]
		CreditFcAmount,
		[TzField("grossAmount", TzFieldType.Decimal0)]
		GrossAmount,
		[TzField("grossFcAmount", TzFieldType.Decimal0)]
		GrossFcAmount,
		[TzField("balance", TzFieldType.Decimal0)]
		Balance,
		[TzField("balanceFC", TzFieldType.Decimal0)]
		BalanceFC,
		[TzField("isKCAccount", TzFieldType.False)]
		IsKCAccount,
		AccountName2
	}
}
