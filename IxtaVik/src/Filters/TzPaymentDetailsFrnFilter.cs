namespace IxtaVik
{
	/// <summary>
	/// The looked-up columns of the advice's payment details (TzTable.SpecialPaymentDetail, a payment's postings):
	/// the SPD flags of a special payment detail name no column of a posting (Empty).
	/// </summary>
	public enum TzPaymentDetailsFrnFilter
	{
		Empty,
		SPDConsignation = Empty,
		SPDCost = Empty,
		SPDCostGS = Empty,
		SPDCostSK = Empty,
		SPDCostStock = Empty,
		SPDCourier = Empty,
		SPDCourierGS = Empty,
		SPDCourierSK = Empty,
		SPDCourierStock = Empty,
		SPDCreditMemo = Empty,
		SPDCreditTransfer = Empty,
		SPDDirectDebit = Empty,
		SPDDLR = Empty,
		SPDDLRGS = Empty,
		SPDDLRSK = Empty,
		SPDDLRStock = Empty,
		SPDExWorks = Empty,
		SPDExWorksGS = Empty,
		SPDExWorksSK = Empty,
		SPDExWorksStock = Empty,
		SPDLC = Empty,
		SPDOther = Empty,
		SPDOtherImpost = Empty,
		SPDOtherPaymentMethods = Empty,
		SPDOtherRespBank = Empty,
		// A detail separated by its party, which the advice leaves out: no posting is (a flag, false).
		[TzReference("SPDPartySeparated", "CAST(0 AS bit)", TzPostingFilter.PostingID, TzPostingFilter.PostingID)]
		SPDPartySeparated,
		SPDPostDatedCheque = Empty,
		SPDRefPayment = Empty,
		SPDRespBank = Empty,
		SPDRetourPayment = Empty,
		SPDReturnIncomingCheque = Empty,
		SPDRevenueBill = Empty,
		SPDRevenueBillGS = Empty,
		SPDRevenueBillSK = Empty,
		SPDRevenueBillStock = Empty,
		SPDRolf = Empty,
		SPDRolfAvis = Empty,
		SPDRolfUltimo = Empty,
		SPDSettlement = Empty,
		SPDSettlementBill = Empty
	}
}
