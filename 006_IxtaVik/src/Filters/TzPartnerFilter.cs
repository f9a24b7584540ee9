namespace IxtaVik
{
	[TzSetupTable(TzTable.Partner)]
	public enum TzPartnerFilter
	{
		PartnerID,
		PartnerId = PartnerID,
		ID = PartnerID,
		Client,
		client_FID,
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		creditorDebitorNo,
		Description,
		fid,
		fullName,
		Name,
		Number,
		Participation,
		participation = Participation,
		Partner,
		shortName,
		ShortText
	}
}
