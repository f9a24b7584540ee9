namespace IxtaVik
{
	[TzSetupTable(TzTable.Debtor, true)]
	public enum TzDebtorFrnFilter
	{
		AccountCaption,
		[TzField("AdrNr", TzFieldType.String)]
		AdrNr,
		[TzReference("ClientFID", TzDebtorFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		CltID = ClientFID,
		GAccNr,
		// Whether the party has an invoice as a debtor (its role, PersonRoleFID 2): then DeleteDebtor refuses.
		[TzField("HasInvoices", TzFieldType.False)]
		[TzReference("HasInvoices", "CAST(CASE WHEN EXISTS (SELECT 1 FROM [Invoice] i WHERE i.[PartyFID] = <?> AND i.[PersonRoleFID] = 2) THEN 1 ELSE 0 END AS bit)", TzDebtorFilter.PartyFID, TzPartyFilter.PartyID)]
		HasInvoices,
		IntNr,
		PayTermNr,
		tz_DebtorEmail,
		tz_DebtorWeb
	}
}
