/*
 * Reads a camt XML document into a group header and a list of B-level items, each holding entries,
 * entry details and transaction details. The constructor creates the list and runs
 * FillFromDocument at once. FillFromDocument reads the header under the root element named by the
 * subclass, then builds one T for each element whose local name equals BLevelName. GetEntries,
 * GetEntryDetails and GetTransactionsDetails go down one level each with namespace-agnostic XPath.
 * The helper region supplies null-tolerant node lookup, enum matching and amount parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using ZALVILIX.camt;

namespace ZALVILIX
{
    public abstract class camtManager<T> : XmlDocumentManager
        where T : BLevelItem, new()
    {

        /// <summary>
        /// FillFromDocument runs inside this base constructor, so the subclass overrides of
        /// BLevelName, RootName and OnAddBLevel run before the subclass constructor body. They must
        /// not rely on state that body sets. The list is created first because the fill adds to it.
        /// </summary>
        public camtManager(object document) : base(document)
        {
            BLevelItems = new List<T>();
            FillFromDocument();
        }

        protected abstract string BLevelName { get; }
        protected abstract string RootName { get; }
        protected abstract string ReportTypeName { get; }

        public override string GetID
        {
            // Every character that is invalid in a file name is replaced by an underscore in
            // MsgId. For example, report type "camt053" with MsgId "A/B" gives "camt053_A_B".
            get { return ReportTypeName + "_" + Path.GetInvalidFileNameChars().Aggregate(GrpHdr.MsgId, (current, c) => current.Replace(c.ToString(), "_")); }
        }

        protected virtual void OnAddBLevel(T item, XmlNode node) { }

        public GroupHeader GrpHdr { get; private set; }
        public XmlDocument XmlDocument { get { return Document as XmlDocument; } }
        public List<T> BLevelItems { get; set; }
        private void FillFromDocument()
        {
            GrpHdr = new GroupHeader();
            // GrpHdr, MsgId and CreDtTm are required. If one is missing, the indexer returns null
            // and the following member access throws.
            var r = XmlDocument.DocumentElement[RootName];
            GrpHdr.MsgId = r["GrpHdr"]["MsgId"].InnerText;
            GrpHdr.CreationDate = XmlConvert.ToDateTime(r["GrpHdr"]["CreDtTm"].InnerText, XmlDateTimeSerializationMode.Unspecified);

            // Pagination is optional. Without MsgPgntn, PageNumber and IsLastPage keep their
            // default values.
            if (r["GrpHdr"]["MsgPgntn"] != null)
            {
                GrpHdr.PageNumber = int.Parse(r["GrpHdr"]["MsgPgntn"]["PgNb"].InnerText);
                // XmlConvert.ToBoolean accepts "true"/"false" and the XML boolean forms "1" and
                // "0"; the text is lowered first so "true"/"false" in any case is accepted too.
                GrpHdr.IsLastPage = XmlConvert.ToBoolean(r["GrpHdr"]["MsgPgntn"]["LastPgInd"].InnerText.ToLowerInvariant());
            }

            // B-Levels
            foreach (XmlNode node in r.SelectNodes(String.Format("//*[local-name()='{0}']", BLevelName)))
            {
                // The query begins with //, so it searches the whole document, not only the
                // subtree under r. Matching on local-name() means any namespace prefix is ignored.
                T blItem = new T();
                blItem.Id = node["Id"].InnerText;
                // ElctrncSeqNb is optional, and -1 records that it is absent.
                blItem.SequenceNumber = node["ElctrncSeqNb"] == null ? -1 : int.Parse(node["ElctrncSeqNb"].InnerText);
                blItem.CreationDate = XmlConvert.ToDateTime(node["CreDtTm"].InnerText, XmlDateTimeSerializationMode.Unspecified);

                // IBAN is preferred. Otherwise Acct/Id/Othr/Id must exist, or the lookup throws.
                if (node["Acct"]["Id"]["IBAN"] != null)
                    blItem.AccountNumber = node["Acct"]["Id"]["IBAN"].InnerText;
                else
                    blItem.AccountNumber = node["Acct"]["Id"]["Othr"]["Id"].InnerText;

                blItem.Entries.AddRange(GetEntries(node));
                // The hook sees the item after its entries are filled but before it is added to
                // BLevelItems.
                OnAddBLevel(blItem, node);
                BLevelItems.Add(blItem);
            }
        }

        protected List<Entry> GetEntries(XmlNode node)
        {
            List<Entry> l = new List<Entry>();

            // The .// search finds Ntry elements at any depth below the B-level node, not only its
            // direct children.
            foreach (XmlNode ntryNode in node.SelectNodes(".//*[local-name()='Ntry']"))
            {
                Entry currentEntry = new Entry();

                currentEntry.Amount = XmlConvert.ToDecimal(ntryNode["Amt"].InnerText);
                currentEntry.Currency = ntryNode["Amt"].Attributes["Ccy"].Value;

                // In case of FC transaction
                decimal fcAmount, fcExchangeRate;
                string fcCurrency;
                // Only the foreign amount and the exchange rate are kept here. The entry's
                // Currency stays the one from Amt, and fcCurrency is discarded.
                if (GetFCAmount(GetNode(ntryNode, new string[] { "AmtDtls", "TxAmt" }), out fcAmount, out fcCurrency, out fcExchangeRate))
                {
                    currentEntry.FcAmount = fcAmount;
                    currentEntry.ExchangeRate = fcExchangeRate;
                }

                // A missing CdtDbtInd gives UNKNOWN. Sts is required, and text that matches no
                // EntryStatus member falls back to BOOK.
                currentEntry.CreditDebitCode = GetEnum(GetNodeText(ntryNode["CdtDbtInd"]), CreditDebitCode.UNKNOWN);
                currentEntry.Status = GetEnum(ntryNode["Sts"].InnerText, EntryStatus.BOOK);
                if (ntryNode["BookgDt"] != null)
                    currentEntry.BookingDate = GetDateValue(ntryNode["BookgDt"]);
                if (ntryNode["ValDt"] != null)
                    currentEntry.ValueDate = GetDateValue(ntryNode["ValDt"]);

                currentEntry.EntryDetails.AddRange(GetEntryDetails(ntryNode));

                l.Add(currentEntry);
            }

            return l;
        }

        List<EntryDetails> GetEntryDetails(XmlNode node)
        {
            List<EntryDetails> l = new List<EntryDetails>();

            // The .// search collects NtryDtls at any depth under the entry, each producing one
            // EntryDetails.
            foreach (XmlNode nDtls in node.SelectNodes(".//*[local-name()='NtryDtls']"))
            {
                EntryDetails entryDetails = new EntryDetails();

                // Batch
                if (nDtls["Btch"] != null)
                {
                    var btchNode = nDtls["Btch"];
                    entryDetails.IsBatch = true;
                    decimal amount;
                    string currency;
                    if (GetAmount(btchNode["TtlAmt"], out amount, out currency))
                    {
                        entryDetails.Amount = amount;
                        entryDetails.Currency = currency;
                    }

                    entryDetails.PaymentID = GetNodeText(btchNode, new string[] { "PmtInfId" });
                    entryDetails.CreditDebitCode = GetEnum(GetNodeText(btchNode["CdtDbtInd"]), CreditDebitCode.UNKNOWN);
                }

                // Transaction Details (7-Level)
                entryDetails.TransactionDetails.AddRange(GetTransactionsDetails(nDtls));

                l.Add(entryDetails);
            }

            return l;
        }

        private List<TransactionDetails> GetTransactionsDetails(XmlNode node)
        {
            List<TransactionDetails> l = new List<TransactionDetails>();

            // TxDtls are gathered at any depth below the NtryDtls node.
            foreach (XmlNode tx in node.SelectNodes(".//*[local-name()='TxDtls']"))
            {
                TransactionDetails txDetails = new TransactionDetails();

                decimal amount;
                string currency;

                decimal exchangeRate = decimal.One;

                // Try to use <Amt>, otherwise <InstdAmt>
                if (!GetAmount(tx["Amt"], out amount, out currency))
                {
                    // If neither Amt nor AmtDtls/InstdAmt/Amt exists, GetAmount leaves the amount
                    // at 0 and the currency empty.
                    GetAmount(GetNode(tx, new string[] { "AmtDtls", "InstdAmt", "Amt" }), out amount, out currency);
                }

                txDetails.Amount = amount;
                txDetails.Currency = currency;
                txDetails.ExchangeRate = decimal.One;

                // Try to use <TxAmt> or <CntrValAmt> (if available)
                decimal fcAmount;
                string fcCurrency;
                // TxAmt is tried before CntrValAmt. On success, Currency is replaced by the
                // foreign-amount currency, while Amount keeps the value from Amt or InstdAmt.
                if (GetFCAmount(GetNode(tx, new string[] { "AmtDtls", "TxAmt" }), out fcAmount, out fcCurrency, out exchangeRate))
                {
                    txDetails.FcAmount = fcAmount;
                    txDetails.Currency = fcCurrency;
                    txDetails.ExchangeRate = exchangeRate;
                }
                else if (GetFCAmount(GetNode(tx, new string[] { "AmtDtls", "CntrValAmt" }), out fcAmount, out fcCurrency, out exchangeRate))
                {
                    txDetails.FcAmount = fcAmount;
                    txDetails.Currency = fcCurrency;
                    txDetails.ExchangeRate = exchangeRate;
                }

                txDetails.CreditDebitCode = GetEnum(GetNodeText(tx["CdtDbtInd"]), CreditDebitCode.UNKNOWN);
                txDetails.PaymentID = GetNodeText(tx, new string[] { "Refs", "PmtInfId" });
                txDetails.EndToEndID = GetNodeText(tx, new string[] { "Refs", "EndToEndId" });

                l.Add(txDetails);
            }

            return l;
        }

        #region additional functions

        protected DateTime GetDateValue(XmlNode dateNode)
        {
            // The node can either wrap a Dt child or hold the date text itself. For example, a
            // BookgDt that contains only a DtTm element is parsed from that DtTm's text.
            return dateNode["Dt"] == null
                ? XmlConvert.ToDateTime(dateNode.InnerText, XmlDateTimeSerializationMode.Unspecified)
                : XmlConvert.ToDateTime(dateNode["Dt"].InnerText, XmlDateTimeSerializationMode.Unspecified);
        }

        /// <summary>
        /// Parses the ISO20022 enums e.G. CreditDebitCode=DBIT
        /// </summary>
        /// <typeparam name="EN">The type of the enum</typeparam>
        /// <param name="enumName">Name of the enum from the XML</param>
        /// <param name="defValue">The default value, if enum could not be parsed</param>
        /// <returns>The enum value</returns>
        protected EN GetEnum<EN>(string enumName, EN defValue)
        {
            // Each member name is compared exactly and case-sensitively. "DBIT" matches a member
            // named DBIT, while "dbit", an empty string or null return defValue.
            foreach (EN code in Enum.GetValues(typeof(EN)))
            {
                if (code.ToString() == enumName)
                {
                    return code;
                }
            }

            return defValue;
        }

        /// <summary>
        /// Gets the inner text of a xml node in respect to NULL values.
        /// The path may contain one or more nodes - the default values (null) is returned when one of the nodes is null!
        /// </summary>
        /// <param name="node">The xml node</param>
        /// <param name="path">A path to get the requested node (may be multiple nodes)</param>
        /// <returns>The inner text of the requested Xml node</returns>
        protected string GetNodeText(XmlNode node, string[] path = null)
        {
            node = GetNode(node, path);
            if (node == null)
                return null;

            return node.InnerText;
        }

        protected XmlNode GetNode(XmlNode node, string[] path)
        {
            // With a null or empty path the node itself is returned. Each step takes the first
            // child element with that name.
            if (path != null)
                foreach (var p in path)
                {
                    node = node[p];
                    if (node == null)
                        return null;
                }

            return node;
        }

        protected bool GetAmount(XmlNode node, out decimal amount, out string currency)
        {
            amount = decimal.Zero;
            currency = string.Empty;

            if (node == null)
                return false;

            // The node must have a Ccy attribute, or reading it throws. Text that is not a valid
            // xs:decimal makes XmlConvert throw.
            amount = XmlConvert.ToDecimal(node.InnerText);
            currency = node.Attributes["Ccy"].Value;
            return true;
        }

        protected bool GetFCAmount(XmlNode node, out decimal amount, out string currency, out decimal exchangeRate)
        {
            amount = decimal.Zero;
            currency = string.Empty;
            exchangeRate = decimal.One;

            if (node == null)
                return false;

            // Both Amt and CcyXchg must be present to count as a foreign-currency amount. If
            // either is missing, the outputs keep 0, empty and 1.
            if (node["Amt"] == null || node["CcyXchg"] == null)
                return false;

            amount = XmlConvert.ToDecimal(node["Amt"].InnerText);
            currency = node["Amt"].Attributes["Ccy"].Value;
            // The stored rate is the inverse of XchgRate, so an XchgRate of 0.8 gives 1.25. A zero
            // XchgRate throws DivideByZeroException, and a missing XchgRate child throws on
            // access.
            exchangeRate = decimal.One / XmlConvert.ToDecimal(node["CcyXchg"]["XchgRate"].InnerText);
            return true;
        }

        #endregion

    }
}
