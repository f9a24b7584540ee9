/*
 * Profile settings for the list-based DMS. Each factory override returns the BaseList settings
 * class for its kind, all closed over the same TFileProxySettings, so every file setting they
 * create produces proxies of that type. Receivables and payables both get
 * BaseListInvoiceDMSSettings. The two are told apart by PersonRole, which that class's constructor
 * sets to Payables.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using IxtaVik;
using RenvaVex;

namespace TelbeNix
{
    public abstract class BaseListDMSSettings<TFileProxySettings> : DMSProfileSettings
        where TFileProxySettings : class, IBaseListFileProxySettings, new()
    {
        public BaseListDMSSettings()
        {
        }


        protected override IDMSTransactionFileSettings OnCreateTransactionSettings()
        {
            return new BaseListTransactionDMSSettings<TFileProxySettings>();
        }

        protected override IDMSInvoiceFileSettings OnCreateReceivablesSettings()
        {
            return new BaseListInvoiceDMSSettings<TFileProxySettings>();
        }

        /// <summary>
        /// Same class as receivables. The payables role comes from the constructor default, and no
        /// role field is stored for it.
        /// </summary>
        protected override IDMSInvoiceFileSettings OnCreatePayablesSettings()
        {
            return new BaseListInvoiceDMSSettings<TFileProxySettings>();
        }

        protected override IDMSReportFileSettings OnCreateReportSettings()
        {
            return new BaseListReportDMSSettings<TFileProxySettings>();
        }

        protected override IDMSFileSettings OnCreateFileSettings()
        {
            return new BaseListDMSFileSettings<TFileProxySettings>();
        }
    }
}
