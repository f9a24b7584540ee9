/*
 * Parses a transaction's fiscal year name and document number from the second and third file path
 * parts, after the client name.
 */
using System.Xml.Serialization;
using TelbeNix;

namespace RenvaVex
{
    public class LocalDMSTransactionFileSettings : LocalDMSClientFileSettings, IDMSTransactionFileSettings
    {
        public string FiscalYearName { get; set; }
        public int DocNum { get; set; }

        protected override void OnSetFileParts(string[] fileParts)
        {
            FiscalYearName = fileParts[1];
            // For example, "317.pdf" gives DocNum 317; a non-numeric name makes int.Parse throw
            // before the base sets ClientName.
            DocNum = int.Parse(System.IO.Path.GetFileNameWithoutExtension(fileParts[2]));
            base.OnSetFileParts(fileParts);
        }
    }
}
