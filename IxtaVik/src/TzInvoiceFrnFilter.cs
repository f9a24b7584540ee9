/*
 * Lists invoice columns that do not live on the invoice row, and uses attributes to declare how
 * each one is produced. TzReference members join another table on a TzInvoiceFilter key, and some
 * wrap the result in an IsNull template. TzField members give a column name and a TzFieldType,
 * plus a TzCriteriaFilter when the value is computed. Members after clearInvoiceID have no
 * attributes. The block at the end gives second names to earlier members by sharing their values.
 * Because no member has an explicit number, values come from position: fiscalYearFID is 0, and
 * inserting a member shifts every positional value after it.
 */
using System;

namespace IxtaVik
{
    /// <summary>
    /// Invoice columns that are not stored on the invoice row. TzReference members join another
    /// table through the invoice key given as the second-to-last argument and take the column named
    /// last. TzField members with a TzCriteriaFilter get their value from that criterion. TzField
    /// members without one declare neither. TzInvoiceJokers and TzInvoiceStringAliases refer to
    /// these members by name, so renaming or removing one stops those attributes from compiling.
    /// </summary>
    [TzSetupTable(TzTable.Invoice, true)]
    public enum TzInvoiceFrnFilter
    {

        /// <summary>
        /// The key is invoiceID itself rather than a separate FID; docDate, docNum and
        /// fiscalYearName join the same way. The IsNull template makes the result -1 instead of
        /// NULL when no transaction matches.
        /// </summary>
        [TzReference("fiscalYearFID", "IsNull(<?>, -1)", TzInvoiceFilter.invoiceID, TzTransactionFilter.fiscalYearFID)]
        fiscalYearFID,

        /// <summary>
        /// Joined through clientFID, not partyFID. autoDiscountCreditNote uses the same key.
        /// </summary>
        [TzReference("clientName", TzInvoiceFilter.clientFID, TzClientFilter.name)]
        clientName,

        /// <summary>
        /// One of three members with a TzLocalization caption, together with originalNum and
        /// partyNum. The DocDate alias at the end is a second name for this value.
        /// </summary>
        [TzReference("docDate", TzInvoiceFilter.invoiceID, TzTransactionFilter.docDate)]
        [TzLocalization(34602, "Doc. date")]
        docDate,

        /// <summary>
        /// The TzValidationField members are all lookups: this one, the party numbers,
        /// creditorBillerID, most pay method columns, payTermCode and userName.
        /// </summary>
        [TzReference("docNum", TzInvoiceFilter.invoiceID, TzTransactionFilter.docNum)]
        [TzDescription("Number of transaction to which invoice linked", TzRequieredState.optional)]
        [TzValidationField]
        docNum,

        /// <summary>
        /// A TzField with no criterion and no reference, so nothing here declares where its value
        /// comes from. It is a different member from OriginalInvoiceNum and OriginalInvoiceFID
        /// further down, which have no attributes.
        /// </summary>
        [TzField("originalNum", TzFieldType.Integer1m)]
        [TzLocalization(536021, "Original Inv#")]
        originalNum,

        /// <summary>
        /// The first of many members keyed on TzInvoiceFilter.partyFID. Each reads a different
        /// column of the same party row. PartyNum at the end is another name for this value, and
        /// TzInvoiceStringAliases.partyNum reads it for reports.
        /// </summary>
        [TzReference("partyNum", TzInvoiceFilter.partyFID, TzPartyFilter.partyNum)]
        [TzLocalization(46502, "Party#")]
        [TzDescription("Number of party to which invoice is linked", TzRequieredState.optional)]
        [TzValidationField]
        partyNum,

        /// <summary>
        /// The party's free number. payMethodFreePartyNum further down is a different column taken
        /// from the pay method.
        /// </summary>
        [TzReference("freePartyNum", TzInvoiceFilter.partyFID, TzPartyFilter.freePartyNum)]
        [TzDescription("Free Number of party to which invoice is linked", TzRequieredState.optional)]
        [TzValidationField]
        freePartyNum,
        /// <summary>
        /// An alias takes its target's value, and the next member continues from there. Here
        /// freePartyNum is 6, PartyFreeNum is also 6, and creditorBillerID becomes 7, the same as
        /// it would be without the alias. If an alias named a member further up, the member after
        /// it would share another member's value.
        /// </summary>
        PartyFreeNum = freePartyNum,

        /// <summary>
        /// The target is in TzPartyFrnFilter, so this reads a column the party side itself exposes
        /// as joined or computed.
        /// </summary>
        [TzReference("creditorBillerID", TzInvoiceFilter.partyFID, TzPartyFrnFilter.creditorBillerID)]
        [TzDescription("Creditor billerID party to which invoice is linked", TzRequieredState.optional)]
        [TzValidationField]
        creditorBillerID,

        /// <summary>
        /// Reads the stored TzPartyFilter.name. PartyName at the end and
        /// TzInvoiceStringAliases.partyName both reach this value.
        /// </summary>
        [TzReference("partyName", TzInvoiceFilter.partyFID, TzPartyFilter.name)]
        partyName,

        /// <summary>
        /// PartyShortName at the end and TzInvoiceStringAliases.partyShortName also point here.
        /// This is the last party column taken from TzPartyFilter before the person columns.
        /// </summary>
        [TzReference("partyShortName", TzInvoiceFilter.partyFID, TzPartyFilter.shortName)]
        partyShortName,

        [TzReference("partyCity", TzInvoiceFilter.partyFID, TzPartyFilter.city)]
        partyCity,

        /// <summary>
        /// The person members join through the invoice's partyFID, like the party columns. None of
        /// them uses PersonFID or personFID declared further down, so changing those members does
        /// not affect these joins.
        /// </summary>
        [TzReference("personTitle", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personTitle)]
        personTitle,

        [TzReference("personFirstName", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personFirstName)]
        personFirstName,

        [TzReference("personMiddleName", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personMiddleName)]
        personMiddleName,

        [TzReference("personLastName", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personLastName)]
        personLastName,

        [TzReference("personTitleSuffix", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personTitleSuffix)]
        personTitleSuffix,

        [TzReference("personJobTitle", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personJobTitle)]
        personJobTitle,

        [TzReference("personTelephone", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personTelephone)]
        personTelephone,

        [TzReference("personMobile", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personMobile)]
        personMobile,

        [TzReference("personEmail", TzInvoiceFilter.partyFID, TzPartyFrnFilter.personEmail)]
        personEmail,

        /// <summary>
        /// Read from the party side through partyFID. txCustomerNumber and idxCustomerNumber below
        /// are separate members with no attributes and different values.
        /// </summary>
        [TzReference("ourCustomerNum", TzInvoiceFilter.partyFID, TzPartyFrnFilter.ourCustomerNum)]
        ourCustomerNum,

        /// <summary>
        /// The first member keyed on TzInvoiceFilter.payMethodFID. Its target is the stored
        /// TzPayMethodFilter.name. Members whose target is in TzPayMethodFrnFilter read a column
        /// that the pay method side itself exposes as joined or computed.
        /// </summary>
        [TzReference("payMethodName", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.name)]
        [TzDescription("Name of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodName,

        /// <summary>
        /// accountCode further down reads the same pay method column under a second name.
        /// </summary>
        [TzReference("payMethodAccountCode", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.accountCode)]
        [TzDescription("AccountCode of linked paymethod", TzRequieredState.optional)]
        payMethodAccountCode,

        /// <summary>
        /// Reads the stored pay method account number. payMethodAccountCode above is a different
        /// column that comes from TzPayMethodFrnFilter.
        /// </summary>
        [TzReference("payMethodAccountNum", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.accountNum)]
        [TzDescription("AccountNum of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodAccountNum,

        [TzReference("payMethodBankCode", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.bankCode)]
        [TzDescription("Bank code of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodBankCode,

        [TzReference("payMethodBankSwift", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.bankSwift)]
        [TzDescription("Bank SWIFT of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodBankSwift,

        /// <summary>
        /// Joined through payMethodFID, so it can differ from freePartyNum even when the pay method
        /// belongs to the same party.
        /// </summary>
        [TzReference("payMethodFreePartyNum", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.freePartyNum)]
        [TzDescription("FreePartyNum of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodFreePartyNum,

        /// <summary>
        /// currencyUnit further down reads the same pay method column under a second name.
        /// </summary>
        [TzReference("payMethodCurrencyUnit", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.currencyUnit)]
        [TzDescription("Unit of currency of account of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodCurrencyUnit,

        /// <summary>
        /// Reads the pay method's payslip code. originalPayslipCode and PayslipCode further down
        /// are separate members and take no value from this join.
        /// </summary>
        [TzReference("payMethodPayslipCode", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.payslipCode)]
        [TzDescription("Payslip code of linked paymethod", TzRequieredState.optional)]
        [TzValidationField]
        payMethodPayslipCode,

        /// <summary>
        /// This member and payMethodMandanteID carry no TzDescription and are not TzValidationField
        /// lookups. Neither are the unprefixed pay method members that follow.
        /// </summary>
        [TzReference("payMethodDateOfSigning", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.dateOfSigning)]
        payMethodDateOfSigning,

        [TzReference("payMethodMandanteID", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.mandanteID)]
        payMethodMandanteID,

        /// <summary>
        /// From here to accountName the pay method columns have no payMethod prefix. Two of them
        /// repeat columns listed above.
        /// </summary>
        [TzReference("accountFID", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.accountFID)]
        accountFID,

        /// <summary>
        /// Has the same key and target as payMethodAccountCode, so both members resolve to the same
        /// pay method column under different enum values.
        /// </summary>
        [TzReference("accountCode", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.accountCode)]
        accountCode,

        /// <summary>
        /// CurrencyFID at the end is a second name for this value. vatCurrencyFID and
        /// InvoiceCurrencyFID below are unrelated positional members.
        /// </summary>
        [TzReference("currencyFID", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.currencyFID)]
        currencyFID,

        /// <summary>
        /// CurrencyCode at the end and TzInvoiceStringAliases.currencyCode both resolve here, so
        /// renaming it breaks the alias attribute in that file.
        /// </summary>
        [TzReference("currencyCode", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.currencyCode)]
        currencyCode,

        [TzReference("bankName", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.bankName)]
        bankName,

        [TzReference("payTypeFID", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.payTypeFID)]
        payTypeFID,

        /// <summary>
        /// Read from the stored pay method column, not the txBankAccountFID member further down.
        /// BankAccountFID at the end aliases this value.
        /// </summary>
        [TzReference("bankAccountFID", TzInvoiceFilter.payMethodFID, TzPayMethodFilter.bankAccountFID)]
        bankAccountFID,

        [TzReference("bankAccountName", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.bankAccountName)]
        bankAccountName,

        /// <summary>
        /// Has the same target as payMethodCurrencyUnit, which is also a TzValidationField lookup,
        /// while this member is not.
        /// </summary>
        [TzReference("currencyUnit", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.currencyUnit)]
        currencyUnit,

        [TzReference("accountName", TzInvoiceFilter.payMethodFID, TzPayMethodFrnFilter.accountName)]
        accountName,

        /// <summary>
        /// The first of three members keyed on TzInvoiceFilter.payTermFID. PayTermCode at the end
        /// and TzInvoiceStringAliases.payTermCode both reach this value.
        /// </summary>
        [TzReference("payTermCode", TzInvoiceFilter.payTermFID, TzPayTermFilter.code)]
        [TzDescription("Code of linked payterm", TzRequieredState.optional)]
        [TzValidationField]
        payTermCode,

        /// <summary>
        /// Reads the pay term's due days. PayTermDays further down is a separate member with no
        /// attribute.
        /// </summary>
        [TzReference("payTermDueDays", TzInvoiceFilter.payTermFID, TzPayTermFilter.dueDays)]
        payTermDueDays,

        [TzReference("payTermDescription", TzInvoiceFilter.payTermFID, TzPayTermFilter.description)]
        payTermDescription,

        /// <summary>
        /// authorizerName reads the same TzUserAccountFilter.name through authorizerFID instead, so
        /// the two differ only by their join key. The userFID member near the end is unrelated to
        /// the TzInvoiceFilter.userFID key used here.
        /// </summary>
        [TzReference("userName", TzInvoiceFilter.userFID, TzUserAccountFilter.name)]
        [TzDescription("Name of linked user", TzRequieredState.optional)]
        [TzValidationField]
        userName,

        /// <summary>
        /// Balances are computed, each from its own criterion. Every amount except the NoValuation
        /// ones and notPaidAmount has an FC twin with a separate criterion. The twin is not derived
        /// from this value here, so changing one criterion leaves the other as it is.
        /// </summary>
        [TzField("balance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_ConfirmedBalance)]
        balance,

        /// <summary>
        /// The FC twin of balance. InvoiceBalanceFC at the end and TzInvoiceStringAliases.balanceFC
        /// both point here.
        /// </summary>
        [TzField("balanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_ConfirmedBalanceFC)]
        balanceFC,

        /// <summary>
        /// CustomBalance at the end aliases this member. customBalanceNoValuation and
        /// customBalanceFC each have their own criterion.
        /// </summary>
        [TzField("customBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_CustomBalance)]
        customBalance,

        /// <summary>
        /// NoValuation variants use criteria separate from their valued counterparts and have no FC
        /// twin.
        /// </summary>
        [TzField("customBalanceNoValuation", TzFieldType.Decimal0, TzCriteriaFilter.invoice_CustomBalance_no_valuation)]
        customBalanceNoValuation,

        [TzField("customBalanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_CustomBalanceFC)]
        customBalanceFC,

        /// <summary>
        /// The unconfirmed counterpart of balance, with its own criterion. Nothing here links the
        /// two values.
        /// </summary>
        [TzField("notConfirmedBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_NotConfirmedBalance)]
        notConfirmedBalance,

        [TzField("notConfirmedBalanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_NotConfirmedBalanceFC)]
        notConfirmedBalanceFC,

        [TzField("customNotConfirmedBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_CustomNotConfirmedBalance)]
        customNotConfirmedBalance,

        [TzField("customNotConfirmedBalanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_CustomNotConfirmedBalanceFC)]
        customNotConfirmedBalanceFC,

        /// <summary>
        /// Its criterion is separate from hasValuation's. A nonzero balance here and the
        /// hasValuation flag are computed independently.
        /// </summary>
        [TzField("valuationBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_valuationBalance)]
        valuationBalance,

        [TzField("valuationBalanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_valuationBalanceFC)]
        valuationBalanceFC,

        /// <summary>
        /// The period family has three members: valued, FC and NoValuation, each backed by a
        /// different criterion.
        /// </summary>
        [TzField("periodBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_PeriodBalance)]
        periodBalance,

        [TzField("periodBalanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_PeriodBalanceFC)]
        periodBalanceFC,

        [TzField("periodBalanceNoValuation", TzFieldType.Decimal0, TzCriteriaFilter.invoice_PeriodBalance_no_valuation)]
        periodBalanceNoValuation,

        /// <summary>
        /// Typed Decimal0 like the balances, with no FC twin. It is not tied to toPay, which
        /// declares no criterion.
        /// </summary>
        [TzField("notPaidAmount", TzFieldType.Decimal0, TzCriteriaFilter.invoice_NotPaidAmount)]
        notPaidAmount,

        [TzField("accruedBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_AccruedBalance)]
        accruedBalance,

        [TzField("accruedBalanceFC", TzFieldType.Decimal0, TzCriteriaFilter.invoice_AccruedBalanceFC)]
        accruedBalanceFC,

        /// <summary>
        /// Pairs with prepayedBalanceFC below, whose criterion is invoice_PrepayedBalanceFC.
        /// </summary>
        [TzField("prepayedBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_PrepayedBalance)]
        prepayedBalance,

        [TzField("invoice_PrepayedBalance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_PrepayedBalanceFC)]
        prepayedBalanceFC,

        /// <summary>
        /// Typed Integer0 like the payment counters below. DunningLevel and Dunnings further down
        /// are separate members with no attributes.
        /// </summary>
        [TzField("currentReminder", TzFieldType.Integer0, TzCriteriaFilter.invoice_ReminderLevel)]
        currentReminder,

        /// <summary>
        /// inPaymentNum, inPaymentRunNum, inPaymentDate and inPaymentID are each computed from
        /// their own criterion, not derived from one another here.
        /// </summary>
        [TzField("inPaymentNum", TzFieldType.Integer0, TzCriteriaFilter.invoice_inPaymentNum)]
        inPaymentNum,

        [TzField("inPaymentRunNum", TzFieldType.Integer0, TzCriteriaFilter.invoice_inPaymentRunNum)]
        inPaymentRunNum,

        [TzField("discountPercent", TzFieldType.Decimal0, TzCriteriaFilter.invoice_DiscountPrecent)]
        discountPercent,

        /// <summary>
        /// Integer1m is the type that originalNum and postingsVatFID also use, while the counters
        /// near it are Integer0.
        /// </summary>
        [TzField("contraAccount", TzFieldType.Integer1m, TzCriteriaFilter.invoice_PaymentAccount)]
        contraAccount,

        [TzField("withinDays", TzFieldType.Integer0, TzCriteriaFilter.invoice_WithinDays)]
        withinDays,

        /// <summary>
        /// withinDays and maxWithinDays come from separate criteria. Nothing here enforces any
        /// order between the two values.
        /// </summary>
        [TzField("maxWithinDays", TzFieldType.Integer0, TzCriteriaFilter.invoice_MaxWithinDays)]
        maxWithinDays,

        /// <summary>
        /// isPaymentExist and isPaymentExistNoValuation come from separate criteria.
        /// </summary>
        [TzField("isExist", TzFieldType.False, TzCriteriaFilter.invoice_IsUsedInPayments)]
        isPaymentExist,

        /// <summary>
        /// Here the column name matches the member name, whereas isPaymentExist passes isExist as
        /// its column name.
        /// </summary>
        [TzField("isPaymentExistNoValuation", TzFieldType.False, TzCriteriaFilter.invoice_IsUsedInPayments_NoValuation)]
        isPaymentExistNoValuation,

        /// <summary>
        /// A flag about payment runs, separate from inPaymentRunNum, which has its own criterion.
        /// </summary>
        [TzField("isPaymentRunExist", TzFieldType.False, TzCriteriaFilter.invoice_IsUsedInPaymentRun)]
        isPaymentRunExist,

        /// <summary>
        /// IsOpen at the end is a second name for this value. IsOpenInvoice and IsClosed further
        /// down are separate members with no attributes.
        /// </summary>
        [TzField("isOpen", TzFieldType.False, TzCriteriaFilter.invoice_isOpen)]
        isOpen,

        /// <summary>
        /// TzInvoiceStringAliases.discount reads this member, so reports label it Discount rather
        /// than by its own name.
        /// </summary>
        [TzField("totalDiscountAmount", TzFieldType.Decimal0, TzCriteriaFilter.invoice_DiscountAmount)]
        totalDiscountAmount,

        /// <summary>
        /// TzInvoiceStringAliases.writeOff reads this member. writtenOff near the end is a separate
        /// member with no attribute.
        /// </summary>
        [TzField("totalWriteOffAmount", TzFieldType.Decimal0, TzCriteriaFilter.invoice_WriteOffAmount)]
        totalWriteOffAmount,

        [TzField("lastReminderDate", TzFieldType.Date, TzCriteriaFilter.invoice_LastReminderDate)]
        lastReminderDate,

        /// <summary>
        /// Typed DateMin, while every other date here is typed Date.
        /// </summary>
        [TzField("inPaymentDate", TzFieldType.DateMin, TzCriteriaFilter.invoice_inPaymentDate)]
        inPaymentDate,

        /// <summary>
        /// The Null variant below has its own criterion, and inPaymentPeriodCustomDate has another.
        /// All three are typed Date.
        /// </summary>
        [TzField("inPaymentCustomDate", TzFieldType.Date, TzCriteriaFilter.invoice_inPaymentCustomDate)]
        inPaymentCustomDate,

        [TzField("inPaymentCustomDateNull", TzFieldType.Date, TzCriteriaFilter.invoice_inPaymentCustomDateNull)]
        inPaymentCustomDateNull,

        [TzField("inPaymentPeriodCustomDate", TzFieldType.Date, TzCriteriaFilter.invoice_inPaymentPeriodCustomDate)]
        inPaymentPeriodCustomDate,

        /// <summary>
        /// Computed from a criterion. LastPaymentDate further down has no attribute and takes no
        /// value from it.
        /// </summary>
        [TzField("maxPaymentDate", TzFieldType.Date, TzCriteriaFilter.invoice_MaxPaymentDate)]
        maxPaymentDate,

        /// <summary>
        /// One of two Guid fields, together with clearInvoiceID, which has no criterion.
        /// </summary>
        [TzField("inPaymentID", TzFieldType.Guid, TzCriteriaFilter.invoice_inPaymentID)]
        inPaymentID,

        /// <summary>
        /// Each VAT column has its own criterion. Percent, quote and both amounts are not derived
        /// from postingsVatFID here.
        /// </summary>
        [TzField("postingsVatFID", TzFieldType.Integer1m, TzCriteriaFilter.invoice_postingsVat_FID)]
        postingsVatFID,

        /// <summary>
        /// Percent and quote are separate criteria. A change to one does not change the other here.
        /// </summary>
        [TzField("postingsVatPercent", TzFieldType.Decimal0, TzCriteriaFilter.invoice_postingsVat_vatPercent)]
        postingsVatPercent,

        [TzField("postingsVatQuote", TzFieldType.Decimal0, TzCriteriaFilter.invoice_postingsVat_vatQuote)]
        postingsVatQuote,

        [TzField("postingsVatAmount", TzFieldType.Decimal0, TzCriteriaFilter.invoice_postingsVat_vatAmount)]
        postingsVatAmount,

        [TzField("postingsVatFcAmount", TzFieldType.Decimal0, TzCriteriaFilter.invoice_postingsVat_vatFcAmount)]
        postingsVatFcAmount,

        /// <summary>
        /// Its criterion is separate from the accruedBalance criteria, so the flag and the balance
        /// are computed independently.
        /// </summary>
        [TzField("hasAccrual", TzFieldType.False, TzCriteriaFilter.invoice_hasAccrual)]
        hasAccrual,

        [TzField("hasValuation", TzFieldType.False, TzCriteriaFilter.invoice_hasValuation)]
        hasValuation,

        /// <summary>
        /// Keyed on clientFID like clientName, but it reads from TzClientFrnFilter rather than the
        /// stored TzClientFilter.
        /// </summary>
        [TzReference("autoDiscountCreditNote", TzInvoiceFilter.clientFID, TzClientFrnFilter.autoDiscountCreditNote)]
        autoDiscountCreditNote,

        /// <summary>
        /// From here on, members without a criterion or a reference declare no join or computation.
        /// </summary>
        [TzField("isGenerated", TzFieldType.False)]
        isGenerated,

        /// <summary>
        /// IsRecurrentGenerated at the end is another name for this value.
        /// </summary>
        [TzField("isRecurrentGenerated", TzFieldType.False)]
        isRecurrentGenerated,

        [TzField("selected", TzFieldType.False)]
        selected,

        /// <summary>
        /// The column behind TzInvoiceStringAliases.toPay. Other members declare no criterion that
        /// fills it.
        /// </summary>
        [TzField("toPay", TzFieldType.Decimal0)]
        toPay,

        /// <summary>
        /// newTotalAmount, newExchangeRate and newTotalAmountFC are all Decimal0 without criteria.
        /// Nothing here computes one from the others.
        /// </summary>
        [TzField("newTotalAmount", TzFieldType.Decimal0)]
        newTotalAmount,

        [TzField("newExchangeRate", TzFieldType.Decimal0)]
        newExchangeRate,

        [TzField("newTotalAmountFC", TzFieldType.Decimal0)]
        newTotalAmountFC,

        /// <summary>
        /// IsNull gives an empty name instead of NULL when no authorizer matches.
        /// </summary>
        [TzReference("authorizerName", "IsNull(<?>, '')", TzInvoiceFilter.authorizerFID, TzUserAccountFilter.name)]
        [TzDescription("Name of authorizer", TzRequieredState.optional)]
        authorizerName,

        /// <summary>
        /// The only field typed True; the other flags are typed False.
        /// </summary>
        [TzField("withWarnings", TzFieldType.True)]
        withWarnings,

        /// <summary>
        /// A False-typed flag with no criterion, like askParty and askAccounts below.
        /// </summary>
        [TzField("checkDuplication", TzFieldType.False)]
        checkDuplication,

        /// <summary>
        /// The only member that passes two numbers after its type. The other String fields, state
        /// and additionalText, pass none.
        /// </summary>
        [TzField("originalPayslipCode", TzFieldType.String, 0, 64)]
        originalPayslipCode,

        /// <summary>
        /// Party settings joined from TzPartyFrnFilter. Credit line and free code come in debtor
        /// and creditor pairs. debtorNoReminders and creditorNoPaymentRun exist for one side only.
        /// </summary>
        [TzReference("debtorCreditLine", TzInvoiceFilter.partyFID, TzPartyFrnFilter.debtorCreditLine)]
        debtorCreditLine,

        /// <summary>
        /// Both credit lines are read from TzPartyFrnFilter through the same partyFID. txCreditLine
        /// further down is an unrelated member.
        /// </summary>
        [TzReference("creditorCreditLine", TzInvoiceFilter.partyFID, TzPartyFrnFilter.creditorCreditLine)]
        creditorCreditLine,

        [TzReference("debtorFreeCode", TzInvoiceFilter.partyFID, TzPartyFrnFilter.debtorFreeCode)]
        debtorFreeCode,

        [TzReference("creditorFreeCode", TzInvoiceFilter.partyFID, TzPartyFrnFilter.creditorFreeCode)]
        creditorFreeCode,

        [TzReference("debtorNoReminders", TzInvoiceFilter.partyFID, TzPartyFrnFilter.debtorNoReminders)]
        debtorNoReminders,

        [TzReference("creditorNoPaymentRun", TzInvoiceFilter.partyFID, TzPartyFrnFilter.creditorNoPaymentRun)]
        creditorNoPaymentRun,

        /// <summary>
        /// Joined through invoiceID like fiscalYearFID, but with no IsNull template.
        /// </summary>
        [TzReference("fiscalYearName", TzInvoiceFilter.invoiceID, TzTransactionFrnFilter.fiscalYearName)]
        fiscalYearName,

        /// <summary>
        /// askParty and askAccounts declare no join or computation.
        /// </summary>
        [TzField("askParty", TzFieldType.False)]
        askParty,

        [TzField("askAccounts", TzFieldType.False)]
        askAccounts,

        /// <summary>
        /// A plain string column, exposed by TzInvoiceStringAliases.state. It has no link to
        /// TzInvoiceState here.
        /// </summary>
        [TzField("state", TzFieldType.String)]
        state,

        /// <summary>
        /// EInvoiceID, EInvoiceStatus and IsEInvoiceReceived further down are separate members with
        /// no attributes.
        /// </summary>
        [TzField("isEInvoice", TzFieldType.False)]
        isEInvoice,

        /// <summary>
        /// IsCreatedFromDMS at the end aliases this value.
        /// </summary>
        [TzField("isCreatedFromDMS", TzFieldType.False)]
        isCreatedFromDMS,

        /// <summary>
        /// AdditionalText at the end is a second name for this member.
        /// </summary>
        [TzField("additionalText", TzFieldType.String)]
        additionalText,

        /// <summary>
        /// The last member with an attribute. Everything after it up to the alias block is a bare
        /// name.
        /// </summary>
        [TzField("clearInvoiceID", TzFieldType.Guid)]
        clearInvoiceID,
        /// <summary>
        /// From here to writtenOff, members carry no attributes, so no column, join or criterion is
        /// declared for them. Their values continue by position from clearInvoiceID, so accCode is
        /// clearInvoiceID plus one.
        /// </summary>
        accCode,
        accName,
        AccountItAmount,
        AccountItFIDsForColumnGenerationPreview,
        AccountItInstituteName,
        AccountItNamesForColumnGenerationPreview,
        AccountLkStatus,
        AccountValStatus,
        accPaymentTermsFID,
        accTypeFID,
        Active,
        AmountFC,
        BankAccount,
        BankContractNo,
        BillToIntNr,
        BlnDiscCurrent,
        BlnDiscToDate,
        CardNum,
        CashdiscAmountFC,
        ceDocNum,
        ceInvoiceCurrency,
        ceInvoiceDateTax,
        ceInvoiceNumFrn,
        cePartyName,
        cePartyNumFrn,
        cePartyShortName,
        CloseInvoiceDate,
        ClosingUntilDate,
        CompanyName1,
        CompanyName2,
        companyVATFID,
        CompSearchKey,
        CondensedPaymentMethodFID,
        connectedDocumentFID,
        Contact,
        CreditorAccount,
        CreditorBic,
        CreditorIban,
        CreditorName,
        CreditorPayMethod,
        CurrencyID,
        CurrencyName,
        Customer,
        CustomSelection,
        DaysPastDue,
        dc_rate,
        DebitorBillFrom,
        DebitorIDs,
        DebitorName,
        DebtorAccount,
        DebtorBic,
        DebtorIban,
        DebtorPayMethod,
        DocTypeName,
        dossierFID,
        DownPaymentAmount,
        DownPaymentBalance,
        DueDate,
        DueDateAvailability,
        DunningIvcOpenAmount,
        DunningLevel,
        Dunnings,
        DunningState,
        DurationDN,
        DurationFN,
        EInvoiceID,
        EInvoiceStatus,
        EInvoiceStatusFID,
        /// <summary>
        /// Empty is an ordinary positional member. Its value is far from zero, so
        /// default(TzInvoiceFrnFilter) is fiscalYearFID, not Empty.
        /// </summary>
        Empty,
        ESRAccountNo,
        ESRAmount,
        ESRCurrencyFID,
        ESRExternalCustomerNo,
        ESRExternalID,
        ESRIban,
        /// <summary>
        /// Follows ESRIban directly, so EsrIbanCurrencyCode still gets ESRIban plus one and no two
        /// positional members share a value.
        /// </summary>
        EsrIban = ESRIban,
        EsrIbanCurrencyCode,
        ESRLineOfCode,
        ESROwnCity,
        ESROwnCountryCode,
        ESROwnLastname,
        ESROwnLocality,
        ESROwnName,
        ESROwnSStreetAdd,
        ESROwnSStreetNo,
        ESROwnStreetName,
        ESROwnZipCode,
        ESRPaissiveBankAccountFID,
        ESRPaissiveBankClearingNo,
        ESRPaissiveBankFID,
        ESRPaissiveBankName,
        ESRPayableAtPostFID,
        ESRPaymentFID,
        ESRPostCashCodeFID,
        ESRPostCheckNo,
        ESRPostPaymentSlipNo,
        ESRRefCity,
        ESRRefCountryCode,
        ESRReferenceFormatted,
        ESRReferenceIntermediate,
        ESRReferenceNo,
        ESRReferenceNoAdd,
        ESRRefLastname,
        ESRRefLocality,
        ESRRefName,
        ESRRefStreetAdd,
        ESRRefStreetName,
        ESRRefStreetNo,
        ESRRefZipCode,
        EsrSubType,
        EsrType,
        eventFID,
        ExchangeRate,
        ExcRate,
        ExternAccountGUID,
        FCMode,
        FiscalYear,
        FiscalYearID,
        FiscalYearShortName,
        FreeText1,
        FreeText2,
        FreeText3,
        FreeText4,
        GkonFrom,
        GkonTo,
        groupFID,
        HasDownPayments,
        HasRelatedCreditNotes,
        headerText,
        idxCustomerNumber,
        idxIsBlocked,
        idxIsClosed,
        idxIsClosedCustom,
        idxIsClosedCustomFC,
        idxIsClosedFC,
        idxPartyID,
        idxPartyNumber,
        idxPostingDate,
        idxShortCode,
        idxValueOnDate,
        idxValueTotal,
        IncotermLocation,
        IncotermName,
        IncotermShortName,
        IntNr,
        InvoiceAbsCurrencyFID,
        InvoiceAmount,
        InvoiceCurrencyFID,
        InvoiceCustomBalance,
        InvoiceDate,
        InvoiceDocNum,
        InvoiceDueDate,
        InvoiceFIDsForProofOfSending,
        invoiceLastBalanceDate,
        InvoiceOpenBalanceFC,
        invoicePieceTotalCustom,
        InvoiceStatus,
        InvoiceTotalAmountFC,
        InvoiceTypeName,
        invoiceValueTotalCustom,
        invPartyAddressFID,
        invPartySheetFID,
        IsAT,
        IsClosed,
        IsCreditorCollective,
        IsDebtorCollective,
        IsDueDateWarning,
        IsEInvoiceReceived,
        IsLocked,
        IsOffline,
        IsOpenInvoice,
        IsPDFSigned,
        IsRestricted,
        IsTWINT,
        IsWaitForAccept,
        languageFID,
        LastPaymentDate,
        LinkedForeignCurrencyTransaction,
        LinkedTransactionStatusFID,
        locationFID,
        MainGroupUnit,
        MarginDN,
        ModificationDate,
        /// <summary>
        /// Like Empty, None is positional and well above zero. Code that treats zero as no
        /// selection would match fiscalYearFID instead.
        /// </summary>
        None,
        Open_Or_Paid,
        OpenVAmtKC,
        OriginalInvoiceFID,
        OriginalInvoiceNum,
        OurBankNumber,
        OurIBAN,
        OwnerID,
        PaidAmount,
        PaidAmt,
        PartyAddress1,
        PartyAddress2,
        PartyBeAware,
        PartyDetailPaymentTermsSepa,
        PartyDetailPaymentTermsText,
        PartyFID,
        /// <summary>
        /// An alias directly after its target, so numbering continues unchanged. It is an enum
        /// member of this type, distinct from the TzInvoiceFilter.partyFID key used by the joins
        /// above.
        /// </summary>
        partyFID = PartyFID,
        PartyFreeNumber,
        PartyIBAN,
        PartyID,
        PartyIDIBAN,
        PartyIsProtected,
        PartyNumber,
        /// <summary>
        /// PartyNumber and partyNumber share one value. Both are separate from partyNum and
        /// PartyNum, which resolve to the joined party number.
        /// </summary>
        partyNumber = PartyNumber,
        PartyPersonDetailPaymentTerms,
        PartyStatus1,
        PartyStatus2,
        partyVATFID,
        PayableInvDocumentType,
        PayableInvDunLetter,
        PayableInvHuman,
        PayableInvLC,
        PayCurFN,
        PaymentCount,
        PaymentDetailEsrNum,
        PaymentDetailEsrReferenceNum,
        PaymentDiscount,
        PaymentMethod,
        paymentMethodFID,
        paymentPeriodFID,
        PaymentStatus,
        PaymentStatusName,
        PaymentTagFID,
        PaymentTerm,
        paymentTypeFID,
        PayMethodCode,
        PayMethodType,
        PayslipAmount,
        PayslipCode,
        PayslipReference,
        PayTermDays,
        PayTermStatus,
        PctFromDurFN,
        PctToDurDN,
        periodFID,
        Person,
        PersonCode,
        PersonFID,
        /// <summary>
        /// personFID aliases PersonFID. The person* joins above do not use either of them.
        /// </summary>
        personFID = PersonFID,
        PersonName,
        PersonNumber,
        personPartyAddressFID,
        personPartySheetFID,
        personRFID,
        PersonSearchKey,
        personUserFID,
        PFCode,
        PostingIncotermLocation,
        PostingIncotermName,
        PostingIncotermShortName,
        PrimaryFIDAccountItError,
        PrimaryFIDFName,
        PrimaryFIDWithOrWthoutDMSFile,
        PrintDueDate,
        processFID,
        Products,
        propertyFID,
        QRAdditionalInfo,
        QRAltProcedure1,
        QRAltProcedure2,
        QRBillInfo,
        QRIban,
        QRReference,
        QRReferenceType,
        ReasonForReminder,
        ReceiptTypeID,
        RelatedCreditNotesAmount,
        RelatedCreditNotesBalance,
        RelatedInvoiceFID,
        Report,
        RFID,
        Schonfrist,
        SepaMandateDate,
        SepaMandateID,
        SepaSequenceType,
        ServiceEndDate,
        StampFee,
        subEventFID,
        subLocationFID,
        TermOfPaymentFID,
        TotalAmount,
        TotalAmountFC,
        TotalAmt,
        TotalDueAmount,
        TotalEncashmentDiscountAmount,
        TotalOpenAmount,
        TotalPaidAmount,
        txAccountFID,
        txAmount,
        txAmountFC,
        txAmountInterest,
        txAmountInterestFC,
        txAmountReverse,
        txAmountReverseFC,
        txBalance,
        txBalanceCustomDate,
        txBalanceDate,
        txBalanceFC,
        txBalanceReverse,
        txBalanceReverseFC,
        txBankAccountFID,
        txBankFID,
        txBlockByRefNumber,
        txCreatedOn,
        txCredit,
        txCreditFC,
        txCreditFlg,
        txCreditLine,
        txCreditLineUsed,
        txCustomAmount,
        txCustomAmountFC,
        txCustomerNumber,
        txCustomFreeText,
        txDays,
        txForeignCurrencyFID,
        txInstructionAmount,
        txInstructionAmountFC,
        txInstructionMatch,
        txInvoiceToAcctFID,
        txLastBalanceTime,
        txLocalAmount,
        txMandateID,
        txMaturityDate,
        txNextDunningTime,
        txNotationsID,
        txOpenStatus,
        txPartyFID,
        txPartyNumber,
        txPaymentID,
        txPersonRoleFID,
        txPreviousBalance,
        txPreviousBalanceFC,
        txPreviousCustomBalance,
        txPreviousCustomBalanceFC,
        txReference,
        txRefNumber,
        txSepaReasonCode,
        txUnlockBlockedPaymentDate,
        txUserInfoFID,
        txUseSepaReasonCode,
        txValueDate,
        txVATSettingFID,
        /// <summary>
        /// A separate value from txUnlockBlockedPaymentDate above. The two names differ only by the
        /// tx prefix.
        /// </summary>
        unlockBlockedPaymentDate,
        /// <summary>
        /// Unrelated to TzInvoiceFilter.userFID, the key that userName and the other joins use.
        /// </summary>
        userFID,
        ValueDate,
        valuePieceTotal,
        varCol1FID,
        varCol2FID,
        varCol3FID,
        varCol4FID,
        varCol5FID,
        varCol6FID,
        varCol7FID,
        varCol8FID,
        varCol9FID,
        varFlg1FID,
        varFlg2FID,
        varFlg3FID,
        varSel1FID,
        varSel2FID,
        varSel3FID,
        varSel4FID,
        varSel5FID,
        varSel6FID,
        varSel7FID,
        varSel8FID,
        varSelld1FID,
        varSelld2FID,
        varSelld3FID,
        varSelld4FID,
        varSelld5FID,
        varSelld6FID,
        varSelld7FID,
        varSelld8FID,
        vatCurrencyCode,
        vatCurrencyFID,
        vatFID,
        VendorExtraInfo,
        visitorFID,
        /// <summary>
        /// The last positional member. Every member after it is an explicit alias and adds no new
        /// value.
        /// </summary>
        writtenOff,
        /// <summary>
        /// Each member from here on equals an earlier member, so reordering this block changes no
        /// values. A value with several names, such as balance, has no guaranteed single result
        /// from Enum.ToString, so reading a member's name back from its value may give the alias.
        /// </summary>
        AdditionalText = additionalText,
        Balance = balance,
        /// <summary>
        /// balance, Balance and InvoiceBalance are three names for one value, and
        /// TzInvoiceStringAliases.balance also reads it.
        /// </summary>
        InvoiceBalance = balance,
        BankAccountFID = bankAccountFID,
        ClientName = clientName,
        CurrencyCode = currencyCode,
        CurrencyFID = currencyFID,
        CustomBalance = customBalance,
        CustomBalanceFC = customBalanceFC,
        DocDate = docDate,
        DocNum = docNum,
        /// <summary>
        /// Aliases fiscalYearFID, which holds value 0, so FiscalYearFID is also the enum's default
        /// value.
        /// </summary>
        FiscalYearFID = fiscalYearFID,
        /// <summary>
        /// One of three names for inPaymentDate, the DateMin-typed payment date.
        /// </summary>
        InPaymentDate = inPaymentDate,
        // A party's figures (GetPartyDetail) read the paid invoices' payment date as inPaymentDate.
        DateInPayment = inPaymentDate,
        IsCreatedFromDMS = isCreatedFromDMS,
        IsOpen = isOpen,
        IsRecurrentGenerated = isRecurrentGenerated,
        PartyName = partyName,
        PartyNum = partyNum,
        PartyShortName = partyShortName,
        PayTermCode = payTermCode,
        State = state,
        /// <summary>
        /// Aliases balanceFC, giving that column the same naming pattern as InvoiceBalance.
        /// </summary>
        InvoiceBalanceFC = balanceFC,
        // The invoice calculator compares an invoice with its posting on this account, its pay method's (the party's account).
        LocalCompanyAccountGUID = accountFID
    }
}
