/*
 * Extends the EBICS bank settings with an order type and a file format for each supported ISO
 * 20022 document kind, which EBICSServerManager reads when it builds orders. The constructor sets
 * the defaults, for example XE2 for pain.001 uploads and Z53 for camt.053 downloads. CreateManager
 * returns an unconnected manager, and these settings are then passed to its Connect.
 */
using LanviRa.EBICS;

namespace SelviRel
{
    public class EBICSServerSettings: EBICSBankSettings, IBCServerSettings
    {
        public EBICSServerSettings()
        {
            pain001OrderType = "XE2";
            pain008OrderType = "XE3";
            pain002OrderType = "Z01";
            camt53OrderType = "Z53";
            camt54OrderType = "Z54";
            pain001FileFormat = "pain.001";
            pain008FileFormat = "pain.008";
            pain002FileFormat = "pain.002";
            camt53FileFormat = "camt.053";
            camt54FileFormat = "camt.054";
        }
        
        public string pain001OrderType { get; set; }
        public string pain008OrderType { get; set; }
        public string pain002OrderType { get; set; }
        public string camt53OrderType { get; set; }
        public string camt54OrderType { get; set; }
        public string pain001FileFormat { get; set; }
        public string pain008FileFormat { get; set; }
        public string pain002FileFormat { get; set; }
        public string camt53FileFormat { get; set; }
        public string camt54FileFormat { get; set; }
        public string UserName { get; set; }
        public string BankName { get; set; }

        public IBCManager CreateManager()
        {
            // Returns a fresh manager each call, which holds no reference to these settings until
            // Connect receives them.
            return new EBICSServerManager();
        }
    }
}
