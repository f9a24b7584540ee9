namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat)]
	public enum TzVATFilter
	{
		[TzField("VatID", TzFieldType.Integer1m)]
		VatID,
		VATID = VatID,
		ID = VatID,
		accountCostCtr,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountTransaction,
		accountVAT,
		AccountVatID,
		Client,
		[TzField("ClientFID", TzFieldType.Integer1m)]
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
