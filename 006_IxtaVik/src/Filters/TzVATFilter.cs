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
		Code,
		descr,
		Description,
		enumCode,
		fid,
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
		VATQuoteAID
	}
}
