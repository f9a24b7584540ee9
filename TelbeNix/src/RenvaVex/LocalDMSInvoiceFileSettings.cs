/*
 * Parses an invoice's person role and number from its local file path parts, on top of the client
 * name. The role defaults to person until parts are set.
 */
using System.IO;
using System.Xml.Serialization;
using IxtaVik;
using TelbeNix;

namespace RenvaVex
{
    public class LocalDMSInvoiceFileSettings : LocalDMSClientFileSettings, IDMSInvoiceFileSettings
    {
        public LocalDMSInvoiceFileSettings()
            : base()
        {
            PersonRole = TzPersonRole.PR_PERSON;
        }

        public TzPersonRole PersonRole { get; set; }
        
        public int InvoiceNum { get; set; }

        protected override void OnSetFileParts(string[] fileParts)
        {
            // Only an exact match with this literal in the second part gives debitor; any other
            // value gives creditor.
            PersonRole = fileParts[1] == "Receivalbes" ? TzPersonRole.PR_DEBITOR : TzPersonRole.PR_CREDITOR;
            // The third part's name without its extension must be an integer, for example
            // "1042.pdf" gives 1042; otherwise int.Parse throws.
            InvoiceNum = int.Parse(Path.GetFileNameWithoutExtension(fileParts[2]));
            base.OnSetFileParts(fileParts);
        }
    }
}
