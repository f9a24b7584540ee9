namespace IxtaVik
{
	[TzSetupTable(TzTable.Partner)]
	public enum TzPartnerFilter
	{
		[TzField("PartnerID", TzFieldType.Integer1m)]
		PartnerID,
		PartnerId = PartnerID,
		ID = PartnerID,
		Partner = PartnerID,
		ClientFID,
		client_FID = ClientFID,
		clientFID = ClientFID,
		Client = ClientFID,
		// The capital statement and the client's lists select the partners by ClientID.
		ClientID = ClientFID,
		creditorDebitorNo,
		Description,
		fid,
		fullName,
		Name,
		Number,
		[TzField("Participation", TzFieldType.Decimal0)]
		Participation,
		participation = Participation,
		shortName,
		ShortText
	}
}
