-- The schema of a client database in its plainest form: the tables and columns the server's code
-- uses (the filter enums name them), written for the first database version. It leaves what a database
-- holds already: the server's check runs it on one made from it by hand, whose version is still 0.0.0.0.

IF OBJECT_ID(N'DBInfo') IS NULL
CREATE TABLE [DBInfo] (
	[dbVersion] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'UserGroup') IS NULL
CREATE TABLE [UserGroup] (
	[UserGroupID] INT IDENTITY(1,1) PRIMARY KEY,
	[accessRights] NVARCHAR(MAX) NULL,
	[Description] NVARCHAR(255) NULL,
	[isSystem] BIT NOT NULL DEFAULT 0,
	[Lock] BIT NOT NULL DEFAULT 0,
	[Name] NVARCHAR(255) NULL,
	[Sar] NVARCHAR(MAX) NULL,
	[SecEntry] NVARCHAR(255) NULL,
	[syncTime] DATETIME NULL,
	[Updated] DATETIME NULL,
	[UserGroupFrnSecEntry] NVARCHAR(255) NULL,
	[userGroupLevel] INT NULL
)
GO

IF OBJECT_ID(N'UserAccount') IS NULL
CREATE TABLE [UserAccount] (
	[UserID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccountName] NVARCHAR(255) NULL,
	[Admin] NVARCHAR(255) NULL,
	[businessEMail] NVARCHAR(255) NULL,
	[businessEMail2] NVARCHAR(255) NULL,
	[businessPhone] NVARCHAR(255) NULL,
	[certificate] NVARCHAR(MAX) NULL,
	[CertificateHash] NVARCHAR(255) NULL,
	[CertThumbprint] NVARCHAR(255) NULL,
	[ChangePassCheck] NVARCHAR(255) NULL,
	[city] NVARCHAR(255) NULL,
	[Closed] NVARCHAR(255) NULL,
	[CompanyLicense] NVARCHAR(255) NULL,
	[CompanyName] NVARCHAR(255) NULL,
	[config] NVARCHAR(MAX) NULL,
	[country] NVARCHAR(255) NULL,
	[CurrLocLanguageFID] INT NULL,
	[DBID] NVARCHAR(255) NULL,
	[DBName] NVARCHAR(255) NULL,
	[Email] NVARCHAR(255) NULL,
	[ExpirationDate] DATETIME NULL,
	[ExpirationInfiniteCheck] NVARCHAR(255) NULL,
	[FullName] NVARCHAR(255) NULL,
	[IsActive] BIT NOT NULL DEFAULT 0,
	[IsAPIUser] BIT NOT NULL DEFAULT 0,
	[isAutoAssign] BIT NOT NULL DEFAULT 0,
	[IsInactive] BIT NOT NULL DEFAULT 0,
	[isLDAP] BIT NOT NULL DEFAULT 0,
	[isLogin] BIT NOT NULL DEFAULT 0,
	[isMobileUser] BIT NOT NULL DEFAULT 0,
	[isNewPassword] BIT NOT NULL DEFAULT 0,
	[isObbenixUser] BIT NOT NULL DEFAULT 0,
	[sspi] BIT NOT NULL DEFAULT 0,
	[isSysInform] BIT NOT NULL DEFAULT 0,
	[isWebUser] BIT NOT NULL DEFAULT 0,
	[Language] INT NULL,
	[LastClientGUID] UNIQUEIDENTIFIER NULL,
	[LastClientTime] DATETIME NULL,
	[LastLoginClientTime] DATETIME NULL,
	[LastLoginTime] DATETIME NULL,
	[lastPasswordChange] NVARCHAR(255) NULL,
	[LastPasswordChangeDate] DATETIME NULL,
	[LicenseName] NVARCHAR(255) NULL,
	[Login] NVARCHAR(255) NULL,
	[LogInName] NVARCHAR(255) NULL,
	[maintenance] NVARCHAR(255) NULL,
	[manageID] INT NULL,
	[mobilePhone] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[normalWorking] NVARCHAR(255) NULL,
	[PassHash] NVARCHAR(255) NULL,
	[Password] NVARCHAR(255) NULL,
	[passwordReleased] NVARCHAR(255) NULL,
	[privateEMail] NVARCHAR(255) NULL,
	[Remarks] NVARCHAR(255) NULL,
	[Salt] NVARCHAR(255) NULL,
	[sar] NVARCHAR(MAX) NULL,
	[SarCheck] NVARCHAR(255) NULL,
	[SarCheck2] NVARCHAR(255) NULL,
	[street] NVARCHAR(255) NULL,
	[SyncTime] DATETIME NULL,
	[SystemAccount] INT NULL,
	[title] NVARCHAR(255) NULL,
	[UseDefClientCheck] BIT NOT NULL DEFAULT 0,
	[UseGroupLicence] BIT NOT NULL DEFAULT 0,
	[UseGroupLicense] BIT NOT NULL DEFAULT 0,
	[userCustomSettings] NVARCHAR(255) NULL,
	[userData] NVARCHAR(255) NULL,
	[userDataSalt] NVARCHAR(255) NULL,
	[UserFID] INT NULL,
	[UserGroupFID] INT NULL,
	[userGroupID] INT NULL,
	[userGroupName] NVARCHAR(255) NULL,
	[userLogin] NVARCHAR(255) NULL,
	[UserType] NVARCHAR(255) NULL,
	[zipCode] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Client') IS NULL
CREATE TABLE [Client] (
	[ClientID] INT IDENTITY(1,1) PRIMARY KEY,
	[Address1] NVARCHAR(255) NULL,
	[AllowArchivingOfAccounts] BIT NOT NULL DEFAULT 0,
	[AllowBookClosedFY] BIT NOT NULL DEFAULT 0,
	[AssignedUsers] NVARCHAR(255) NULL,
	[BackupOwner] NVARCHAR(255) NULL,
	[backupTS] NVARCHAR(255) NULL,
	[buildNumber] NVARCHAR(255) NULL,
	[CatDir] NVARCHAR(255) NULL,
	[CatDirServer] NVARCHAR(255) NULL,
	[CHANGEDATETIME] DATETIME NULL,
	[CHANGEUSERID] INT NULL,
	[City] NVARCHAR(255) NULL,
	[Client] UNIQUEIDENTIFIER NULL,
	[ClientConfig] INT NULL,
	[CLIENTCREATIONDATE] DATETIME NULL,
	[ClientFID] INT NULL,
	[clientNumber] NVARCHAR(255) NULL,
	[ClientVersion] NVARCHAR(255) NULL,
	[Code] NVARCHAR(255) NULL,
	[Config] VARBINARY(MAX) NULL,
	[countryID] INT NULL,
	[CreateDate] DATETIME NULL,
	[creationDate] DATETIME NULL,
	[csClientId] INT NULL,
	[csClientName] NVARCHAR(255) NULL,
	[Database] NVARCHAR(255) NULL,
	[DateTimeValue] DATETIME NULL,
	[DefaultPrinter] NVARCHAR(255) NULL,
	[DiscountSwissRounded] BIT NOT NULL DEFAULT 0,
	[ExportDate] DATETIME NULL,
	[FiscalyearDateFrom] DATETIME NULL,
	[FiscalyearDateUntil] DATETIME NULL,
	[FolderName] NVARCHAR(255) NULL,
	[Guid] UNIQUEIDENTIFIER NULL,
	[ID_ClientAllowDocBook] BIT NOT NULL DEFAULT 0,
	[ID_ClientCreateSlibVersion] NVARCHAR(255) NULL,
	[ID_ClientKeyDate] DATETIME NULL,
	[ID_ClientSlibVersion] NVARCHAR(255) NULL,
	[InvestorFID] INT NULL,
	[IP] NVARCHAR(255) NULL,
	[IsCheckInvoiceNumLimit] BIT NOT NULL DEFAULT 0,
	[IsCheckPartyPaymentMethod] BIT NOT NULL DEFAULT 0,
	[IsDocMultiMode] BIT NOT NULL DEFAULT 0,
	[isTemplate] BIT NOT NULL DEFAULT 0,
	[KCSwissRounded] BIT NOT NULL DEFAULT 0,
	[lastTimestamp] NVARCHAR(255) NULL,
	[LASTVERIFYVERSION] NVARCHAR(255) NULL,
	[LastVersionUpdate] DATETIME NULL,
	[Locked] BIT NOT NULL DEFAULT 0,
	[Logo] NVARCHAR(255) NULL,
	[MachineKeyHash] NVARCHAR(255) NULL,
	[mandantID] INT NULL,
	[modifyDate] DATETIME NULL,
	[Name] NVARCHAR(255) NULL,
	[Name1] NVARCHAR(255) NULL,
	[PassKey] NVARCHAR(255) NULL,
	[Password] NVARCHAR(255) NULL,
	[person] NVARCHAR(255) NULL,
	[Program] NVARCHAR(255) NULL,
	[remarks] NVARCHAR(255) NULL,
	[Server] NVARCHAR(255) NULL,
	[ShowAllLastTransaction] BIT NOT NULL DEFAULT 0,
	[Status] INT NULL,
	[Street] NVARCHAR(255) NULL,
	[telephone] NVARCHAR(255) NULL,
	[Text] NVARCHAR(MAX) NULL,
	[Type] NVARCHAR(255) NULL,
	[TzClientID] INT NULL,
	[uIDDSN] NVARCHAR(255) NULL,
	[vatAgreed] NVARCHAR(255) NULL,
	[vatNumber] NVARCHAR(255) NULL,
	[VatPaymentBased] BIT NOT NULL DEFAULT 0,
	[VatRequired] BIT NOT NULL DEFAULT 0,
	[VatSimplefied] BIT NOT NULL DEFAULT 0,
	[VATSwissRounded] BIT NOT NULL DEFAULT 0,
	[Version] NVARCHAR(255) NULL,
	[WebAccess] BIT NOT NULL DEFAULT 0,
	[Zip] NVARCHAR(255) NULL,
	[ZipCode] NVARCHAR(255) NULL,
	[incSalesInvFreeNum] BIT NOT NULL DEFAULT 0,
	[incPurchaseInvFreeNum] BIT NOT NULL DEFAULT 0,
	[autoCreateCCPosting] BIT NOT NULL DEFAULT 0
)
GO

-- A client's named settings (the REST server's settings routes: a name and its JSON text).
IF OBJECT_ID(N'ClientSettings') IS NULL
CREATE TABLE [ClientSettings] (
	[ClientFID] INT NOT NULL,
	[Name] NVARCHAR(255) NOT NULL,
	[Value] NVARCHAR(MAX) NULL,
	PRIMARY KEY ([ClientFID], [Name])
)
GO

IF OBJECT_ID(N'UserClient') IS NULL
CREATE TABLE [UserClient] (
	[userClientID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccessLAccount] INT NULL,
	[AccessLAutomaticProcesses] BIT NOT NULL DEFAULT 0,
	[AccessLLedger] BIT NOT NULL DEFAULT 0,
	[AccessLMaster] BIT NOT NULL DEFAULT 0,
	[AccessLSalary] BIT NOT NULL DEFAULT 0,
	[AccessLWaterfall] BIT NOT NULL DEFAULT 0,
	[adminLevel] INT NULL,
	[ClientFID] INT NULL,
	[Compenserate] BIT NOT NULL DEFAULT 0,
	[Config] NVARCHAR(MAX) NULL,
	[ConvertOrigAmountTo1StRepCurr] BIT NOT NULL DEFAULT 0,
	[creditorAccess] NVARCHAR(255) NULL,
	[dateOfLastUse] DATETIME NULL,
	[debitorAccess] NVARCHAR(255) NULL,
	[defaultConfigID] INT NULL,
	[defaultFiscalYearID] INT NULL,
	[defaultVATPeriodID] INT NULL,
	[dmsProfileID] INT NULL,
	[FiscalYearFID] INT NULL,
	[IsBookkeepingLog] BIT NOT NULL DEFAULT 0,
	[IsCheckLog] BIT NOT NULL DEFAULT 0,
	[isDeclarationer] BIT NOT NULL DEFAULT 0,
	[isHidden] BIT NOT NULL DEFAULT 0,
	[isLocked] BIT NOT NULL DEFAULT 0,
	[IsNotValueDay] BIT NOT NULL DEFAULT 0,
	[IsPrintLog] BIT NOT NULL DEFAULT 0,
	[isReadOnly] BIT NOT NULL DEFAULT 0,
	[IsReportLog] BIT NOT NULL DEFAULT 0,
	[isWriteOnly] BIT NOT NULL DEFAULT 0,
	[LanguageID] INT NULL,
	[lastChanged] NVARCHAR(255) NULL,
	[LastLoginTime] DATETIME NULL,
	[LastLoginTimeCheck] NVARCHAR(255) NULL,
	[LockedClientID] INT NULL,
	[loginTime] DATETIME NULL,
	[LogonLast] NVARCHAR(255) NULL,
	[panelSettings] NVARCHAR(255) NULL,
	[PermBookFI] NVARCHAR(255) NULL,
	[PermBookPurchase] NVARCHAR(255) NULL,
	[PermBookSales] NVARCHAR(255) NULL,
	[RecentClientIndex] NVARCHAR(255) NULL,
	[RepLanguageFID] INT NULL,
	[UseControlCenter] BIT NOT NULL DEFAULT 0,
	[USEDMSVIEWER] BIT NOT NULL DEFAULT 0,
	[USEEINVOICE] BIT NOT NULL DEFAULT 0,
	[userAccountID] INT NULL,
	[UserClientFID] INT NULL,
	[UserCreationTime] DATETIME NULL,
	[UserCreationTimeCheck] NVARCHAR(255) NULL,
	[UserFID] INT NULL,
	[UserGroupFID] INT NULL,
	[UserGroupFIDCheck] NVARCHAR(255) NULL,
	[useTime] DATETIME NULL,
	[useObbenixScan] BIT NOT NULL DEFAULT 0,
	[useDocuWare] BIT NOT NULL DEFAULT 0,
	[VatPeriodFID] INT NULL
)
GO

IF OBJECT_ID(N'LocLanguage') IS NULL
CREATE TABLE [LocLanguage] (
	[locLanguageID] INT IDENTITY(1,1) PRIMARY KEY,
	[Language] NVARCHAR(255) NULL,
	[LocLanguage_GUID] UNIQUEIDENTIFIER NULL,
	[Name] NVARCHAR(255) NULL,
	[StringID] INT NULL,
	[Version] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Localization') IS NULL
CREATE TABLE [Localization] (
	[localizationID] UNIQUEIDENTIFIER PRIMARY KEY,
	[LangID] INT NULL,
	[locLanguageFID] INT NULL,
	[StringID] INT NULL,
	[text] NVARCHAR(MAX) NULL,
	[tooltip] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'LocTreeItem') IS NULL
CREATE TABLE [LocTreeItem] (
	[locTreeItemID] INT IDENTITY(1,1) PRIMARY KEY,
	[date] DATETIME NULL,
	[Deleted] BIT NOT NULL DEFAULT 0,
	[InheritDesc] BIT NOT NULL DEFAULT 0,
	[LastEdit] DATETIME NULL,
	[locTreeItemFID] INT NULL,
	[module] INT NULL,
	[Name] NVARCHAR(255) NULL,
	[Parent] INT NULL,
	[Predecessor] INT NULL,
	[RangeMaxID] INT NULL,
	[RangeMinID] INT NULL,
	[StringID] INT NULL,
	[version] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'FiscalYear') IS NULL
CREATE TABLE [FiscalYear] (
	[FiscalYearID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccountingKindFID] INT NULL,
	[BudgetSet] NVARCHAR(255) NULL,
	[CFyName] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[ClosedFlag] BIT NOT NULL DEFAULT 0,
	[Code] NVARCHAR(255) NULL,
	[CURRENCYID] INT NULL,
	[DateFrom] DATETIME NULL,
	[DateUntil] DATETIME NULL,
	[DefaultDocumentNumberFID] INT NULL,
	[DefBudgetFID] INT NULL,
	[defNumberRange_FID] INT NULL,
	[DefPreyearBudgetFID] INT NULL,
	[Description] NVARCHAR(255) NULL,
	[DocDateFrom] DATETIME NULL,
	[DocDateUntil] DATETIME NULL,
	[DocumClientFID] INT NULL,
	[FirmFID] INT NULL,
	[fiscalYear] NVARCHAR(255) NULL,
	[FiskalValuation] DATETIME NULL,
	[fyBudgetFID] INT NULL,
	[Instance] NVARCHAR(255) NULL,
	[IsDefault] INT NULL,
	[ModifiedAt] DATETIME NULL,
	[ModifiedBy] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[Number] INT NULL,
	[PERIODEID] INT NULL,
	[PostingFrom] DATETIME NULL,
	[PostNumRangeID] INT NULL,
	[PrevFiscalYearID] INT NULL,
	[PreviousFiscalYear] NVARCHAR(255) NULL,
	[ResultAccountFID] INT NULL,
	[Text] NVARCHAR(MAX) NULL,
	[tz_UseForDocImport] BIT NOT NULL DEFAULT 0,
	[UseDailyRates] BIT NOT NULL DEFAULT 0,
	[ValuationFrom] DATETIME NULL,
	[ValuationTo] DATETIME NULL,
	[WorkingYear] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'TemplateSettings') IS NULL
CREATE TABLE [TemplateSettings] (
	[ID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[body] NVARCHAR(MAX) NULL,
	[ClientFID] INT NULL,
	[FormFID] INT NULL,
	[Name] NVARCHAR(255) NULL,
	[Prio] NVARCHAR(255) NULL,
	[SettingsBinary] NVARCHAR(MAX) NULL,
	[SettingsName] NVARCHAR(255) NULL,
	[SettingsValue] NVARCHAR(MAX) NULL,
	[TemplateSettingsType] INT NULL,
	[type] INT NULL,
	[UserAccountFID] INT NULL,
	[UserClientFID] INT NULL,
	[UserFID] INT NULL
)
GO

IF OBJECT_ID(N'Account') IS NULL
CREATE TABLE [Account] (
	[AccountID] INT IDENTITY(1,1) PRIMARY KEY,
	[Aac] NVARCHAR(255) NULL,
	[accName] NVARCHAR(255) NULL,
	[AccountGroupFID] INT NULL,
	[AccountNo] NVARCHAR(255) NULL,
	[accSubDescr] NVARCHAR(255) NULL,
	[AccTypeFID] INT NULL,
	[actID] INT NULL,
	[BookValue] NVARCHAR(255) NULL,
	[ceAccountFID] INT NULL,
	[ceCurrencyFID] INT NULL,
	[COATreeViewFID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[CompareFID] INT NULL,
	[CurrBalance] DECIMAL(19,4) NULL,
	[Currency] INT NULL,
	[CurrencyFID] INT NULL,
	[DebitOB] DECIMAL(19,4) NULL,
	[ExternAccountNumber] INT NULL,
	[FiscalYearStartingBalance] DECIMAL(19,4) NULL,
	[InclInValuation] BIT NOT NULL DEFAULT 0,
	[IsCashOrBankAccountAssigned] BIT NOT NULL DEFAULT 0,
	[IsCCRequired] BIT NOT NULL DEFAULT 0,
	[IsClosed] BIT NOT NULL DEFAULT 0,
	[IsDebt] BIT NOT NULL DEFAULT 0,
	[IsLiquidity] BIT NOT NULL DEFAULT 0,
	[IsMoneyAcc] BIT NOT NULL DEFAULT 0,
	[ManualDebitCredit] INT NULL,
	[MinBal] DECIMAL(19,4) NULL,
	[Name] NVARCHAR(255) NULL,
	[Name2] NVARCHAR(255) NULL,
	[NoAccDetails] BIT NOT NULL DEFAULT 0,
	[NoDirectPosting] BIT NOT NULL DEFAULT 0,
	[NoZeroPrint] NVARCHAR(255) NULL,
	[OrigValue] NVARCHAR(255) NULL,
	[PartnerFID] INT NULL,
	[PID] INT NULL,
	[PrimaryAccountCode] INT NULL,
	[RemoteBalance] DECIMAL(19,4) NULL,
	[SchedulingAccount] BIT NOT NULL DEFAULT 0,
	[StartBal] DECIMAL(19,4) NULL,
	[StartingBalance] DECIMAL(19,4) NULL,
	[StartingBalanceFC] DECIMAL(19,4) NULL,
	[vatFID] INT NULL
)
GO

IF OBJECT_ID(N'AccountArea') IS NULL
CREATE TABLE [AccountArea] (
	[accAreaID] INT IDENTITY(1,1) PRIMARY KEY,
	[accountAreaBalanceOrNominal] BIT NOT NULL DEFAULT 0,
	[areClientFID] INT NULL,
	[areID] INT NULL,
	[areIsEBanking] BIT NOT NULL DEFAULT 0,
	[BalanceOrNominal] BIT NOT NULL DEFAULT 0,
	[C] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[ClientID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[IsDeleted] BIT NOT NULL DEFAULT 0,
	[Name] NVARCHAR(255) NULL,
	[Sequence] NVARCHAR(255) NULL,
	[UsePrintColumnText] BIT NOT NULL DEFAULT 0
)
GO

IF OBJECT_ID(N'AccountType') IS NULL
CREATE TABLE [AccountType] (
	[AccountTypeID] INT IDENTITY(1,1) PRIMARY KEY,
	[creditDebit] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Assignment') IS NULL
CREATE TABLE [Assignment] (
	[AssignmentID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccountID] INT NULL,
	[asgAccountFID] INT NULL,
	[asgCreditAccFID] INT NULL,
	[asgDebitAccFID] INT NULL,
	[asgInvoiceFID] INT NULL,
	[asgVATKeyFID] INT NULL,
	[CapitalPartnerFID] INT NULL,
	[COATreeViewFID] INT NULL,
	[ContentType] NVARCHAR(255) NULL,
	[DepreciationFID] INT NULL,
	[DisplayName] NVARCHAR(255) NULL,
	[DocumentID] INT NULL,
	[DocumentLinkKey] NVARCHAR(255) NULL,
	[InterestFID] INT NULL,
	[LiquidityGroupFID] INT NULL,
	[PrivatePartnerFID] INT NULL,
	[URI] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'AutoText') IS NULL
CREATE TABLE [AutoText] (
	[AutoTextID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ClientFID] INT NULL,
	[Text] NVARCHAR(MAX) NULL
)
GO

IF OBJECT_ID(N'Balance') IS NULL
CREATE TABLE [Balance] (
	[BalanceID] INT IDENTITY(1,1) PRIMARY KEY,
	[Aac] NVARCHAR(255) NULL,
	[AccountFID] INT NULL,
	[AmountCredit] DECIMAL(19,4) NULL,
	[AmountCreditFC] DECIMAL(19,4) NULL,
	[AmountDebit] DECIMAL(19,4) NULL,
	[AmountDebitFC] DECIMAL(19,4) NULL,
	[Balance] DECIMAL(19,4) NULL,
	[BalanceCF] DECIMAL(19,4) NULL,
	[BalanceFC] DECIMAL(19,4) NULL,
	[BeginBalance] DECIMAL(19,4) NULL,
	[COAAccountTemplateID] INT NULL,
	[DiffCreditLocAmount] DECIMAL(19,4) NULL,
	[DiffDebitLocAmount] DECIMAL(19,4) NULL,
	[FiscalYearFID] INT NULL,
	[ForeignBeginBalance] DECIMAL(19,4) NULL,
	[ForeignOpenedBalance] DECIMAL(19,4) NULL,
	[IsEmpty] BIT NOT NULL DEFAULT 0,
	[NumCredit] INT NULL,
	[NumDebit] INT NULL,
	[OpenedBalance] DECIMAL(19,4) NULL,
	[ResultCFCreditAmount] DECIMAL(19,4) NULL,
	[ResultCFDebitAmount] DECIMAL(19,4) NULL,
	[ValuatedBalance] DECIMAL(19,4) NULL
)
GO

IF OBJECT_ID(N'Bank') IS NULL
CREATE TABLE [Bank] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[BankCode] NVARCHAR(255) NULL,
	[BCNumber] NVARCHAR(255) NULL,
	[BIC] NVARCHAR(255) NULL,
	[BnkCode] NVARCHAR(255) NULL,
	[bnkInvCountryFID] INT NULL,
	[bnkPostNo] NVARCHAR(255) NULL,
	[ClearingNumber] NVARCHAR(255) NULL,
	[Client] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[ClientID] INT NULL,
	[CltID] INT NULL,
	[code] NVARCHAR(255) NULL,
	[city] NVARCHAR(255) NULL,
	[zipCode] NVARCHAR(255) NULL,
	[address] NVARCHAR(255) NULL,
	[postAddress] NVARCHAR(255) NULL,
	[CustomerNo] NVARCHAR(255) NULL,
	[Description] NVARCHAR(255) NULL,
	[DirectoryEntry] NVARCHAR(255) NULL,
	[Label] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[Reference] NVARCHAR(255) NULL,
	[RegularValueID] INT NULL,
	[ShortName] NVARCHAR(255) NULL,
	[SWIFTCode] NVARCHAR(255) NULL,
	[Trainee] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'BankAccount') IS NULL
CREATE TABLE [BankAccount] (
	[BankAccountID] INT IDENTITY(1,1) PRIMARY KEY,
	[accLocalNoteFID] INT NULL,
	[AccountFID] INT NULL,
	[AccountID] INT NULL,
	[AccountNumber] NVARCHAR(255) NULL,
	[BankFID] INT NULL,
	[BankID] INT NULL,
	[ClientFID] INT NULL,
	[COAAccountTemplateID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[CreditorIdentification] NVARCHAR(255) NULL,
	[esrNum] NVARCHAR(255) NULL,
	[expectedDirection] INT NULL,
	[GiroParticipantNumber] NVARCHAR(255) NULL,
	[iban] NVARCHAR(255) NULL,
	[IsDeleted] BIT NOT NULL DEFAULT 0,
	[IsInactive] BIT NOT NULL DEFAULT 0,
	[name] NVARCHAR(255) NULL,
	[PostalAccountNumber] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'BankConnectionSettings') IS NULL
CREATE TABLE [BankConnectionSettings] (
	[BankConnectionSettingsID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ClientFID] INT NULL,
	[name] NVARCHAR(255) NULL,
	[Server] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'BankLink') IS NULL
CREATE TABLE [BankLink] (
	[BankLinkID] INT IDENTITY(1,1) PRIMARY KEY,
	[ReferenceData] NVARCHAR(255) NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL
)
GO

IF OBJECT_ID(N'Budget') IS NULL
CREATE TABLE [Budget] (
	[BudgetID] INT IDENTITY(1,1) PRIMARY KEY,
	[BudgetFlag] BIT NOT NULL DEFAULT 0,
	[Comment] NVARCHAR(255) NULL,
	[FiscalYearFID] INT NULL,
	[IsDefault] BIT NOT NULL DEFAULT 0,
	[Name] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'BudgetPeriod') IS NULL
CREATE TABLE [BudgetPeriod] (
	[BudgetPeriodID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccountFID] INT NULL,
	[Amount] DECIMAL(19,4) NULL,
	[AmountNo] DECIMAL(19,4) NULL,
	[bprCCTemplateFID] INT NULL,
	[bprID] INT NULL,
	[BudgetFID] INT NULL,
	[BudgetScenarioFID] INT NULL,
	[COAAccountTemplateID] INT NULL,
	[CostCenterFID] INT NULL,
	[PeriodDate] DATETIME NULL,
	[SetFID] INT NULL
)
GO

IF OBJECT_ID(N'COA') IS NULL
CREATE TABLE [COA] (
	[COAID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[coaIsMaster] BIT NOT NULL DEFAULT 0,
	[coaName] NVARCHAR(255) NULL,
	[CreationDate] DATETIME NULL,
	[ID_COAName] NVARCHAR(255) NULL,
	[ID_COASortRule] BIT NOT NULL DEFAULT 0,
	[Image] NVARCHAR(255) NULL,
	[IsActive] BIT NOT NULL DEFAULT 0,
	[IsDefault] BIT NOT NULL DEFAULT 0,
	[IsFolder] BIT NOT NULL DEFAULT 0,
	[IsMaster] BIT NOT NULL DEFAULT 0,
	[IsReferenced] BIT NOT NULL DEFAULT 0,
	[masterAccounts] BIT NOT NULL DEFAULT 0,
	[Name] NVARCHAR(255) NULL,
	[Principal] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'COAGridColumn') IS NULL
CREATE TABLE [COAGridColumn] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[balanceTitle] NVARCHAR(255) NULL,
	[BalCarriedFwd] BIT NOT NULL DEFAULT 0,
	[BudgetScenarioFID] INT NULL,
	[ClientFID] INT NULL,
	[COAGridColTypeFID] INT NULL,
	[coaTreeViewFId] INT NULL,
	[DateFrom] DATETIME NULL,
	[DateUntil] DATETIME NULL,
	[fiscalYearId] INT NULL,
	[formatString] NVARCHAR(255) NULL,
	[ID_COAGridColumnBaseColID] INT NULL,
	[ID_COAGridColumnFromID] INT NULL,
	[ID_COAGridColumnFromIDString] NVARCHAR(255) NULL,
	[ID_COAGridColumnRepColID] INT NULL,
	[ID_COAGridColumnSeparatorColumn] BIT NOT NULL DEFAULT 0,
	[isCFIColumn] BIT NOT NULL DEFAULT 0,
	[isPercentage] BIT NOT NULL DEFAULT 0,
	[ItemNo] NVARCHAR(255) NULL,
	[jokerDateFrom] NVARCHAR(255) NULL,
	[jokerDateTo] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[plainTitle] NVARCHAR(255) NULL,
	[Position] INT NULL,
	[PrevYearBudget] BIT NOT NULL DEFAULT 0,
	[PrintText] NVARCHAR(255) NULL,
	[Text] NVARCHAR(MAX) NULL
)
GO

IF OBJECT_ID(N'COATreeView') IS NULL
CREATE TABLE [COATreeView] (
	[COATreeViewID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccAreaFID] INT NULL,
	[AccLayoutTypePath] NVARCHAR(255) NULL,
	[AccountFID] INT NULL,
	[AccTypeFID] INT NULL,
	[ChangedTimestamp] DATETIME NULL,
	[ChangedUserFID] INT NULL,
	[CoaFID] INT NULL,
	[COAAccountTemplateID] INT NULL,
	[COAID] INT NULL,
	[COATreeViewIDPos] INT NULL,
	[COATreeViewIDTreeView] INT NULL,
	[COATreeViewParentFID_l] INT NULL,
	[COAType] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[CompareFID] INT NULL,
	[COTACOTACategory] NVARCHAR(255) NULL,
	[COTAID] INT NULL,
	[DataNodeReference] NVARCHAR(255) NULL,
	[DescCount] INT NULL,
	[Description] NVARCHAR(255) NULL,
	[enumDesc1] NVARCHAR(255) NULL,
	[enumDesc2] NVARCHAR(255) NULL,
	[enumKeyId] NVARCHAR(255) NULL,
	[ExternAccountNumber] INT NULL,
	[fkCOATreeViewID] INT NULL,
	[GroupFID] INT NULL,
	[Grouping] NVARCHAR(255) NULL,
	[GroupOnMainScreen] INT NULL,
	[ID_COATreeViewCOAID] INT NULL,
	[ID_COATreeViewID] INT NULL,
	[ID_COATreeViewModelKind] NVARCHAR(255) NULL,
	[isCredit] BIT NOT NULL DEFAULT 0,
	[KeyCode] NVARCHAR(255) NULL,
	[KeyState] INT NULL,
	[Name] NVARCHAR(255) NULL,
	[Name2] NVARCHAR(255) NULL,
	[NameEnglish] NVARCHAR(255) NULL,
	[NameGerman] NVARCHAR(255) NULL,
	[nextID] INT NULL,
	[Order] NVARCHAR(255) NULL,
	[orderID] INT NULL,
	[ParentCOATreeViewFID] INT NULL,
	[ParentGroupFID] INT NULL,
	[ParentID] INT NULL,
	[Position] NVARCHAR(255) NULL,
	[PreviousFID] INT NULL,
	[remarks] NVARCHAR(255) NULL,
	[Sequence] NVARCHAR(255) NULL,
	[shortName] NVARCHAR(255) NULL,
	[SNr] NVARCHAR(255) NULL,
	[tcfAccArFID] INT NULL,
	[tcfCoaFID] INT NULL,
	[TreeNum] INT NULL,
	[Type] TINYINT NULL,
	[noAccBalance] BIT NOT NULL DEFAULT 0,
	[isInvisible] BIT NOT NULL DEFAULT 0,
	[name2usage] BIT NOT NULL DEFAULT 0
)
GO

IF OBJECT_ID(N'COATreeViewState') IS NULL
CREATE TABLE [COATreeViewState] (
	[COATreeViewStateID] INT IDENTITY(1,1) PRIMARY KEY,
	[ChartOfAccountsViewFID] INT NULL,
	[COATreeViewFID] INT NULL,
	[COATreeViewID] INT NULL,
	[COATreeViewIDEditItem] NVARCHAR(255) NULL,
	[COAView] NVARCHAR(255) NULL,
	[fkfCOAViewID] INT NULL,
	[ID_COATreeViewStateExpanded] BIT NOT NULL DEFAULT 0,
	[ID_COATreeViewStateID] INT NULL,
	[IsCollapsed] BIT NOT NULL DEFAULT 0,
	[State] NVARCHAR(255) NULL,
	[viewFID] INT NULL
)
GO

IF OBJECT_ID(N'COAView') IS NULL
CREATE TABLE [COAView] (
	[COAViewID] INT IDENTITY(1,1) PRIMARY KEY,
	[COAFID] INT NULL,
	[Name] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'CostCenter') IS NULL
CREATE TABLE [CostCenter] (
	[CostCenterID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccMethodFlag] BIT NOT NULL DEFAULT 0,
	[Class] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[ClientID] INT NULL,
	[COCCode] NVARCHAR(255) NULL,
	[Code] NVARCHAR(255) NULL,
	[Comment] NVARCHAR(255) NULL,
	[completeMethod] BIT NOT NULL DEFAULT 0,
	[CostCenterClientFID] INT NULL,
	[CostCenterDescription] NVARCHAR(255) NULL,
	[CostCenterGroupFID] INT NULL,
	[CostCenterIsCU] BIT NOT NULL DEFAULT 0,
	[CostCenterIsGroup] BIT NOT NULL DEFAULT 0,
	[CostCenterParentFID] INT NULL,
	[CostCenterType] NVARCHAR(255) NULL,
	[Description] NVARCHAR(255) NULL,
	[GroupFID] INT NULL,
	[IDNumber] NVARCHAR(255) NULL,
	[IsDeactivated] BIT NOT NULL DEFAULT 0,
	[IsEmpty] BIT NOT NULL DEFAULT 0,
	[IsGroup] BIT NOT NULL DEFAULT 0,
	[IsIncome] BIT NOT NULL DEFAULT 0,
	[IsInterim] BIT NOT NULL DEFAULT 0,
	[IsMethod] BIT NOT NULL DEFAULT 0,
	[IsProject] BIT NOT NULL DEFAULT 0,
	[Name] NVARCHAR(255) NULL,
	[ParentId] INT NULL,
	[SiblingId] INT NULL,
	[SrcClientID] INT NULL,
	[SubTreeFlag] BIT NOT NULL DEFAULT 0,
	[SuperID] INT NULL,
	[T] BIT NOT NULL DEFAULT 0,
	[UserID] INT NULL,
	[startDate] DATETIME NULL,
	[endDate] DATETIME NULL,
	[zComplete] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'CostCenterMethod') IS NULL
CREATE TABLE [CostCenterMethod] (
	[CostCenterMethodID] INT IDENTITY(1,1) PRIMARY KEY,
	[ChildID] INT NULL,
	[ControllingCostCenter] INT NULL,
	[CostCenterChildFID] INT NULL,
	[CostCenterID] INT NULL,
	[CostCenterMasterFID] INT NULL,
	[MasterID] INT NULL,
	[MethodID] INT NULL,
	[Percentage] DECIMAL(19,4) NULL,
	[PreferedCostCenter] INT NULL,
	[Sequence] NVARCHAR(255) NULL,
	[SourceCostCenterID] INT NULL,
	[Weight] DECIMAL(19,4) NULL
)
GO

IF OBJECT_ID(N'CounterDetail') IS NULL
CREATE TABLE [CounterDetail] (
	[counterDetID] INT IDENTITY(1,1) PRIMARY KEY,
	[Aac] NVARCHAR(255) NULL,
	[AccountFID] INT NULL,
	[AccountingFID] INT NULL,
	[COATreeViewFID] INT NULL,
	[COATreeViewIDCOATreeViewAccount] INT NULL,
	[COATreeViewIDCOATreeViewHeader] NVARCHAR(255) NULL,
	[CounterFID] INT NULL,
	[CounterLevel] INT NULL,
	[CounterpartFID] INT NULL,
	[IncludeExclude] BIT NOT NULL DEFAULT 0,
	[State] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Country') IS NULL
CREATE TABLE [Country] (
	[CountryID] INT IDENTITY(1,1) PRIMARY KEY,
	[Caption] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[cntID] INT NULL,
	[cntKFZKZ] NVARCHAR(255) NULL,
	[countryFID] INT NULL,
	[code] NVARCHAR(255) NULL,
	[CountryName] NVARCHAR(255) NULL,
	[IsDefaultLanguageFID] INT NULL,
	[tz_ID] INT NULL
)
GO

IF OBJECT_ID(N'Creditor') IS NULL
CREATE TABLE [Creditor] (
	[CreditorID] INT IDENTITY(1,1) PRIMARY KEY,
	[AdrID] INT NULL,
	[ceDefaultPayTermFID] INT NULL,
	[cePartyFID] INT NULL,
	[DefaultAccountFID] INT NULL,
	[GAccID] INT NULL,
	[InvoiceID] UNIQUEIDENTIFIER NULL,
	[PartyFID] INT NULL,
	[PartyID] INT NULL,
	[PayChgDate] DATETIME NULL,
	[PayChgUser] NVARCHAR(255) NULL,
	[PayMethodFID] INT NULL,
	[PayTermFID] INT NULL,
	[PayTermID] INT NULL,
	[PrID] INT NULL,
	[tz_CreditorCurrencyFID] INT NULL,
	[tz_CreditorPartyFID] INT NULL,
	[tz_CreditorPaymentTermFID] INT NULL,
	[tz_CreditorPayMethodFID] INT NULL
)
GO

IF OBJECT_ID(N'CriteriaField') IS NULL
CREATE TABLE [CriteriaField] (
	[CriteriaFieldID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[Dataview_FID] INT NULL,
	[dataViewID] UNIQUEIDENTIFIER NULL,
	[firstValue] NVARCHAR(255) NULL,
	[itemFID] INT NULL,
	[lastValue] NVARCHAR(255) NULL,
	[singleValue] NVARCHAR(255) NULL,
	[FiscalYearFID] INT NULL,
	[Number] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Currency') IS NULL
CREATE TABLE [Currency] (
	[CurrencyID] INT IDENTITY(1,1) PRIMARY KEY,
	[Aac1] NVARCHAR(255) NULL,
	[Aac2] NVARCHAR(255) NULL,
	[AccountFID] INT NULL,
	[AccountFIDFX] INT NULL,
	[AccountReceivable] INT NULL,
	[CachedGainFID] INT NULL,
	[CachedLossFID] INT NULL,
	[CachedRate] DECIMAL(19,4) NULL,
	[ceFID] INT NULL,
	[ceLocRoundingUnit] DECIMAL(19,4) NULL,
	[ClientFID] INT NULL,
	[COAAccountIDNegative] NVARCHAR(255) NULL,
	[COAAccountIDPositive] NVARCHAR(255) NULL,
	[CurrencyFID] INT NULL,
	[CurrencyName] NVARCHAR(255) NULL,
	[CurrencyUnit] DECIMAL(19,4) NULL,
	[CurrSwitchCode] INT NULL,
	[CurrSwitchIndex] INT NULL,
	[descr] NVARCHAR(255) NULL,
	[ExchangeRate] DECIMAL(19,4) NULL,
	[ExchBValue] DECIMAL(19,4) NULL,
	[ExchRate] DECIMAL(19,4) NULL,
	[fid] INT NULL,
	[GainLossAccount] INT NULL,
	[Ign] NVARCHAR(255) NULL,
	[IsMoneyAccFX] BIT NOT NULL DEFAULT 0,
	[Iso4217Code] BIT NOT NULL DEFAULT 0,
	[Isocode] NVARCHAR(255) NULL,
	[LongName] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[PID] INT NULL,
	[PrimaryCurrency] NVARCHAR(255) NULL,
	[Rate] DECIMAL(19,4) NULL,
	[rateUnit] NVARCHAR(255) NULL,
	[Rounding] NVARCHAR(255) NULL,
	[ShortName] NVARCHAR(255) NULL,
	[StandardRate] DECIMAL(19,4) NULL,
	[Symbol] NVARCHAR(255) NULL,
	[tz_CurrencyBaseRate] DECIMAL(19,4) NULL,
	[tz_CurrencyClientFID] INT NULL,
	[tz_CurrencyCurrentRate] DECIMAL(19,4) NULL,
	[tz_CurrencyLossGLAccountFID] INT NULL,
	[tz_CurrencyProfitGLAccountFID] INT NULL,
	[tz_CurrencyShortName] NVARCHAR(255) NULL,
	[Unit] DECIMAL(19,4) NULL
)
GO

IF OBJECT_ID(N'CurrencyRate') IS NULL
CREATE TABLE [CurrencyRate] (
	[CurrencyRateID] INT IDENTITY(1,1) PRIMARY KEY,
	[CurrencyFID] INT NULL,
	[DateFrom] DATETIME NULL,
	[ModDate] DATETIME NULL,
	[ModUserID] INT NULL,
	[Rate] DECIMAL(19,4) NULL
)
GO

IF OBJECT_ID(N'DataView') IS NULL
CREATE TABLE [DataView] (
	[dataViewID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ClientFID] INT NULL,
	[Dataview_Guid] UNIQUEIDENTIFIER NULL,
	[DataViewEnumFID] INT NULL,
	[comment] NVARCHAR(255) NULL,
	[Description] NVARCHAR(255) NULL,
	[isDefault] BIT NOT NULL DEFAULT 0,
	[name] NVARCHAR(255) NULL,
	[State] INT NULL,
	[UserFID] INT NULL,
	[topValue] INT NULL,
	[useImmediate] BIT NOT NULL DEFAULT 0,
	[ViewName] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'DataViewReport') IS NULL
CREATE TABLE [DataViewReport] (
	[DataViewReportID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[DataViewEnumFID] INT NULL,
	[ReportBodyFID] INT NULL,
	[UserFID] INT NULL
)
GO

IF OBJECT_ID(N'Debtor') IS NULL
CREATE TABLE [Debtor] (
	[DebtorID] INT IDENTITY(1,1) PRIMARY KEY,
	[AdrID] INT NULL,
	[ceDefaultPayTermFID] INT NULL,
	[cePartyFID] INT NULL,
	[GAccID] INT NULL,
	[maxReminderLevel] INT NULL,
	[PartyFID] INT NULL,
	[PartyID] INT NULL,
	[PayChgDate] DATETIME NULL,
	[PayChgUser] NVARCHAR(255) NULL,
	[PayMethodFID] INT NULL,
	[PayTermID] INT NULL,
	[PrID] INT NULL,
	[tz_DebtorDbCurrencyID] INT NULL,
	[tz_DebtorDbPaymentTermID] INT NULL,
	[tz_DebtorDbPayMethodFID] INT NULL,
	[tz_DebtorPartyFID] INT NULL
)
GO

IF OBJECT_ID(N'DefaultText') IS NULL
CREATE TABLE [DefaultText] (
	[DefaultTextID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[JokerTypeFID] INT NULL,
	[Text] NVARCHAR(MAX) NULL,
	[TextIndex] INT NULL
)
GO

IF OBJECT_ID(N'Depreciation') IS NULL
CREATE TABLE [Depreciation] (
	[depreciationID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[DepreciationNumber] NVARCHAR(255) NULL,
	[DepreciationTypeID] INT NULL,
	[descr] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[shortName] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'ESRDetail') IS NULL
CREATE TABLE [ESRDetail] (
	[ESRDetailID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[InvoiceNumIndex] INT NULL,
	[InvoiceNumLength] INT NULL,
	[PartyNumIndex] INT NULL,
	[PartyNumLength] INT NULL,
	[TrimInvoiceFreeNumber] BIT NOT NULL DEFAULT 0,
	[TrimPartyFreeNumber] BIT NOT NULL DEFAULT 0,
	[UseInvoiceFreeNumber] BIT NOT NULL DEFAULT 0,
	[UsePartyFreeNumber] BIT NOT NULL DEFAULT 0,
	[UseReferenceNumber] BIT NOT NULL DEFAULT 0
)
GO

IF OBJECT_ID(N'FRFormulaItem') IS NULL
CREATE TABLE [FRFormulaItem] (
	[PKey] INT IDENTITY(1,1) PRIMARY KEY,
	[Formula] NVARCHAR(MAX) NULL,
	[TreeViewPKey] INT NULL
)
GO

IF OBJECT_ID(N'FRGroupItem') IS NULL
CREATE TABLE [FRGroupItem] (
	[PKey] INT IDENTITY(1,1) PRIMARY KEY,
	[Separator] BIT NOT NULL DEFAULT 0,
	[TreeViewPKey] INT NULL
)
GO

IF OBJECT_ID(N'FRTree') IS NULL
CREATE TABLE [FRTree] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[FRTreeType] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[Position] INT NULL,
	[SortIndex] NVARCHAR(255) NULL,
	[TreeType] INT NULL,
	[tz_Number] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'FRTreeView') IS NULL
CREATE TABLE [FRTreeView] (
	[FRTreeViewID] INT IDENTITY(1,1) PRIMARY KEY,
	[FRTreeFID] INT NULL,
	[ParentItemFID] INT NULL,
	[ShortName] NVARCHAR(255) NULL,
	[View] INT NULL
)
GO

IF OBJECT_ID(N'GlobalLogin') IS NULL
CREATE TABLE [GlobalLogin] (
	[AppID] NVARCHAR(255) NOT NULL PRIMARY KEY,
	[AppName] NVARCHAR(255) NULL,
	[AppVersion] NVARCHAR(255) NULL,
	[ClientVersion] NVARCHAR(255) NULL,
	[InstallationCode] NVARCHAR(255) NULL,
	[InstanceName] NVARCHAR(255) NULL,
	[IsAPILogin] BIT NOT NULL DEFAULT 0,
	[IsAutoClient] BIT NOT NULL DEFAULT 0,
	[IsSysLogin] BIT NOT NULL DEFAULT 0,
	[isTESTLogin] BIT NOT NULL DEFAULT 0,
	[LocLanguage] NVARCHAR(255) NULL,
	[LoginVersion] NVARCHAR(255) NULL,
	[PassKey] NVARCHAR(255) NULL,
	[Password] NVARCHAR(255) NULL,
	[PID] UNIQUEIDENTIFIER NULL,
	[SetContraAccount] BIT NOT NULL DEFAULT 0,
	[SSO] BIT NOT NULL DEFAULT 0,
	[SSPI] BIT NOT NULL DEFAULT 0,
	[UserName] NVARCHAR(255) NULL,
	[Version] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Interest') IS NULL
CREATE TABLE [Interest] (
	[interestID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[descr] NVARCHAR(255) NULL,
	[InterestTypeID] INT NULL,
	[Name] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'InterestRate') IS NULL
CREATE TABLE [InterestRate] (
	[PKey] INT IDENTITY(1,1) PRIMARY KEY,
	[InterestFID] INT NULL,
	[fromDate] DATETIME NULL,
	[debitInterest] DECIMAL(19,4) NULL,
	[creditInterest] DECIMAL(19,4) NULL
)
GO

IF OBJECT_ID(N'Invoice') IS NULL
CREATE TABLE [Invoice] (
	[InvoiceID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[AccessArea] INT NULL,
	[accruals] NVARCHAR(255) NULL,
	[Active] NVARCHAR(255) NULL,
	[AdrID] INT NULL,
	[Amount] DECIMAL(19,4) NULL,
	[AmountBrutto] DECIMAL(19,4) NULL,
	[amountFC] DECIMAL(19,4) NULL,
	[Authorized] NVARCHAR(255) NULL,
	[authorizerFID] INT NULL,
	[barCode] NVARCHAR(255) NULL,
	[BaseVal] DECIMAL(19,4) NULL,
	[CantBePaid] INT NULL,
	[CashBookType] INT NULL,
	[ceBaseAmount] DECIMAL(19,4) NULL,
	[ceBookingText] NVARCHAR(255) NULL,
	[ceChangeDate] DATETIME NULL,
	[ceChangedByUserFID] INT NULL,
	[ceClientFID] INT NULL,
	[ceCreateDate] DATETIME NULL,
	[ceCreatedByUserFID] INT NULL,
	[ceCurrencyRate] DECIMAL(19,4) NULL,
	[ceDocAmount] DECIMAL(19,4) NULL,
	[ceDueDate] DATETIME NULL,
	[ceEROBlackBoxList] NVARCHAR(255) NULL,
	[ceFID] INT NULL,
	[ceInvoiceDate] DATETIME NULL,
	[ceInvoiceFreeNum] NVARCHAR(255) NULL,
	[ceInvoiceNum] INT NULL,
	[ceIsTempID] BIT NOT NULL DEFAULT 0,
	[ceLastReminderText] NVARCHAR(255) NULL,
	[cePartyNum] INT NULL,
	[cePayMethodFID] INT NULL,
	[cePayTermFID] INT NULL,
	[cePersonRoleFID] INT NULL,
	[cePrePaymentAccountFID] INT NULL,
	[ceReminderFID] INT NULL,
	[ceResponsibleUserFID] INT NULL,
	[ChangedBy] NVARCHAR(255) NULL,
	[Client] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[ClientReference] NVARCHAR(255) NULL,
	[ContraAccount] INT NULL,
	[CreationTime] DATETIME NULL,
	[Creator] NVARCHAR(255) NULL,
	[CreatorFID] INT NULL,
	[CreditDebitCode] NVARCHAR(255) NULL,
	[CreditorFID] INT NULL,
	[CurrencyFID] INT NULL,
	[CustomerPaydate] DATETIME NULL,
	[Date] DATETIME NULL,
	[DateUntil] DATETIME NULL,
	[DebitorPersonReference] NVARCHAR(255) NULL,
	[DeletedFlag] BIT NOT NULL DEFAULT 0,
	[DocDate] DATETIME NULL,
	[DueDate] DATETIME NULL,
	[EnumPersonRole] NVARCHAR(255) NULL,
	[ESRPostalAccount] INT NULL,
	[ESRReference] NVARCHAR(255) NULL,
	[ExchangeRate] DECIMAL(19,4) NULL,
	[ExRate] DECIMAL(19,4) NULL,
	[Fd4] BIT NOT NULL DEFAULT 0,
	[FID] UNIQUEIDENTIFIER NULL,
	[FiscalYearEndDate] DATETIME NULL,
	[FreeInvoiceNum] NVARCHAR(255) NULL,
	[GrossAmount] DECIMAL(19,4) NULL,
	[GUID] UNIQUEIDENTIFIER NULL,
	[HasDocument] BIT NOT NULL DEFAULT 0,
	[IBDCode] NVARCHAR(255) NULL,
	[InsertDate] DATETIME NULL,
	[Invoice] NVARCHAR(255) NULL,
	[InvoiceCode] NVARCHAR(255) NULL,
	[InvoiceDate] DATETIME NULL,
	[InvoiceDirection] INT NULL,
	[InvoiceFreeNum] NVARCHAR(255) NULL,
	[InvoiceFreeNumber] NVARCHAR(255) NULL,
	[InvoiceNum] INT NULL,
	[InvoiceNumber] INT NULL,
	[InvoiceText] NVARCHAR(255) NULL,
	[InvoiceTotal] DECIMAL(19,4) NULL,
	[InvoiceType] INT NULL,
	[IsAccounting] BIT NOT NULL DEFAULT 0,
	[IsCancellation] BIT NOT NULL DEFAULT 0,
	[IsCreatedFromDMS] BIT NOT NULL DEFAULT 0,
	[IsDeleted] BIT NOT NULL DEFAULT 0,
	[IsDocVoid] INT NULL,
	[IsOpeningEntry] BIT NOT NULL DEFAULT 0,
	[IsReversal] INT NULL,
	[IsStorno] BIT NOT NULL DEFAULT 0,
	[MutationDate] DATETIME NULL,
	[MutatorFID] INT NULL,
	[NoESR] BIT NOT NULL DEFAULT 0,
	[OpenGrossAmount] DECIMAL(19,4) NULL,
	[OriginalPayslipCode] NVARCHAR(255) NULL,
	[Other] NVARCHAR(255) NULL,
	[OutputMethodID] INT NULL,
	[PartyFID] INT NULL,
	[PartyName1] NVARCHAR(255) NULL,
	[PaymentMethodFID] INT NULL,
	[PayMethodFID] INT NULL,
	[PayRate] DECIMAL(19,4) NULL,
	[PayslipCode] NVARCHAR(255) NULL,
	[payTermFID] INT NULL,
	[PayVal] DECIMAL(19,4) NULL,
	[PersonFID] INT NULL,
	[PersonRole] INT NULL,
	[PersonRoleFID] INT NULL,
	[PersonRoleID] INT NULL,
	[PID] INT NULL,
	[Pk1] NVARCHAR(255) NULL,
	[PrId] INT NULL,
	[Reference] NVARCHAR(255) NULL,
	[ReferenceNum] INT NULL,
	[remarks] NVARCHAR(255) NULL,
	[reminderLevel] INT NULL,
	[SafeID] INT NULL,
	[Template] BIT NOT NULL DEFAULT 0,
	[TermID] INT NULL,
	[TermPaydate] DATETIME NULL,
	[Text] NVARCHAR(MAX) NULL,
	[TotalAmount] DECIMAL(19,4) NULL,
	[TotalAmountFC] DECIMAL(19,4) NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL,
	[transactionID] INT NULL,
	[TypeOfInvoice] NVARCHAR(255) NULL,
	[userFID] INT NULL,
	[valuationBalance] DECIMAL(19,4) NULL,
	[valuationBalanceFC] DECIMAL(19,4) NULL,
	[valueDate] DATETIME NULL,
	[ValueInConvertedCurrency] DECIMAL(19,4) NULL,
	[ValueInForeignCurrency] DECIMAL(19,4) NULL,
	[valueOfSettlementValuta] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'InvoiceBalance') IS NULL
CREATE TABLE [InvoiceBalance] (
	[invoiceBalanceID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[amountCredit] DECIMAL(19,4) NULL,
	[amountCreditFC] DECIMAL(19,4) NULL,
	[amountDebit] DECIMAL(19,4) NULL,
	[amountDebitFC] DECIMAL(19,4) NULL,
	[ceInvoiceFID] INT NULL,
	[FiscalYearFID] INT NULL,
	[FiscalYearPaid] INT NULL,
	[Guid] UNIQUEIDENTIFIER NULL,
	[invoicePersonRoleFID] INT NULL,
	[LastPostingFID] UNIQUEIDENTIFIER NULL,
	[newAmountCredit] DECIMAL(19,4) NULL,
	[newAmountCreditFC] DECIMAL(19,4) NULL,
	[newAmountDebit] DECIMAL(19,4) NULL,
	[newAmountDebitFC] DECIMAL(19,4) NULL,
	[OriginalBalance] DECIMAL(19,4) NULL,
	[OriginalOpening] DECIMAL(19,4) NULL,
	[OriginalOpeningWkz] DECIMAL(19,4) NULL,
	[OriginalSimBalance] DECIMAL(19,4) NULL,
	[OriginalSimOpening] DECIMAL(19,4) NULL,
	[OriginalSimOpeningWkz] DECIMAL(19,4) NULL,
	[OriginalSimWkzBalance] DECIMAL(19,4) NULL,
	[OriginalWkzBalance] DECIMAL(19,4) NULL,
	[PostingFID] UNIQUEIDENTIFIER NULL,
	[TransactionID] INT NULL
)
GO

IF OBJECT_ID(N'IsDefault') IS NULL
CREATE TABLE [IsDefault] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[Acc2AdditionalExpenseVAT1InputFID] INT NULL,
	[Acc2AdditionalExpenseVAT2InputFID] INT NULL,
	[Acc2NonDeductibleVAT1InputFID] INT NULL,
	[Acc2NonDeductibleVAT2InputFID] INT NULL,
	[ADDRESS_NUMBER] NVARCHAR(255) NULL,
	[ApAccountFID] INT NULL,
	[ArAccountFID] INT NULL,
	[Bank1FID] INT NULL,
	[Bank2FID] INT NULL,
	[BankAccFID] INT NULL,
	[BankAccountFID] INT NULL,
	[BaseCurrency] NVARCHAR(255) NULL,
	[BILLADDRESS_FID] INT NULL,
	[CashAccFID] INT NULL,
	[ChargedAllowancesPayMethodFID] INT NULL,
	[ChargedExpensesPayMethodFID] INT NULL,
	[ChargedFeesPayMethodFID] INT NULL,
	[ChargedRefundsPayMethodFID] INT NULL,
	[ClearingAccFID] INT NULL,
	[ClientFID] INT NULL,
	[ClientGUID] UNIQUEIDENTIFIER NULL,
	[ClientNo] NVARCHAR(255) NULL,
	[CltID] INT NULL,
	[CompanyID] INT NULL,
	[CounterPostingAccFID] INT NULL,
	[CountfolioDeferredAccFID] INT NULL,
	[CountfolioIncomingSlipAccFID] INT NULL,
	[CountryFID] INT NULL,
	[CreditorAccountFID] INT NULL,
	[CreditorFID] BIT NOT NULL DEFAULT 0,
	[CreditorPayMethodFID] INT NULL,
	[CreditorPayTermFID] INT NULL,
	[CREDITORSORTBYNAME] BIT NOT NULL DEFAULT 0,
	[CURRENCYID] INT NULL,
	[CurrFreeInvPurNum] INT NULL,
	[CurrFreeInvSlsNum] INT NULL,
	[CurrInvPurNum] INT NULL,
	[CurrInvSlsNum] INT NULL,
	[DEBITORSORTBYNAME] BIT NOT NULL DEFAULT 0,
	[DebtorAccountFID] INT NULL,
	[DebtorFID] BIT NOT NULL DEFAULT 0,
	[DebtorPayMethodFID] INT NULL,
	[DebtorPayTermFID] INT NULL,
	[DefaultBudget] NVARCHAR(255) NULL,
	[DefBudgetPeriodFID] INT NULL,
	[DefCreditorDiscountAccountFID] INT NULL,
	[DefCreditorWriteOffAccountFID] INT NULL,
	[DefCurrencyFID] INT NULL,
	[DefDebtorDiscountAccountFID] INT NULL,
	[DefDebtorWriteOffAccountFID] INT NULL,
	[DefFeeAccountFID] INT NULL,
	[DfltCred] NVARCHAR(255) NULL,
	[DfltDebt] NVARCHAR(255) NULL,
	[DocumClientFID] INT NULL,
	[Duplex] NVARCHAR(255) NULL,
	[ExcludedSettings] NVARCHAR(255) NULL,
	[ExpenseAccountFID] INT NULL,
	[FeeSuppPayMethodCAFID] INT NULL,
	[FeeSuppPayMethodSAFID] INT NULL,
	[FreeCreditorCode] NVARCHAR(255) NULL,
	[FreeDebitorCode] NVARCHAR(255) NULL,
	[inclSenderAddressIR] NVARCHAR(255) NULL,
	[Instance] NVARCHAR(255) NULL,
	[IsDefault] INT NULL,
	[IsDefaultAccFID] INT NULL,
	[IsDefaultAccrualAccountFID] INT NULL,
	[IsDefaultBankAccountFID] INT NULL,
	[IsDefaultChargeAccountFID] INT NULL,
	[IsDefaultControlMDISO] BIT NOT NULL DEFAULT 0,
	[IsDefaultCountryFID] INT NULL,
	[IsDefaultCreditorAccountFID] INT NULL,
	[IsDefaultCreditorDiscountAccountFID] INT NULL,
	[IsDefaultCreditorPaymentTermFID] INT NULL,
	[IsDefaultCreditorWriteOffAccountFID] INT NULL,
	[IsDefaultCreditPaymentTypeFID] INT NULL,
	[IsDefaultCurrencyFID] INT NULL,
	[IsDefaultDebitorAccount] INT NULL,
	[IsDefaultDebitPaymentTypeFID] INT NULL,
	[IsDefaultDebtorAccountFID] INT NULL,
	[IsDefaultDebtorDiscountAccountFID] INT NULL,
	[IsDefaultDebtorPartyFID] INT NULL,
	[IsDefaultDebtorPaymentTermFID] INT NULL,
	[IsDefaultDebtorWriteOffAccountFID] INT NULL,
	[IsDefaultDeferralAccountFID] INT NULL,
	[IsDefaultDiscountAccountFID] INT NULL,
	[IsDefaultFID] INT NULL,
	[IsDefaultLanguageFID] INT NULL,
	[IsDefaultPartyCountryFID] INT NULL,
	[IsDefaultPartyLanguageFID] INT NULL,
	[IsDefaultPartyNumber] INT NULL,
	[IsDefaultPurchaseAccountFID] INT NULL,
	[IsDefaultPurchaseInvoiceFreeNumber] NVARCHAR(255) NULL,
	[IsDefaultPurchaseInvoiceNumber] INT NULL,
	[IsDefaultReminderNumber] INT NULL,
	[IsDefaultRepLanguageFID] INT NULL,
	[IsDefaultRoundDifferenceAccountFID] INT NULL,
	[IsDefaultSalesInvoiceFreeNumber] NVARCHAR(255) NULL,
	[IsDefaultSalesInvoiceNumber] INT NULL,
	[IsDefaultShippingAccountFID] INT NULL,
	[IsDefaultUpdateDailyRate] BIT NOT NULL DEFAULT 0,
	[isLeftPositionIR] BIT NOT NULL DEFAULT 0,
	[isVATIncludedIR] BIT NOT NULL DEFAULT 0,
	[LanguageFID] INT NULL,
	[NextCreditorInvoiceNum] INT NULL,
	[NextDebitorInvoiceNum] INT NULL,
	[Orientation] NVARCHAR(255) NULL,
	[PaperBin] NVARCHAR(255) NULL,
	[PaperSize] NVARCHAR(255) NULL,
	[PartialPaymentAccFID] INT NULL,
	[PKey] NVARCHAR(255) NULL,
	[PostAccountFID] INT NULL,
	[PrinterConfigString] NVARCHAR(255) NULL,
	[PrinterName] NVARCHAR(255) NULL,
	[ProcessChangesForInvoiceBookingFrom] BIT NOT NULL DEFAULT 0,
	[ProcessChangesForInvoiceBookingTo] BIT NOT NULL DEFAULT 0,
	[PurchaseAccFID] INT NULL,
	[ReminderFeeFID] INT NULL,
	[SalaryPayMethodFID] INT NULL,
	[SalesAccFID] INT NULL,
	[SCORReferenceid] INT NULL,
	[SEPASCTCreditor] NVARCHAR(255) NULL,
	[Transaction03XAccountFID] INT NULL,
	[Transaction09XAccountFID] INT NULL,
	[Transaction19XAccountFID] INT NULL,
	[Transaction29XAccountFID] INT NULL,
	[tz_ClientFID] INT NULL,
	[tz_CtrlMDefaultCurrencyFID] INT NULL,
	[UsedInCalculation] NVARCHAR(255) NULL,
	[useTotalRow1IR] BIT NOT NULL DEFAULT 0,
	[useVATIR] BIT NOT NULL DEFAULT 0,
	[VATAccFID] INT NULL,
	[VATBaseAccount] INT NULL,
	[VatFID] INT NULL
)
GO

IF OBJECT_ID(N'Language') IS NULL
CREATE TABLE [Language] (
	[LanguageID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[ISOCode] NVARCHAR(255) NULL,
	[Language] NVARCHAR(255) NULL,
	[LanguageCaption] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'LiquidityGroupType') IS NULL
CREATE TABLE [LiquidityGroupType] (
	[LiquidityGroupTypeID] INT IDENTITY(1,1) PRIMARY KEY,
	[groupTypeFID] INT NULL
)
GO

IF OBJECT_ID(N'MandaLink') IS NULL
CREATE TABLE [MandaLink] (
	[MandaLinkID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[CLIENTID] INT NULL,
	[DocDate] DATETIME NULL,
	[Instance] NVARCHAR(255) NULL,
	[LastDocDateCheck] DATETIME NULL,
	[LastModifyDateCheck] DATETIME NULL,
	[LastTransactionCreationDatetime] DATETIME NULL,
	[LastTransactionDate] DATETIME NULL,
	[ModifyDate] DATETIME NULL
)
GO

IF OBJECT_ID(N'NumRange') IS NULL
CREATE TABLE [NumRange] (
	[NumRangeID] INT IDENTITY(1,1) PRIMARY KEY,
	[BAFiscalYrID] INT NULL,
	[CurrNum] INT NULL,
	[description] NVARCHAR(255) NULL,
	[DocumClientFID] INT NULL,
	[FiscalYearFID] INT NULL,
	[Fkey_FiscalYear] NVARCHAR(255) NULL,
	[From] NVARCHAR(255) NULL,
	[NextNumber] NVARCHAR(255) NULL,
	[Nr] NVARCHAR(255) NULL,
	[NrFiscalPeriodID] INT NULL,
	[Number] NVARCHAR(255) NULL,
	[OTRNumbering] INT NULL,
	[prefix] NVARCHAR(255) NULL,
	[RangeCode] NVARCHAR(255) NULL,
	[RefNumberON] INT NULL,
	[StartNum] INT NULL,
	[StopNum] INT NULL
)
GO

IF OBJECT_ID(N'OrderField') IS NULL
CREATE TABLE [OrderField] (
	[OrderFieldID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[Dataview_FID] INT NULL,
	[dataViewID] UNIQUEIDENTIFIER NULL,
	[dataViewEnumFID] INT NULL,
	[isASC] BIT NOT NULL DEFAULT 0,
	[isOrdered] BIT NOT NULL DEFAULT 0,
	[itemFID] INT NULL,
	[Number] NVARCHAR(255) NULL,
	[UserFID] INT NULL
)
GO

IF OBJECT_ID(N'Partner') IS NULL
CREATE TABLE [Partner] (
	[PartnerID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[creditorDebitorNo] NVARCHAR(255) NULL,
	[Description] NVARCHAR(255) NULL,
	[fid] INT NULL,
	[fullName] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[Number] NVARCHAR(255) NULL,
	[Participation] DECIMAL(19,4) NULL,
	[shortName] NVARCHAR(255) NULL,
	[ShortText] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Party') IS NULL
CREATE TABLE [Party] (
	[PartyID] INT IDENTITY(1,1) PRIMARY KEY,
	[address1] NVARCHAR(255) NULL,
	[address2] NVARCHAR(255) NULL,
	[ceLocalFID] INT NULL,
	[ceLocalNum] INT NULL,
	[ceShortName] NVARCHAR(255) NULL,
	[ceTechNotation] NVARCHAR(255) NULL,
	[Childs] NVARCHAR(255) NULL,
	[City] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[CompanyName1] NVARCHAR(255) NULL,
	[CompanyName2] NVARCHAR(255) NULL,
	[CountryFID] INT NULL,
	[DunningBlock] NVARCHAR(255) NULL,
	[Email] NVARCHAR(255) NULL,
	[FID] INT NULL,
	[FirstCommuncationFIDEmail] NVARCHAR(255) NULL,
	[FirstName] NVARCHAR(255) NULL,
	[freePartyNum] NVARCHAR(255) NULL,
	[HOMEPAGE] NVARCHAR(255) NULL,
	[IDFactorer] NVARCHAR(255) NULL,
	[ISACTIVATED] BIT NOT NULL DEFAULT 0,
	[IsEInvoicing] BIT NOT NULL DEFAULT 0,
	[LanguageFID] INT NULL,
	[LastName] NVARCHAR(255) NULL,
	[MAILTO] NVARCHAR(255) NULL,
	[Name] NVARCHAR(255) NULL,
	[PartyFID] INT NULL,
	[PartyName] NVARCHAR(255) NULL,
	[PartyNameLine1] NVARCHAR(255) NULL,
	[PartyNameLine2] NVARCHAR(255) NULL,
	[PartyNum] INT NULL,
	[PartyShortName] NVARCHAR(255) NULL,
	[payslipCode] NVARCHAR(255) NULL,
	[PersonTypeFID] INT NULL,
	[pfAddress] NVARCHAR(255) NULL,
	[pfCity] NVARCHAR(255) NULL,
	[pfClient] NVARCHAR(255) NULL,
	[pfCode] NVARCHAR(255) NULL,
	[pfCountry] NVARCHAR(255) NULL,
	[pfID] INT NULL,
	[pfPostCode] NVARCHAR(255) NULL,
	[pfSearchName] NVARCHAR(255) NULL,
	[pfTitle] NVARCHAR(255) NULL,
	[PHONE] NVARCHAR(255) NULL,
	[POBox] NVARCHAR(255) NULL,
	[Remarks] NVARCHAR(255) NULL,
	[Salutation] NVARCHAR(255) NULL,
	[shortName] NVARCHAR(255) NULL,
	[Telephone] NVARCHAR(255) NULL,
	[TicketPrinter] NVARCHAR(255) NULL,
	[tz_ClientFID] INT NULL,
	[tz_Email] NVARCHAR(255) NULL,
	[tz_EmailFrn] NVARCHAR(255) NULL,
	[tz_ID] INT NULL,
	[tz_Web] NVARCHAR(255) NULL,
	[tz_WebFrn] NVARCHAR(255) NULL,
	[VIRTUALFULLTYPENAME] NVARCHAR(255) NULL,
	[Zip] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'PartyProduct') IS NULL
CREATE TABLE [PartyProduct] (
	[PartyProductID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccountFID] INT NULL,
	[PartyFID] INT NULL,
	[Pos] INT NULL,
	[ProductCode] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Payment') IS NULL
CREATE TABLE [Payment] (
	[PaymentID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[AccountFID] INT NULL,
	[Amount] DECIMAL(19,4) NULL,
	[AmountClient] DECIMAL(19,4) NULL,
	[AmountLocalCurrency] DECIMAL(19,4) NULL,
	[BankAccountFID] INT NULL,
	[CashAccount] INT NULL,
	[CurrencyRate] DECIMAL(19,4) NULL,
	[FCAmount] DECIMAL(19,4) NULL,
	[ForeignAmount] DECIMAL(19,4) NULL,
	[ForeignCurrencyRate] DECIMAL(19,4) NULL,
	[MasterID] INT NULL,
	[MoneyAmount] DECIMAL(19,4) NULL,
	[PartyComponentFID] INT NULL,
	[PartyFID] INT NULL,
	[PaymentRun] NVARCHAR(255) NULL,
	[PaymentText] NVARCHAR(255) NULL,
	[PaymentTransactionType] INT NULL,
	[PaymentTransactionTypeFID] INT NULL,
	[PaymentTransType] INT NULL,
	[PayMethodFID] INT NULL,
	[PersonID] INT NULL,
	[PersonRoleFID] INT NULL,
	[Pk0] NVARCHAR(255) NULL,
	[PostingStock] NVARCHAR(255) NULL,
	[Text] NVARCHAR(MAX) NULL,
	[ToFromType] INT NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL,
	[transactionID] INT NULL
)
GO

IF OBJECT_ID(N'PaymentOrder') IS NULL
CREATE TABLE [PaymentOrder] (
	[PaymentOrderID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ClientFID] INT NULL,
	[Date] DATETIME NULL,
	[DocDate] DATETIME NULL,
	[DocNoExternal] NVARCHAR(255) NULL,
	[DrawProcessStatus] NVARCHAR(255) NULL,
	[FiscalYearFID] INT NULL,
	[FiscalYearID] INT NULL,
	[Number] INT NULL,
	[OrderDataDateCancel] DATETIME NULL,
	[OrderSettings] NVARCHAR(255) NULL,
	[OrderState] INT NULL,
	[OrderStateMessage] NVARCHAR(255) NULL,
	[OrderType] INT NULL,
	[PaymentOrderTypeEnum] INT NULL,
	[Text] NVARCHAR(MAX) NULL,
	[Type] INT NULL
)
GO

IF OBJECT_ID(N'PaymentOrderDetail') IS NULL
CREATE TABLE [PaymentOrderDetail] (
	[PaymentOrderDetailID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[DispatchNumber] INT NULL,
	[GiroParticipationNumber] INT NULL,
	[PaymentID] UNIQUEIDENTIFIER NULL,
	[PaymentOrderID] UNIQUEIDENTIFIER NULL,
	[State] NVARCHAR(255) NULL,
	[StateMessage] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'PaymentOrderInvoice') IS NULL
CREATE TABLE [PaymentOrderInvoice] (
	[PaymentOrderInvoiceID] INT IDENTITY(1,1) PRIMARY KEY,
	[ceInvoiceFID] INT NULL,
	[InvoiceID] UNIQUEIDENTIFIER NULL,
	[PaymentOrderTransactionID] UNIQUEIDENTIFIER NULL
)
GO

IF OBJECT_ID(N'PaymentOrderTransaction') IS NULL
CREATE TABLE [PaymentOrderTransaction] (
	[PaymentOrderTransactionID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[Nr] NVARCHAR(255) NULL,
	[Number] INT NULL,
	[PaymentOrderDetailID] UNIQUEIDENTIFIER NULL,
	[State] NVARCHAR(255) NULL,
	[StateMessage] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'PaymentRun') IS NULL
CREATE TABLE [PaymentRun] (
	[PaymentRunID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[BankAccountFID] INT NULL,
	[Date] DATETIME NULL,
	[FID] INT NULL,
	[HasForeignCurrency] BIT NOT NULL DEFAULT 0,
	[HasValuta] BIT NOT NULL DEFAULT 0,
	[IsCancled] BIT NOT NULL DEFAULT 0,
	[IsDispatched] BIT NOT NULL DEFAULT 0,
	[IsFileCreated] BIT NOT NULL DEFAULT 0,
	[IsPrinted] BIT NOT NULL DEFAULT 0,
	[IsSent] BIT NOT NULL DEFAULT 0,
	[NumberRangeFID] INT NULL,
	[PaymentMethod] INT NULL,
	[PaymentRunDate] DATETIME NULL,
	[PaymentRunNumber] NVARCHAR(255) NULL,
	[SentDate] DATETIME NULL
)
GO

IF OBJECT_ID(N'PayMethod') IS NULL
CREATE TABLE [PayMethod] (
	[PayMethodID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccID] INT NULL,
	[AccountFID] INT NULL,
	[accountNum] NVARCHAR(255) NULL,
	[BankAc] NVARCHAR(255) NULL,
	[bankAccountFID] INT NULL,
	[BankAcID] INT NULL,
	[bankFID] INT NULL,
	[CashbookType] INT NULL,
	[ceAccountFID] INT NULL,
	[ceEROBlackindex] NVARCHAR(255) NULL,
	[ceFID] INT NULL,
	[ceName] NVARCHAR(255) NULL,
	[cePartyFID] INT NULL,
	[cePersonRoleFID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[dateOfSigning] DATETIME NULL,
	[IBAN] NVARCHAR(255) NULL,
	[mandanteID] INT NULL,
	[name] NVARCHAR(255) NULL,
	[ParticipantNum] NVARCHAR(255) NULL,
	[PartyFID] INT NULL,
	[PartyID] INT NULL,
	[PaTp] NVARCHAR(255) NULL,
	[PayDChB] NVARCHAR(255) NULL,
	[PayKey] NVARCHAR(255) NULL,
	[PaymentMethodID] INT NULL,
	[PayMethodFID] INT NULL,
	[PayRole] NVARCHAR(255) NULL,
	[Payslip] NVARCHAR(255) NULL,
	[payslipCode] NVARCHAR(255) NULL,
	[payTypeFID] INT NULL,
	[Person] NVARCHAR(255) NULL,
	[PersonFID] INT NULL,
	[PersonRoleFID] INT NULL,
	[Position] NVARCHAR(255) NULL,
	[RoleFID] INT NULL,
	[Secure] NVARCHAR(255) NULL,
	[Type] NVARCHAR(255) NULL,
	[tz_ClientFID] INT NULL,
	[tz_Kind] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'PayTerm') IS NULL
CREATE TABLE [PayTerm] (
	[payTermID] INT IDENTITY(1,1) PRIMARY KEY,
	[BankFID] INT NULL,
	[cePayDays] INT NULL,
	[cePayTermFID] INT NULL,
	[ClientFID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[description] NVARCHAR(255) NULL,
	[dueDays] INT NULL,
	[PayMethodID] INT NULL
)
GO

IF OBJECT_ID(N'PayTermDetail') IS NULL
CREATE TABLE [PayTermDetail] (
	[payTermDetailID] INT IDENTITY(1,1) PRIMARY KEY,
	[CalcSeq] NVARCHAR(255) NULL,
	[payTermFID] INT NULL,
	[Rate] DECIMAL(19,4) NULL
)
GO

IF OBJECT_ID(N'PayType') IS NULL
CREATE TABLE [PayType] (
	[PayTypeID] INT IDENTITY(1,1) PRIMARY KEY,
	[PersonRoleFID] INT NULL
)
GO

IF OBJECT_ID(N'Person') IS NULL
CREATE TABLE [Person] (
	[PersonID] INT IDENTITY(1,1) PRIMARY KEY,
	[PartyFID] INT NULL,
	[PersonRole] INT NULL,
	[isMale] BIT NOT NULL DEFAULT 0,
	[firstName] NVARCHAR(50) NULL,
	[middleName] NVARCHAR(50) NULL,
	[lastName] NVARCHAR(50) NULL,
	[titleSuffix] NVARCHAR(50) NULL,
	[title] NVARCHAR(50) NULL,
	[jobTitle] NVARCHAR(50) NULL,
	[telephone] NVARCHAR(50) NULL,
	[mobile] NVARCHAR(50) NULL,
	[email] NVARCHAR(60) NULL,
	[salutation] NVARCHAR(128) NULL
)
GO

IF OBJECT_ID(N'Posting') IS NULL
CREATE TABLE [Posting] (
	[PostingID] INT IDENTITY(1,1) PRIMARY KEY,
	[Account] INT NULL,
	[AccountFID] INT NULL,
	[Account_IsDebitAccount] BIT NOT NULL DEFAULT 0,
	[Account_NetAmountInConvertedCurrency] DECIMAL(19,4) NULL,
	[Account_NetAmountInForeignCurrency] DECIMAL(19,4) NULL,
	[Account_NetAmountInInvoiceCurrency] DECIMAL(19,4) NULL,
	[accountCreditFID] INT NULL,
	[accountDebitFID] INT NULL,
	[AccountID] INT NULL,
	[AcctSentenceID] INT NULL,
	[AfterOpenItem] BIT NOT NULL DEFAULT 0,
	[Amount] DECIMAL(19,4) NULL,
	[AmountFlag] BIT NOT NULL DEFAULT 0,
	[amountNBC] DECIMAL(19,4) NULL,
	[amountNBCFC] DECIMAL(19,4) NULL,
	[AmountNetPostL1] DECIMAL(19,4) NULL,
	[AmountSum] DECIMAL(19,4) NULL,
	[AmountVAT] DECIMAL(19,4) NULL,
	[BankAccountID] INT NULL,
	[BaseAmount] DECIMAL(19,4) NULL,
	[BDatetime] DATETIME NULL,
	[BookingNumber] NVARCHAR(255) NULL,
	[BookingText] NVARCHAR(255) NULL,
	[BookSign] BIT NOT NULL DEFAULT 0,
	[budgetAmount] DECIMAL(19,4) NULL,
	[BuildSpecID] INT NULL,
	[Calc] BIT NOT NULL DEFAULT 0,
	[CanBeMoved] NVARCHAR(255) NULL,
	[CategoryItemFID] INT NULL,
	[CATFID] INT NULL,
	[ceAccountFID] INT NULL,
	[ceInvoice_FID] INT NULL,
	[ceTransactionFID] INT NULL,
	[ClosingFCurrTransID] INT NULL,
	[ClosingTransferID] UNIQUEIDENTIFIER NULL,
	[ContraAccount] INT NULL,
	[ContraAccountFID] INT NULL,
	[ContraAmount] DECIMAL(19,4) NULL,
	[ContraValue] INT NULL,
	[CostCenterFID] INT NULL,
	[costCenterMasterFID] INT NULL,
	[CostFID] INT NULL,
	[CostID] INT NULL,
	[CounterAccountFID] INT NULL,
	[Credit] DECIMAL(19,4) NULL,
	[CreditQ] NVARCHAR(255) NULL,
	[CurrencyTotal] NVARCHAR(255) NULL,
	[customText] NVARCHAR(255) NULL,
	[DateTypeFID] INT NULL,
	[Debet] NVARCHAR(255) NULL,
	[DebetQ] NVARCHAR(255) NULL,
	[DebitOrKredit] BIT NOT NULL DEFAULT 0,
	[Description] NVARCHAR(255) NULL,
	[Discount] DECIMAL(19,4) NULL,
	[DiscountFlag] BIT NOT NULL DEFAULT 0,
	[DiscountRate] DECIMAL(19,4) NULL,
	[DocNum] INT NULL,
	[DocnumNumeric] NVARCHAR(255) NULL,
	[DocPostingID] INT NULL,
	[DocTypeID] INT NULL,
	[DueDate] DATETIME NULL,
	[EmployeeFID] INT NULL,
	[employeeTransactionID] UNIQUEIDENTIFIER NULL,
	[enumDocumentNr] NVARCHAR(255) NULL,
	[enumFrnPostingQuote] DECIMAL(19,4) NULL,
	[enumFrnPostingValue] DECIMAL(19,4) NULL,
	[enumIsDebitAccount] BIT NOT NULL DEFAULT 0,
	[enumIsParity] BIT NOT NULL DEFAULT 0,
	[enumLink] UNIQUEIDENTIFIER NULL,
	[enumPosition] INT NULL,
	[enumPostingNr] INT NULL,
	[enumPostingQuote] DECIMAL(19,4) NULL,
	[enumPostingType] INT NULL,
	[ERPPostingOrderNumber] INT NULL,
	[exchangeAmount] DECIMAL(19,4) NULL,
	[ExchangeRate] DECIMAL(19,4) NULL,
	[ExRate] DECIMAL(19,4) NULL,
	[FCAmount] DECIMAL(19,4) NULL,
	[fcValuatedAmount] DECIMAL(19,4) NULL,
	[Fkey_VAT] INT NULL,
	[Gid] UNIQUEIDENTIFIER NULL,
	[Guid] UNIQUEIDENTIFIER NULL,
	[hasForeignCurrency] NVARCHAR(255) NULL,
	[InvenTableOwnerFID] INT NULL,
	[InventarySerial] NVARCHAR(255) NULL,
	[Invoice] NVARCHAR(255) NULL,
	[invoiceBalanceCreation] INT NULL,
	[invoiceBalanceFID] UNIQUEIDENTIFIER NULL,
	[INVOICECURRENCYUNIT] DECIMAL(19,4) NULL,
	[InvoiceFID] UNIQUEIDENTIFIER NULL,
	[InvoiceGuid] UNIQUEIDENTIFIER NULL,
	[InvoiceID] UNIQUEIDENTIFIER NULL,
	[InvoiceNum] INT NULL,
	[INVOICEPAYMENTACCOUNTFID] INT NULL DEFAULT -1,
	[INVOICERATE] DECIMAL(19,4) NULL,
	[IsCash] BIT NOT NULL DEFAULT 0,
	[IsCFPosting] BIT NOT NULL DEFAULT 0,
	[isCostCenterLineTransaction] BIT NOT NULL DEFAULT 0,
	[IsCounterpart] BIT NOT NULL DEFAULT 0,
	[IsCreditMarker] BIT NOT NULL DEFAULT 0,
	[IsDebit] BIT NOT NULL DEFAULT 0,
	[IsExcluded] BIT NOT NULL DEFAULT 0,
	[IsInvisible] BIT NOT NULL DEFAULT 0,
	[IsPayment] BIT NOT NULL DEFAULT 0,
	[isTaxTransaction] BIT NOT NULL DEFAULT 0,
	[ItemDescription] NVARCHAR(255) NULL,
	[KindItemFID] INT NULL,
	[LngxType] NVARCHAR(255) NULL,
	[LockFlag] BIT NOT NULL DEFAULT 0,
	[LodgementFID] INT NULL,
	[MainAccountFID] INT NULL,
	[MainGroupUnit] NVARCHAR(255) NULL,
	[MeasurementUnitFID] INT NULL,
	[MODIFYDATE] DATETIME NULL,
	[MultiPostingGUID] UNIQUEIDENTIFIER NULL,
	[NetRevenue] DECIMAL(19,4) NULL,
	[NetRevenueForeignCurrency] DECIMAL(19,4) NULL,
	[OffAccountFID] INT NULL,
	[OpenGrossAmount] DECIMAL(19,4) NULL,
	[OpenItem] DECIMAL(19,4) NULL,
	[OperType] NVARCHAR(255) NULL,
	[OposAmount] DECIMAL(19,4) NULL,
	[OposAmountSum] DECIMAL(19,4) NULL,
	[OposFCurrTransactFID] INT NULL,
	[OppIncomeTypeFID] INT NULL,
	[PartyComponentID] INT NULL,
	[PartyGroup] NVARCHAR(255) NULL,
	[PaymentDiscountMaxPaymentDeliveryDays] NVARCHAR(255) NULL,
	[PaymentDiscountMaxValueDate] DATETIME NULL,
	[PaymentFID] UNIQUEIDENTIFIER NULL,
	[PmtAmount] DECIMAL(19,4) NULL,
	[PmtRate] DECIMAL(19,4) NULL,
	[PostingForeignAmount] DECIMAL(19,4) NULL,
	[PostingGuid] UNIQUEIDENTIFIER NULL,
	[PostingIndex] INT NULL,
	[PostingMoneyAmount] DECIMAL(19,4) NULL,
	[PostingNarration] NVARCHAR(255) NULL,
	[PostingNumber] NVARCHAR(255) NULL,
	[PostingOrder] NVARCHAR(255) NULL,
	[PostingRate] DECIMAL(19,4) NULL,
	[PostingSide] NVARCHAR(255) NULL,
	[PostingSortIndex] NVARCHAR(255) NULL,
	[PostingStatusID] INT NULL,
	[PostingText] NVARCHAR(255) NULL,
	[PostingTotal] DECIMAL(19,4) NULL,
	[PostingTotalForeignCurrency] DECIMAL(19,4) NULL,
	[PostingTransactionOrderID] UNIQUEIDENTIFIER NULL,
	[PostingTypeFID] INT NULL,
	[PostingTypeIndex] NVARCHAR(255) NULL,
	[PreviousPostingGuid] UNIQUEIDENTIFIER NULL,
	[ProductFID] INT NULL,
	[ProjectFID] INT NULL,
	[Quantity] DECIMAL(19,4) NULL,
	[RelBillFID] UNIQUEIDENTIFIER NULL,
	[Reversed] BIT NOT NULL DEFAULT 0,
	[reversedDebit] BIT NOT NULL DEFAULT 0,
	[Sapf] NVARCHAR(255) NULL,
	[sequence] NVARCHAR(255) NULL,
	[shouldNeverBeVisible] NVARCHAR(255) NULL,
	[SummaryType_FID] INT NULL,
	[Tag] NVARCHAR(255) NULL,
	[TaxCodeFID] INT NULL,
	[TaxGroupFID] INT NULL,
	[TaxPercent] DECIMAL(19,4) NULL,
	[taxSettingsFID] INT NULL,
	[TaxType] INT NULL,
	[Text] NVARCHAR(MAX) NULL,
	[Transaction] NVARCHAR(255) NULL,
	[TransactionAmountVAT] DECIMAL(19,4) NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL,
	[TransactionRecord] INT NULL,
	[TransactionTextDefault] NVARCHAR(255) NULL,
	[transactionType] NVARCHAR(255) NULL,
	[UomFID] INT NULL,
	[Usage] NVARCHAR(255) NULL,
	[Value] NVARCHAR(255) NULL,
	[ValueBalance] DECIMAL(19,4) NULL,
	[ValueBalanceClient] NVARCHAR(255) NULL,
	[ValueClient] NVARCHAR(255) NULL,
	[valueDate] DATETIME NULL,
	[VATAccountFID] INT NULL,
	[VATAmount] DECIMAL(19,4) NULL,
	[VATCalculationMode] NVARCHAR(255) NULL,
	[VATCode] NVARCHAR(255) NULL,
	[VATFCAmount] DECIMAL(19,4) NULL,
	[vatFID] INT NULL,
	[VatID] INT NULL,
	[VATPercent] DECIMAL(19,4) NULL,
	[VatPostingFID] INT NULL,
	[VATQuote] DECIMAL(19,4) NULL,
	[VATRate] DECIMAL(19,4) NULL,
	[VATType] NVARCHAR(255) NULL,
	[VATValue] NVARCHAR(255) NULL,
	[VATValueBalance] DECIMAL(19,4) NULL,
	[VATValueBalanceClient] NVARCHAR(255) NULL,
	[VATValueClient] NVARCHAR(255) NULL,
	[VDatetime] DATETIME NULL
)
GO

IF OBJECT_ID(N'RecurrentPosting') IS NULL
CREATE TABLE [RecurrentPosting] (
	[recurrentPostingID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[recurrentTransactionFID] UNIQUEIDENTIFIER NULL,
	[invoiceFID] UNIQUEIDENTIFIER NULL,
	[accountFID] INT NULL,
	[contraAccountFID] INT NULL,
	[costCenterFID] INT NULL,
	[amount] DECIMAL(19,4) NULL,
	[fcAmount] DECIMAL(19,4) NULL,
	[exchangeRate] DECIMAL(19,4) NULL,
	[text] NVARCHAR(MAX) NULL,
	[freeCode] NVARCHAR(255) NULL,
	[isDebit] BIT NOT NULL DEFAULT 0,
	[postingIndex] INT NULL,
	[postingTypeFID] INT NULL,
	[BookingText] NVARCHAR(255) NULL,
	[CostFID] INT NULL,
	[CounterAccountFID] INT NULL,
	[Currency] DECIMAL(19,4) NULL,
	[EAmount] DECIMAL(19,4) NULL,
	[ID] UNIQUEIDENTIFIER NULL,
	[IncomeFlag] BIT NOT NULL DEFAULT 0,
	[MwstFID] UNIQUEIDENTIFIER NULL,
	[RecurrentInvoiceFID] UNIQUEIDENTIFIER NULL,
	[ReferenceID] INT NULL,
	[TaxKey] NVARCHAR(255) NULL,
	[TaxKeyFID] INT NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL
)
GO

IF OBJECT_ID(N'RecurrentTransaction') IS NULL
CREATE TABLE [RecurrentTransaction] (
	[recurrentTransactionID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[clientFID] INT NULL,
	[userFID] INT NULL,
	[docType] NVARCHAR(255) NULL,
	[dateFrom] DATETIME NULL,
	[dateUntil] DATETIME NULL,
	[dateValue] DATETIME NULL,
	[modifyDate] DATETIME NULL,
	[deferralAccountFID] INT NULL,
	[accrualAccountFID] INT NULL,
	[AccountFID1] INT NULL,
	[AccountFID2] INT NULL,
	[beginDate] DATETIME NULL,
	[Description] NVARCHAR(255) NULL,
	[endDate] DATETIME NULL,
	[RecurrentGuid] UNIQUEIDENTIFIER NULL,
	[RecurrentTransactionFID] UNIQUEIDENTIFIER NULL,
	[TimeStamp] DATETIME NULL,
	[valueDate] DATETIME NULL
)
GO

IF OBJECT_ID(N'RecurrentTransactionLink') IS NULL
CREATE TABLE [RecurrentTransactionLink] (
	[recurrentTransactionLinkID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[transactionFID] UNIQUEIDENTIFIER NULL,
	[recurrentTransactionFID] UNIQUEIDENTIFIER NULL,
	[RecurrentGuid] UNIQUEIDENTIFIER NULL,
	[TransactionID] INT NULL
)
GO

IF OBJECT_ID(N'Reminder') IS NULL
CREATE TABLE [Reminder] (
	[reminderID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[dayOrderCron] INT NULL,
	[isPrinted] BIT NOT NULL DEFAULT 0,
	[reminderDate] DATETIME NULL,
	[ReminderFID] UNIQUEIDENTIFIER NULL,
	[reminderLevel] INT NULL,
	[valueDate] DATETIME NULL
)
GO

IF OBJECT_ID(N'ReminderDetail') IS NULL
CREATE TABLE [ReminderDetail] (
	[reminderDetailID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[reminderFID] UNIQUEIDENTIFIER NULL,
	[invoiceFID] UNIQUEIDENTIFIER NULL,
	[reminderLevel] INT NULL,
	[ceInvoiceFID] INT NULL
)
GO

IF OBJECT_ID(N'ReminderFee') IS NULL
CREATE TABLE [ReminderFee] (
	[reminderFeeID] INT IDENTITY(1,1) PRIMARY KEY,
	[clientFID] INT NULL,
	[dayorder] INT NULL,
	[days] INT NULL,
	[fee] DECIMAL(19,4) NULL,
	[ReminderBarLevel] INT NULL
)
GO

IF OBJECT_ID(N'ReminderMessage') IS NULL
CREATE TABLE [ReminderMessage] (
	[reminderMessageID] INT IDENTITY(1,1) PRIMARY KEY
)
GO

IF OBJECT_ID(N'ReminderMessageTitle') IS NULL
CREATE TABLE [ReminderMessageTitle] (
	[reminderMessageTitleID] INT IDENTITY(1,1) PRIMARY KEY
)
GO

IF OBJECT_ID(N'RepLanguage') IS NULL
CREATE TABLE [RepLanguage] (
	[repLanguageID] INT IDENTITY(1,1) PRIMARY KEY,
	[code] NVARCHAR(255) NULL,
	[name] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Report') IS NULL
CREATE TABLE [Report] (
	[ReportID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ClientFID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[FilterTypeFID] INT NULL,
	[fl_clientFId] INT NULL,
	[fl_fiscalYearFId] INT NULL,
	[ReportName] NVARCHAR(255) NULL,
	[ReportTypeFID] INT NULL,
	[reportType] INT NULL
)
GO

IF OBJECT_ID(N'ReportCollection') IS NULL
CREATE TABLE [ReportCollection] (
	[ReportCollectionID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[generalCaption] NVARCHAR(255) NULL,
	[name] NVARCHAR(255) NULL,
	[repLanguageFID] INT NULL
)
GO

IF OBJECT_ID(N'ReportCollectionItem') IS NULL
CREATE TABLE [ReportCollectionItem] (
	[ReportCollectionItemID] INT IDENTITY(1,1) PRIMARY KEY,
	[filePath] NVARCHAR(255) NULL,
	[reportCollectionFID] INT NULL,
	[reportFID] UNIQUEIDENTIFIER NULL,
	[reportFilterFID] INT NULL
)
GO

IF OBJECT_ID(N'ReportBody') IS NULL
CREATE TABLE [ReportBody] (
	[reportBodyID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY
)
GO

IF OBJECT_ID(N'ReportFilter') IS NULL
CREATE TABLE [ReportFilter] (
	[ReportFilterID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[CreationDate] DATETIME NULL,
	[FID] INT NULL,
	[IsBaseFilter] BIT NOT NULL DEFAULT 0,
	[LedgerFID] INT NULL,
	[ReportFID] UNIQUEIDENTIFIER NULL
)
GO

IF OBJECT_ID(N'ReportFilterBody') IS NULL
CREATE TABLE [ReportFilterBody] (
	[ReportFilterBodyID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccPeriodFID] INT NULL,
	[NumValueFID] INT NULL,
	[ReportFilterFID] INT NULL
)
GO

IF OBJECT_ID(N'ReportString') IS NULL
CREATE TABLE [ReportString] (
	[ReportStringID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[ReportCatFID] INT NULL,
	[ReportFID] UNIQUEIDENTIFIER NULL
)
GO

IF OBJECT_ID(N'ReportTitle') IS NULL
CREATE TABLE [ReportTitle] (
	[ReportTitleID] INT IDENTITY(1,1) PRIMARY KEY,
	[languageFID] INT NULL,
	[ReportFID] INT NULL
)
GO

IF OBJECT_ID(N'ReportTransaction') IS NULL
CREATE TABLE [ReportTransaction] (
	[ReportTransactionID] INT IDENTITY(1,1) PRIMARY KEY,
	[NewTransactionFID] INT NULL,
	[OldTransactionFID] INT NULL,
	[ReportFID] UNIQUEIDENTIFIER NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL,
	[TransactionID] INT NULL
)
GO

IF OBJECT_ID(N'SelectField') IS NULL
CREATE TABLE [SelectField] (
	[SelectFieldID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[Dataview_FID] INT NULL,
	[dataViewID] UNIQUEIDENTIFIER NULL,
	[dataViewEnumFID] INT NULL,
	[fieldOrder] INT NULL,
	[isVisible] BIT NOT NULL DEFAULT 0,
	[itemFID] INT NULL,
	[Number] NVARCHAR(255) NULL,
	[UserFID] INT NULL
)
GO

IF OBJECT_ID(N'StandingOrder') IS NULL
CREATE TABLE [StandingOrder] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[IsDebit] BIT NOT NULL DEFAULT 0,
	[StartDate] DATETIME NULL,
	[Name] NVARCHAR(255) NULL,
	[Amount] DECIMAL(19,4) NULL,
	[Periodicity] INT NULL,
	[Recurrence] INT NULL
)
GO

IF OBJECT_ID(N'Template') IS NULL
CREATE TABLE [Template] (
	[templateID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ClientFID] INT NULL,
	[description] NVARCHAR(255) NULL,
	[IsDefault] BIT NOT NULL DEFAULT 0,
	[code] NVARCHAR(255) NULL,
	[TemplateGroupFID] INT NULL,
	[TransactionTypeFID] INT NULL
)
GO

IF OBJECT_ID(N'TemplateClient') IS NULL
CREATE TABLE [TemplateClient] (
	[TemplateClientID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[ID] NVARCHAR(255) NULL,
	[Code] NVARCHAR(255) NULL,
	[DateFrom] DATETIME NULL,
	[DateUntil] DATETIME NULL,
	[ExcludeSysTable] BIT NOT NULL DEFAULT 0,
	[Name] NVARCHAR(255) NULL,
	[SetUp] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'TemplateRecord') IS NULL
CREATE TABLE [TemplateRecord] (
	[TemplateRecordID] INT IDENTITY(1,1) PRIMARY KEY,
	[templateFID] UNIQUEIDENTIFIER NULL,
	[Name] NVARCHAR(255) NULL,
	[sessionIndex] INT NULL,
	[orderID] INT NULL,
	[controlID] INT NULL,
	[controlValue] NVARCHAR(255) NULL,
	[actionID] INT NULL
)
GO

IF OBJECT_ID(N'Transaction') IS NULL
CREATE TABLE [Transaction] (
	[TransactionID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[AfterVATPeriod] BIT NOT NULL DEFAULT 0,
	[BAFiscalYrFID] INT NULL,
	[ceFID] INT NULL,
	[ceTransactionDate] DATETIME NULL,
	[ChangedTime] DATETIME NULL,
	[ClientID] INT NULL,
	[CreationDateTime] DATETIME NULL,
	[CreationTime] DATETIME NULL,
	[Creator] NVARCHAR(255) NULL,
	[DateOfAddition] DATETIME NULL,
	[DeletedFlag] BIT NOT NULL DEFAULT 0,
	[DocDate] DATETIME NULL,
	[DocNum] INT NULL,
	[DocumentDate] DATETIME NULL,
	[DocumentNumber] INT NULL,
	[DTimeOfLastChange] DATETIME NULL,
	[editorID] INT NULL,
	[Emitted] BIT NOT NULL DEFAULT 0,
	[enumBelegDatum] DATETIME NULL,
	[enumCounter] INT NULL,
	[enumGroup] NVARCHAR(255) NULL,
	[enumTransactionType] INT NULL,
	[Fd0] NVARCHAR(255) NULL,
	[FID] INT NULL,
	[FiscalPeriodFID] INT NULL,
	[FiscalYearFID] INT NULL,
	[Fk1] NVARCHAR(255) NULL,
	[Fkey_ReversedTransaction] INT NULL,
	[Fkey_User] NVARCHAR(255) NULL,
	[Guid] UNIQUEIDENTIFIER NULL,
	[HasDocument] BIT NOT NULL DEFAULT 0,
	[isClientVerify] BIT NOT NULL DEFAULT 0,
	[IsDeleted] BIT NOT NULL DEFAULT 0,
	[IsEntryDeleted] BIT NOT NULL DEFAULT 0,
	[IsLocked] BIT NOT NULL DEFAULT 0,
	[isPosted] BIT NOT NULL DEFAULT 0,
	[IsSAPApproved] BIT NOT NULL DEFAULT 0,
	[IsSimulation] BIT NOT NULL DEFAULT 0,
	[IsTemp] BIT NOT NULL DEFAULT 0,
	[IsTotalAmount] BIT NOT NULL DEFAULT 0,
	[LastChangedBy] DATETIME NULL,
	[ModifierID] INT NULL,
	[ModifyDate] DATETIME NULL,
	[ModifyDatetime] DATETIME NULL,
	[ModifyDateTXD] DATETIME NULL,
	[Number] INT NULL,
	[NumberRange01Applied] NVARCHAR(255) NULL,
	[NumberSuffix] NVARCHAR(255) NULL,
	[NumRangeFID] INT NULL,
	[OpNum] INT NULL,
	[OTRNumber] INT NULL,
	[Priority] INT NULL,
	[ReleaseStatus] NVARCHAR(255) NULL,
	[SecondUpdateDate] DATETIME NULL,
	[SecondUserID] INT NULL,
	[TransactionFID] UNIQUEIDENTIFIER NULL,
	[TransactionGuid] UNIQUEIDENTIFIER NULL,
	[TransactionSetID] INT NULL,
	[TransactionTextID] INT NULL,
	[TransactionTypeFID] INT NULL,
	[UserFID1] INT NULL,
	[Year] INT NULL
)
GO

IF OBJECT_ID(N'TransactionLink') IS NULL
CREATE TABLE [TransactionLink] (
	[TransactionLinkID] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
	[FromTransactionFID] INT NULL,
	[GuidTrLeft] UNIQUEIDENTIFIER NULL,
	[GuidTrRight] UNIQUEIDENTIFIER NULL,
	[LinkedTransactionFID] UNIQUEIDENTIFIER NULL,
	[linkID] INT NULL,
	[LinkTransactionGuid] UNIQUEIDENTIFIER NULL,
	[OriginTransactionFID] UNIQUEIDENTIFIER NULL,
	[ToTransactionFID] INT NULL,
	[TransactionGuid] UNIQUEIDENTIFIER NULL
)
GO

IF OBJECT_ID(N'UserFiscalYear') IS NULL
CREATE TABLE [UserFiscalYear] (
	[userFiscalYearID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccCyclePeriodFromDate] DATETIME NULL,
	[BAFiscalYrID] INT NULL,
	[bookingPossible] NVARCHAR(255) NULL,
	[CalcFromDate] DATETIME NULL,
	[CalcUntilDate] DATETIME NULL,
	[ClientFiscalYrID] INT NULL,
	[closingBalanceConsistent] NVARCHAR(255) NULL,
	[CreditorNumRangeFID] INT NULL,
	[DebitorNumRangeFID] INT NULL,
	[depreciationConsistent] NVARCHAR(255) NULL,
	[DocumentNumberFID] INT NULL,
	[DocumentNumberIncBaseFID] INT NULL,
	[DocumentNumberIncCreditFID] INT NULL,
	[DocumentNumberIncInvoiceFID] INT NULL,
	[DocumentNumberIncPaymentFID] INT NULL,
	[DocumentNumberOutBaseFID] INT NULL,
	[DocumentNumberOutCreditFID] INT NULL,
	[DocumentNumberOutInvoiceFID] INT NULL,
	[DocumentNumberOutPaymentFID] INT NULL,
	[FID] INT NULL,
	[financialReportConsistent] NVARCHAR(255) NULL,
	[FiscalYearID] INT NULL,
	[IsCreditorInvoiceCreator] BIT NOT NULL DEFAULT 0,
	[IsDebitorInvoiceCreator] BIT NOT NULL DEFAULT 0,
	[midYearExpenseConsistent] NVARCHAR(255) NULL,
	[NumRangeBankIncomePostID] INT NULL,
	[NumRangeBankOutgoPostID] INT NULL,
	[NumRangeCashIncomePostID] INT NULL,
	[NumRangeCashOutgoPostID] INT NULL,
	[NumRangeExchangePostID] INT NULL,
	[NumRangeInRecID] INT NULL,
	[NumRangeJournalID] INT NULL,
	[NumRangeOutRecID] INT NULL,
	[NumRangeSalaryID] INT NULL,
	[openingBalanceConsistent] NVARCHAR(255) NULL,
	[PaymentRunsClient] NVARCHAR(255) NULL,
	[PaymentRunsSupplier] NVARCHAR(255) NULL,
	[PaymentsClient] NVARCHAR(255) NULL,
	[PaymentsDebitor] NVARCHAR(255) NULL,
	[PaymentsSupplier] NVARCHAR(255) NULL,
	[Period2FromDate] DATETIME NULL,
	[Period2UntilDate] DATETIME NULL,
	[PeriodFromDate] DATETIME NULL,
	[PeriodUntilDate] DATETIME NULL,
	[profitLossAllocationConsistent] NVARCHAR(255) NULL,
	[ReportingFromDate] DATETIME NULL,
	[ReportingUntilDate] DATETIME NULL,
	[statisticReportConsistent] NVARCHAR(255) NULL,
	[TransactionBankAccount] INT NULL,
	[TransactionCreditor] NVARCHAR(255) NULL,
	[TransactionDebitor] NVARCHAR(255) NULL,
	[TransactionGlAccount] INT NULL,
	[UserFID] INT NULL,
	[yearEndApportionmentConsistent] NVARCHAR(255) NULL
)
GO

IF OBJECT_ID(N'Vat') IS NULL
CREATE TABLE [Vat] (
	[VatID] INT IDENTITY(1,1) PRIMARY KEY,
	[accountCostCtr] NVARCHAR(255) NULL,
	[AccountFID] INT NULL,
	[accountTransaction] NVARCHAR(255) NULL,
	[accountVAT] NVARCHAR(255) NULL,
	[AccountVatID] INT NULL,
	[Client] NVARCHAR(255) NULL,
	[ClientFID] INT NULL,
	[ClientID] INT NULL,
	[Code] NVARCHAR(255) NULL,
	[descr] NVARCHAR(255) NULL,
	[Description] NVARCHAR(255) NULL,
	[enumCode] NVARCHAR(255) NULL,
	[fid] INT NULL,
	[Kind] NVARCHAR(255) NULL,
	[MaybeNegative] BIT NOT NULL DEFAULT 0,
	[OrderNum] INT NULL,
	[Rate] NVARCHAR(255) NULL,
	[Tag] NVARCHAR(255) NULL,
	[TzClientFID] INT NULL,
	[TzVATID] INT NULL,
	[TzVATName] NVARCHAR(255) NULL,
	[VatCode] NVARCHAR(255) NULL,
	[VATQuoteAID] INT NULL
)
GO

IF OBJECT_ID(N'VATGroup') IS NULL
CREATE TABLE [VATGroup] (
	[ID] NVARCHAR(255) NOT NULL PRIMARY KEY,
	[Code] NVARCHAR(255) NULL,
	[Description] NVARCHAR(255) NULL,
	[GlobalID] INT NULL,
	[GroupGUID] UNIQUEIDENTIFIER NULL,
	[Guid] UNIQUEIDENTIFIER NULL,
	[InvariantCode] NVARCHAR(255) NULL,
	[TzVATGroupID] INT NULL
)
GO

IF OBJECT_ID(N'VATGroupDetail') IS NULL
CREATE TABLE [VATGroupDetail] (
	[VATGroupDetailID] INT IDENTITY(1,1) PRIMARY KEY,
	[TzVATFID] INT NULL,
	[TzVATPeriodGroupID] INT NULL,
	[VatFID] INT NULL,
	[VatGroupFID] INT NULL,
	[VATPeriodGroupFID] INT NULL
)
GO

IF OBJECT_ID(N'VATPeriod') IS NULL
CREATE TABLE [VATPeriod] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[ClientFID] INT NULL,
	[ClientID] INT NULL,
	[DateFrom] DATETIME NULL,
	[DateVATPeriodFrom] DATETIME NULL,
	[FiscalYearFID] INT NULL,
	[Fkey_Client] NVARCHAR(255) NULL,
	[LinkVATReport] UNIQUEIDENTIFIER NULL,
	[ReportID] UNIQUEIDENTIFIER NULL,
	[TzClientFID] INT NULL,
	[TzDateFrom] DATETIME NULL,
	[TzVATPeriodID] INT NULL,
	[VatPerID] INT NULL,
	[zsCPListType] INT NULL
)
GO

IF OBJECT_ID(N'VATPeriodGroup') IS NULL
CREATE TABLE [VATPeriodGroup] (
	[ID] INT IDENTITY(1,1) PRIMARY KEY,
	[GroupGUID] UNIQUEIDENTIFIER NULL,
	[Tax] NVARCHAR(255) NULL,
	[TzVATGroupID] INT NULL,
	[TzVATPeriodGroupID] INT NULL,
	[TzVATPeriodID] INT NULL,
	[VATGroupLinks1] UNIQUEIDENTIFIER NULL,
	[VATPeriodFID] INT NULL,
	[VATPeriodID] INT NULL
)
GO

IF OBJECT_ID(N'VATRate') IS NULL
CREATE TABLE [VATRate] (
	[VATRateID] INT IDENTITY(1,1) PRIMARY KEY,
	[AccountID] INT NULL,
	[COAAccountTemplateID] INT NULL,
	[IsInputTax] BIT NOT NULL DEFAULT 0,
	[Rate] DECIMAL(19,4) NULL,
	[Rate1] NVARCHAR(255) NULL,
	[Rate2] NVARCHAR(255) NULL,
	[Rate3] NVARCHAR(255) NULL,
	[TzVATQuote] DECIMAL(19,4) NULL,
	[TzVATRate] DECIMAL(19,4) NULL,
	[VATCatID] INT NULL,
	[VatFID] INT NULL,
	[VATPeriodFID] INT NULL
)
GO

IF OBJECT_ID(N'ZipCode') IS NULL
CREATE TABLE [ZipCode] (
	[ZipCodeID] INT IDENTITY(1,1) PRIMARY KEY,
	[CityName] NVARCHAR(255) NULL,
	[CountryCode] NVARCHAR(255) NULL,
	[StateCode] NVARCHAR(255) NULL,
	[ZipCode] NVARCHAR(255) NULL
)
GO

IF NOT EXISTS (SELECT 1 FROM [DBInfo])
INSERT INTO [DBInfo] ([dbVersion]) VALUES ('0.0.0.0')
GO

-- The product language (TzTypesSettings.ProductLanguageFID), as the server's Localization/English.xml gives it.
IF NOT EXISTS (SELECT 1 FROM [LocLanguage] WHERE [Language] = 'en')
INSERT INTO [LocLanguage] ([Name], [Language], [Version]) VALUES ('English', 'en', '1.0')
GO

-- The report language of the product language (beside none, -1, which the server answers with the stored ones).
IF NOT EXISTS (SELECT 1 FROM [RepLanguage])
INSERT INTO [RepLanguage] ([code], [name]) VALUES ('en', 'English')
GO

-- The common reports (client -1): one of each report type the server's report classes make, named by its type.
IF NOT EXISTS (SELECT 1 FROM [Report] WHERE [ClientFID] = -1)
INSERT INTO [Report] ([ReportID], [ClientFID], [ReportName], [reportType]) VALUES
(NEWID(), -1, 'AccountStatement', 0),
(NEWID(), -1, 'AdvicePaymentReport', 1),
(NEWID(), -1, 'BalanceListMulti', 2),
(NEWID(), -1, 'BankAccountReport', 3),
(NEWID(), -1, 'BankReport', 4),
(NEWID(), -1, 'CapitalStatement', 8),
(NEWID(), -1, 'CashFlow', 9),
(NEWID(), -1, 'ClientLabel', 11),
(NEWID(), -1, 'ClientList', 12),
(NEWID(), -1, 'COA', 13),
(NEWID(), -1, 'COAGeneric', 16),
(NEWID(), -1, 'COAPeriods', 17),
(NEWID(), -1, 'COATechnical', 18),
(NEWID(), -1, 'CostCenterAccountStatement', 19),
(NEWID(), -1, 'CostCenterMulti', 20),
(NEWID(), -1, 'CountryReport', 21),
(NEWID(), -1, 'CREDITORSTATEMENT', 22),
(NEWID(), -1, 'CurrencyReport', 23),
(NEWID(), -1, 'DEBITORSTATEMENT', 24),
(NEWID(), -1, 'Depreciation_Table', 25),
(NEWID(), -1, 'DepreciationReport', 26),
(NEWID(), -1, 'Document', 27),
(NEWID(), -1, 'DocumentTemplate', 29),
(NEWID(), -1, 'FinancialRatio', 34),
(NEWID(), -1, 'FinancialStatementReport', 35),
(NEWID(), -1, 'GeneralBalanceSheetWithPy', 36),
(NEWID(), -1, 'GeneralBalanceSheetWithPyAndDif', 37),
(NEWID(), -1, 'GeneralProfitAndLossWithPy', 38),
(NEWID(), -1, 'GeneralProfitAndLossWithPyAndDif', 39),
(NEWID(), -1, 'GeneralProfitAndLossWithPyBudgetAndDif', 40),
(NEWID(), -1, 'InterestReport', 41),
(NEWID(), -1, 'LanguageReport', 42),
(NEWID(), -1, 'Liquidity_Levels', 43),
(NEWID(), -1, 'LiquidityPlaning', 44),
(NEWID(), -1, 'ManagementReport', 45),
(NEWID(), -1, 'NumberRangeReport', 46),
(NEWID(), -1, 'OfficialVATReport', 47),
(NEWID(), -1, 'PartnerReport', 51),
(NEWID(), -1, 'PaymentTermReport', 52),
(NEWID(), -1, 'PaymentTypeReport', 53),
(NEWID(), -1, 'ReceivablesPaymentJournal', 55),
(NEWID(), -1, 'ReceivablesPaymentRun', 56),
(NEWID(), -1, 'ReminderFeeReport', 57),
(NEWID(), -1, 'rep_GLValuation', 58),
(NEWID(), -1, 'rep_TransactionLog', 59),
(NEWID(), -1, 'rptCreditorsList', 61),
(NEWID(), -1, 'rptCreditorTurnover', 62),
(NEWID(), -1, 'rptDebtorsList', 63),
(NEWID(), -1, 'rptDebtorTurnover', 64),
(NEWID(), -1, 'RptFinanceAccountStatementWithBudgetType', 65),
(NEWID(), -1, 'RptFinanceCOABSType', 66),
(NEWID(), -1, 'RptFinanceCOABudgetType', 67),
(NEWID(), -1, 'RptFinanceCOAPLType', 68),
(NEWID(), -1, 'RptFinanceCOAPLWithPYandBudgType', 69),
(NEWID(), -1, 'RptFinanceCOASimpleBalanceType', 70),
(NEWID(), -1, 'RptFinanceCOAStartingBalanceType', 71),
(NEWID(), -1, 'RptFinanceCOAStatementType', 72),
(NEWID(), -1, 'RptFinanceCostCenterSingeOnlyCCType', 73),
(NEWID(), -1, 'RptFinanceCostCenterSingleType', 74),
(NEWID(), -1, 'RptFinanceCostCenterSingleWithPYandBudgType', 75),
(NEWID(), -1, 'RptFinanceCostCenterStatementType', 76),
(NEWID(), -1, 'RptFinanceProjectSingleType', 77),
(NEWID(), -1, 'RptFinanceProjectStatementType', 78),
(NEWID(), -1, 'rptParty', 79),
(NEWID(), -1, 'rptPartyAddressLabels', 80),
(NEWID(), -1, 'rptPartyAddressList', 81),
(NEWID(), -1, 'TransactionList', 89),
(NEWID(), -1, 'VATCodeReport', 90),
(NEWID(), -1, 'VATControl', 91),
(NEWID(), -1, 'VATOfficialReportSaved', 93),
(NEWID(), -1, 'zinsberechnung', 95),
(NEWID(), -1, 'ZIPCodeReport', 96)
GO

-- A common report collection (the print task's report job) of the balance sheet and the liquidity planning, of no language.
IF NOT EXISTS (SELECT 1 FROM [ReportCollection] WHERE [ClientFID] = -1)
INSERT INTO [ReportCollection] ([ClientFID], [name], [generalCaption], [repLanguageFID]) VALUES (-1, 'Month end', 'Balance sheet and liquidity planning', -1)
GO

IF NOT EXISTS (SELECT 1 FROM [ReportCollectionItem] i JOIN [ReportCollection] c ON c.[ReportCollectionID] = i.[reportCollectionFID] WHERE c.[ClientFID] = -1)
INSERT INTO [ReportCollectionItem] ([reportCollectionFID], [reportFID], [reportFilterFID])
SELECT c.[ReportCollectionID], r.[ReportID], -1 FROM [ReportCollection] c, [Report] r
WHERE c.[ClientFID] = -1 AND r.[ClientFID] = -1 AND r.[ReportName] IN ('RptFinanceCOABSType', 'LiquidityPlaning')
GO
