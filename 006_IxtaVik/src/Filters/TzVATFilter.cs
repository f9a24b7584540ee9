namespace IxtaVik
{
	[TzSetupTable(TzTable.Vat)]
	public enum TzVATFilter
	{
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
		Code,
		descr,
		Description,
		enumCode,
		fid,
		ID,
		Kind,
		MaybeNegative,
		OrderNum,
		Rate,
		ShortText,
		Tag,
		TzClientFID,
		TzVATID,
		TzVATName,
		VatCode,
		VATGroupId,
		VatID,
		VATID = VatID,
		VATQuoteAID
	}
}
