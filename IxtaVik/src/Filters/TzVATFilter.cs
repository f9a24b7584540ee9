namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat)]
	public enum TzVATFilter
	{
		[TzField("VatID", TzFieldType.Integer1m)]
		VatID,
		VATID = VatID,
		ID = VatID,
		// The VAT code's key as the VAT control report names it (TzTable.GLAccountVat, the VAT codes).
		AccountVatID = VatID,
		// The VAT codes' list of the chart's account item (GetCOATreeItem) names a code's key and code so.
		VATGroupId = VatID,
		accountCostCtr,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountTransaction,
		accountVAT,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		clientFID = ClientFID,
		// The VAT code's client, as the reports and the VAT sheets name it.
		Client = ClientFID,
		ClientID = ClientFID,
		ClientId = ClientFID,
		TzClientFID = ClientFID,
		[TzField("Code", TzFieldType.String)]
		Code,
		ShortText = Code,
		descr,
		Description,
		enumCode,
		fid,
		Kind,
		[TzField("MaybeNegative", TzFieldType.False)]
		MaybeNegative,
		OrderNum,
		[TzField("Rate", TzFieldType.String)]
		Rate,
		[TzField("Tag", TzFieldType.String)]
		Tag,
		TzVATID,
		TzVATName,
		VatCode,
		VATQuoteAID
	}
}
