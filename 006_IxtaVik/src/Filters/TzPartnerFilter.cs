namespace IxtaVik
{
	[TzSetupTable(TzTable.Partner)]
	public enum TzPartnerFilter
	{
		PartnerID,
		PartnerId = PartnerID,
		ID = PartnerID,
		Client,
		ClientFID,
		client_FID = ClientFID,
		clientFID = ClientFID,
		ClientID,
		creditorDebitorNo,
		Description,
		fid,
		fullName,
		Name,
		Number,
		[TzField("Participation", TzFieldType.Decimal0)]
		Participation,
		participation = Participation,
		Partner,
		shortName,
		ShortText
	}
}
