namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor, true)]
	public enum TzCreditorFrnFilter
	{
		AccountCaption,
		[TzReference("ClientFID", TzCreditorFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		CltID = ClientFID,
		// Whether the party has an invoice as a creditor (its role, PersonRoleFID 3): then DeleteCreditor refuses.
		[TzField("HasInvoices", TzFieldType.False)]
		[TzReference("HasInvoices", "CAST(CASE WHEN EXISTS (SELECT 1 FROM [Invoice] i WHERE i.[PartyFID] = <?> AND i.[PersonRoleFID] = 3) THEN 1 ELSE 0 END AS bit)", TzCreditorFilter.PartyFID, TzPartyFilter.PartyID)]
		HasInvoices,
		PersonTypeFID,
		tz_CreditorEmail,
		tz_CreditorWeb
	}
}
