namespace IxtaVik
{
	public enum TzImportKind
	{
		Add,
		Book,
		ByDataViewMenu,
		Clone,
		Closing,
		CoaComplete,
		CoaForMigration,
		Complete,
		cUpdateOnly,
		Default,
		ikMassChange,
		IMPORT_CLIENT_BASE,
		IMPORT_CLIENT_FY,
		ImportAdd,
		ImportIntegrity,
		Insert,
		Integrity,
		MergeClient,
		MODULE,
		New,
		// A client's import into a database (NewClient, CloneClient, ImportClient from a storage) makes a new client.
		Client = New,
		DATABASE = New,
		ImportNewClient = New,
		// The restore of a client's backup imports it anew, after its old rows are deleted (SafeReplaceClient).
		ImportBackup = New,
		NewAccount,
		NewTransaction,
		Normal,
		Payment,
		PAYMENT_ORDER_SYNC,
		PayRoll,
		Primary,
		Replace,
		ReplaceClient,
		ReplaceCompany,
		Restore,
		SaveOnePage,
		StandingOrder,
		Update
	}
}
