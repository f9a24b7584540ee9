namespace IxtaVik
{
	[TzSetupTable(TzTable.Client)]
	public enum TzClientFilter
	{
		[TzField("ClientID", TzFieldType.Integer1m)]
		ClientID,
		clientID = ClientID,
		ID = ClientID,
		id = ClientID,
		PKey = ClientID,
		ClientFID = ClientID,
		ID_ClientID = ClientID,
		// The client's key as the official VAT report names it.
		TzClientID = ClientID,
		[TzField("Address1", TzFieldType.String)]
		Address1,
		address1 = Address1,
		[TzField("AllowArchivingOfAccounts", TzFieldType.False)]
		AllowArchivingOfAccounts,
		AllowBookClosedFY,
		AssignedUsers,
		[TzField("BackupOwner", TzFieldType.String)]
		BackupOwner,
		backupTS,
		buildNumber,
		CatDir,
		CatDirServer,
		CHANGEDATETIME,
		CHANGEUSERID,
		[TzField("City", TzFieldType.String)]
		City,
		city = City,
		[TzField("Client", TzFieldType.Guid)]
		Client,
		[TzField("ClientConfig", TzFieldType.Integer0)]
		ClientConfig,
		CLIENTCREATIONDATE,
		[TzField("clientNumber", TzFieldType.String)]
		clientNumber,
		ClientVersion,
		CLIENTVERSION = ClientVersion,
		[TzField("Code", TzFieldType.String)]
		Code,
		code = Code,
		ClientCode = Code,
		ID_ClientNo = Code,
		[TzField("Config", TzFieldType.Binary)]
		Config,
		[TzField("countryID", TzFieldType.Integer1m)]
		countryID,
		CreateDate,
		creationDate,
		[TzField("csClientId", TzFieldType.String)]
		csClientId,
		[TzField("csClientName", TzFieldType.String)]
		csClientName,
		[TzField("Database", TzFieldType.String)]
		Database,
		DateTimeValue,
		DefaultPrinter,
		[TzField("DiscountSwissRounded", TzFieldType.False)]
		DiscountSwissRounded,
		ExportDate,
		FiscalyearDateFrom,
		FiscalyearDateUntil,
		[TzField("FolderName", TzFieldType.String)]
		FolderName,
		[TzField("Guid", TzFieldType.Guid)]
		[TzCoincedenceField]
		Guid,
		GUID = Guid,
		GlobalUID = Guid,
		ClientGUID = Guid,
		ClientDB = Guid,
		clientGUID = ClientGUID,
		clientGuid = ClientGUID,
		ID_ClientGUID = ClientGUID,
		guidid = Guid,
		GUIDFilter = Guid,
		ID_ClientAllowDocBook,
		[TzField("ID_ClientCreateSlibVersion", TzFieldType.String)]
		ID_ClientCreateSlibVersion,
		ID_ClientKeyDate,
		ID_ClientSlibVersion,
		[TzField("InvestorFID", TzFieldType.Integer1m)]
		InvestorFID,
		IP,
		[TzField("IsCheckInvoiceNumLimit", TzFieldType.False)]
		IsCheckInvoiceNumLimit,
		[TzField("IsCheckPartyPaymentMethod", TzFieldType.False)]
		IsCheckPartyPaymentMethod,
		IsDocMultiMode,
		isTemplate,
		[TzField("KCSwissRounded", TzFieldType.False)]
		KCSwissRounded,
		lastTimestamp,
		LASTVERIFYVERSION,
		LastVersionUpdate,
		[TzField("Locked", TzFieldType.False)]
		Locked,
		Logo,
		MachineKeyHash,
		mandantID,
		modifyDate,
		[TzField("Name", TzFieldType.String, 1, 255)]
		Name,
		NAME = Name,
		name = Name,
		ClientName = Name,
		ID_ClientName = Name,
		// The client cache finds, sorts and numbers the clients (CheckName) by their name under FN_Name.
		FN_Name = Name,
		[TzField("Name1", TzFieldType.String)]
		Name1,
		[TzField("PassKey", TzFieldType.String)]
		PassKey,
		// The client's pass key, as SetClientPass writes it and the choice of the client (VerifyClientPass) reads it.
		PASS = PassKey,
		Password,
		person,
		Program,
		remarks,
		[TzField("Server", TzFieldType.String)]
		Server,
		[TzField("ShowAllLastTransaction", TzFieldType.False)]
		ShowAllLastTransaction,
		[TzField("Status", TzFieldType.Integer0)]
		Status,
		[TzField("Street", TzFieldType.String)]
		Street,
		street = Street,
		telephone,
		[TzField("Text", TzFieldType.String)]
		Text,
		Type,
		uIDDSN,
		vatAgreed,
		vatNumber,
		// Whether the client's VAT is due on payment (a flag, as the official VAT report reads it).
		[TzField("VatPaymentBased", TzFieldType.False)]
		VatPaymentBased,
		vatPaymentBased = VatPaymentBased,
		[TzField("VatRequired", TzFieldType.False)]
		VatRequired,
		vatRequired = VatRequired,
		[TzField("VatSimplefied", TzFieldType.False)]
		VatSimplefied,
		vatSimplefied = VatSimplefied,
		[TzField("VATSwissRounded", TzFieldType.False)]
		VATSwissRounded,
		[TzField("Version", TzFieldType.String)]
		Version,
		[TzField("WebAccess", TzFieldType.False)]
		WebAccess,
		[TzField("Zip", TzFieldType.String)]
		Zip,
		ZIP = Zip,
		zip = Zip,
		[TzField("ZipCode", TzFieldType.String)]
		ZipCode
	}
}
