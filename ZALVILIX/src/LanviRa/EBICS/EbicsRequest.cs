/*
 * Stores the bank settings and the order given to its constructor; CreateTransactions returns a
 * new empty list on every call.
 */
using System.Collections.Generic;
using System.IO.Compression;
using LanviRa.EBICS.Keys;
using Obbenix.Core.ISO20022;

namespace LanviRa.EBICS
{
    public class EbicsRequest
    {
        EBICSBankSettings _bankSettings;
        EbicsOrder _order;

        public EbicsRequest(EBICSBankSettings bankSettings,EbicsOrder order)
        {
            _bankSettings = bankSettings;
            _order = order;

        }

        public List<EbicsTransaction> CreateTransactions()
        {
            var trasactions = new List<EbicsTransaction>();

            return trasactions;
        }


    }
}
