namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat)]
	public enum TzVATFilter
	{
		VatID,
		VATID = VatID,
		ID = VatID,
		accountCostCtr,
		AccountFID,
		accountTransaction,
		accountVAT,
		AccountVatID,
		Client,
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		ClientId = ClientID,
		[TzField("Code", TzFieldType.String)]
		Code,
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
		ShortText,
		[TzField("Tag", TzFieldType.String)]
		Tag,
		TzClientFID,
		TzVATID,
		TzVATName,
		VatCode,
		VATGroupId,
		VATQuoteAID
	}
}
