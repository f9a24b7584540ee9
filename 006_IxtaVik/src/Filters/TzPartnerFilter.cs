namespace IxtaVik
{
	[TzSetupTable(TzTable.Partner)]
	public enum TzPartnerFilter
	{
		Client,
		client_FID,
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		creditorDebitorNo,
		Description,
		fid,
		fullName,
		ID,
		Name,
		Number,
		Participation,
		participation = Participation,
		Partner,
		PartnerID,
		PartnerId = PartnerID,
		shortName,
		ShortText
	}
}
