namespace IxtaVik
{
	public enum TzLicenseItemType
	{
		AllowedUserAccounts,
		ApiUser,
		Archive,
		ATMBundleCustomized,
		BProcessDocumentProcess,
		ConcurrentLicense,
		CostCenter,
		DMS,
		DmsDLL,
		ExtendedProcess,
		ExtendedProcessAddonHQ,
		ExtendedProcessExport,
		ExtendedProcessHQ,
		LIC_CLIENT,
		LIC_PELLAREX,
		Obbenix_DMS,
		Obbenix_DMS_FileSystem,
		Obbenix_DMS_OData,
		Obbenix_DMS_SharePoint,
		ObbenixUser,
		OnPaymentInternalCash,
		WebUserPackage
	}
}
