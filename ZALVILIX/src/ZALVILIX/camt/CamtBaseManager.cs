/*
 * Reads an ISO 20022 camt-style XML report into an object tree of group header, B-level items,
 * entries, entry details and transaction details. The camtManager constructor calls
 * FillFromDocument at once, so a subclass's RootName, BLevelName and OnAddBLevel run during base
 * construction, before the subclass constructor body. Parsing flows FillFromDocument → GetEntries
 * → GetEntryDetails → GetTransactionsDetails. An entry's currency-exchange data is passed down as
 * a fallback for transactions that carry none of their own. After loading, GetDocumentValues
 * summarises the tree, and RemoveEntriesByPeriod trims entries in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZALVILIX.camt
{
    /// <summary>
    /// The constructor fills all four members with empty objects. GetTransactionsDetails then
    /// overwrites each with the GetParty or GetAccount result, which is null when the XML node is
    /// missing, so parsed instances can hold nulls here.
    /// </summary>
    public class RelatedParties
    {
        public RelatedParties()
        {
            Dbtr = new Party() ;
            Cdtr = new Party() ;
            DbtrAcct = new Account() ;
            CdtrAcct = new Account() ;
        }

        public Party Dbtr { get; set; }
        public Account DbtrAcct { get; set; }
        public Party Cdtr { get; set; }
        public Account CdtrAcct { get; set; }
    }

    /// <summary>
    /// IBAN and Id come from separate XML paths (Id/IBAN and Id/Othr/Id). Either or both can be
    /// null.
    /// </summary>
    public class Account : IAccount
    {
        public string IBAN { get; set; }
        public string Id { get; set; }
    }

    public class PostalAddress : IPostalAddress
    {
        public string StrtNm { get; set; }
        public string BldgNb { get; set; }
        public string PstCd { get; set; }
        public string TwnNm { get; set; }
        public string Ctry { get; set; }
        /// <summary>
        /// Starts as an empty list, never null by default. GetAddress appends each AdrLine child in
        /// document order.
        /// </summary>
        public List<string> AdrLine { get { return _addressLines; } set { _addressLines = value; } }
        private List<string> _addressLines = new List<string>();
    }

    public class Party
    {
        public string Nm { get; set; }
        public PostalAddress PstlAdr { get { return _address ; } set { _address = value; } }
        /// <summary>
        /// This default empty address is replaced by GetAddress's result, which is null when the
        /// party has no PstlAdr.
        /// </summary>
        private PostalAddress _address = new PostalAddress();
    }

    /// <summary>
    /// PageNumber and IsLastPage stay 0 and false when the header has no MsgPgntn element.
    /// </summary>
    public class GroupHeader
    {
        public DateTime CreationDate { get; set; }
        public bool IsLastPage { get; set; }
        public string MsgId { get; set; }
        public int PageNumber { get; set; }
    }

    /// <summary>
    /// After parsing, Currency may be the foreign-amount currency rather than the currency of
    /// Amount; see GetTransactionsDetails. ExchangeRate is 1 unless some exchange data was found.
    /// </summary>
    public class TransactionDetails
    {
        public TransactionDetails()
        {
            RltdPties = new RelatedParties();
        }

        public decimal Amount { get; set; }
        public decimal FcAmount { get; set; }
        public decimal ExchangeRate { get; set; }
        public string Currency { get; set; }
        public CreditDebitCode CreditDebitCode { get; set; }
        public RelatedParties RltdPties { get; set; }
        public string Ref { get; set; }
        public string PaymentID { get; set; }
        public string EndToEndID { get; set; }
        public string RemittanceText { get; set; }
        public string AcctSvcrRef { get; set; }
    }

    /// <summary>
    /// Amount, Currency and CreditDebitCode are only filled for batch details. A non-batch detail
    /// keeps PaymentID as the empty string, Amount 0 and Currency null.
    /// </summary>
    public class EntryDetails
    {
        public EntryDetails()
        {
            PaymentID = string.Empty;
            IsBatch = false;
            TransactionDetails = new List<TransactionDetails>();
        }

        public List<TransactionDetails> TransactionDetails { get; private set; }
        public string PaymentID { get; set; }
        public bool IsBatch { get; set; }
        public decimal Amount { get; set; }
        public decimal FcAmount { get; set; }
        public decimal ExchangeRate { get; set; }
        public string Currency { get; set; }
        public CreditDebitCode CreditDebitCode { get; set; }
    }

    /// <summary>
    /// SequenceNumber is -1 when the XML has no ElctrncSeqNb. AccountNumber holds either the IBAN
    /// or the Othr/Id value.
    /// </summary>
    public abstract class BLevelItem : IBLevelItem
    {
        public BLevelItem()
        {
            Entries = new List<Entry>();
        }

        public string AccountNumber { get; set; }
        public DateTime CreationDate { get; set; }
        public string Id { get; set; }
        public int SequenceNumber { get; set; }
        public List<Entry> Entries { get; private set; }
    }

    /// <summary>
    /// BookingDate and ValueDate are DateTime.MinValue when their XML nodes are absent. FcAmount
    /// and ExchangeRate stay 0 when no currency exchange was found.
    /// </summary>
    public class Entry
    {
        public Entry()
        {
            EntryDetails = new List<EntryDetails>();
        }

        public decimal Amount { get; set; }
        public decimal FcAmount { get; set; }
        public decimal ExchangeRate { get; set; }
        public string Currency { get; set; }
        public CreditDebitCode CreditDebitCode { get; set; }
        public EntryStatus Status { get; set; }
        public DateTime BookingDate { get; set; }
        public DateTime ValueDate { get; set; }
        public string AcctSvcrRef { get; set; }
        public string AddtlNtryInf { get; set; }
        public List<EntryDetails> EntryDetails { get; private set; }        
    }

    /// <summary>
    /// The new() constraint lets FillFromDocument create one T per B-level XML element.
    /// </summary>
    public abstract class camtManager<T> : XmlDocumentManager, ICamtManager where T : BLevelItem, new()
    {
        protected abstract string BLevelName { get; }
        protected abstract string RootName { get; }
        protected abstract string ReportTypeName { get; }

        public camtManager(object document)
            : base(document)
        {
            BLevelItems = new List<T>();
            FillFromDocument();
        }

        public override string GetID
        {
            // Aggregate starts from MsgId and replaces each platform-invalid file-name character
            // in turn with "_". For example, MsgId "AB/12" yields ReportTypeName + "_AB_12".
            get { return ReportTypeName + "_" + System.IO.Path.GetInvalidFileNameChars().Aggregate(GrpHdr.MsgId, (current, c) => current.Replace(c.ToString(), "_")); }
        }

        /// <summary>
        /// Called after Id, SequenceNumber, CreationDate, AccountNumber and Entries are set, and
        /// before the item joins BLevelItems. It runs during construction.
        /// </summary>
        protected virtual void OnAddBLevel(T item, XmlNode node)
        {
        }

        public GroupHeader GrpHdr { get; private set; }
        public XmlDocument XmlDocument { get { return Document as XmlDocument; } }

        public List<T> BLevelItems { get; set; }
        /// <summary>
        /// Builds a new list on each access, so adding to or removing from the returned list does
        /// not change BLevelItems.
        /// </summary>
        List<IBLevelItem> ICamtManager.BLevelItems
        {
            get { return BLevelItems.Cast<IBLevelItem>().ToList(); }
        }

        /// <summary>
        /// The initial values are overwritten, and id ends as the raw MsgId, not GetID. withDetails
        /// looks only at the first detail of the first entry of the first item. With no entries,
        /// minBookDate stays MaxValue and maxBookDate stays MinValue. An entry without BookgDt has
        /// MinValue and so pulls minBookDate down to MinValue.
        /// </summary>
        public void GetDocumentValues(out DateTime creationDate, out string id, out bool withDetails, out DateTime minBookDate, out DateTime maxBookDate)
        {
            creationDate = DateTime.MinValue;
            id = GetID;
            withDetails = false;
            minBookDate = DateTime.MaxValue;
            maxBookDate = DateTime.MinValue;

            creationDate = GrpHdr.CreationDate;
            id = GrpHdr.MsgId;

            if (BLevelItems.Count > 0 && BLevelItems[0].Entries.Count > 0 && BLevelItems[0].Entries[0].EntryDetails.Count > 0)
                withDetails = BLevelItems[0].Entries[0].EntryDetails[0].TransactionDetails.Count > 0;

            foreach (T item in BLevelItems)
            {
                foreach (Entry entry in item.Entries)
                {
                    if (entry.BookingDate < minBookDate)
                        minBookDate = entry.BookingDate;
                    if (entry.BookingDate > maxBookDate)
                        maxBookDate = entry.BookingDate;
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive. index only advances when an entry is kept, because RemoveAt
        /// shifts later entries down. Entries with no booking date (MinValue) are removed unless
        /// dateFrom is MinValue.
        /// </summary>
        public void RemoveEntriesByPeriod(DateTime dateFrom, DateTime dateTo)
        {
            foreach (T item in BLevelItems)
            {
                int index = 0;
                while (index < item.Entries.Count)
                {
                    Entry entry = item.Entries[index];
                    if (entry.BookingDate < dateFrom || entry.BookingDate > dateTo)
                        item.Entries.RemoveAt(index);
                    else
                        index++;
                }
            }
        }

        private void FillFromDocument()
        {
            GrpHdr = new GroupHeader();
            // MsgId and CreDtTm are required. The element indexer returns null for a missing
            // child, and the following InnerText then throws.
            GrpHdr.MsgId = XmlDocument.DocumentElement[RootName]["GrpHdr"]["MsgId"].InnerText;
            GrpHdr.CreationDate = XmlConvert.ToDateTime(XmlDocument.DocumentElement[RootName]["GrpHdr"]["CreDtTm"].InnerText, XmlDateTimeSerializationMode.Unspecified);

            if (XmlDocument.DocumentElement[RootName]["GrpHdr"]["MsgPgntn"] != null)
            {
                GrpHdr.PageNumber = int.Parse(XmlDocument.DocumentElement[RootName]["GrpHdr"]["MsgPgntn"]["PgNb"].InnerText);
                // XmlConvert.ToBoolean accepts "true"/"false" and the XML boolean forms "1" and
                // "0"; the text is lowered first so "true"/"false" in any case is accepted too.
                GrpHdr.IsLastPage = XmlConvert.ToBoolean(XmlDocument.DocumentElement[RootName]["GrpHdr"]["MsgPgntn"]["LastPgInd"].InnerText.ToLowerInvariant());
            }
 
            // The XPath starts with "//", so it matches BLevelName elements anywhere in the
            // document, not only under RootName. local-name() makes the match ignore namespace
            // prefixes.
            foreach (XmlNode node in XmlDocument.DocumentElement[RootName].SelectNodes(string.Format("//*[local-name()='{0}']", BLevelName)))
            {
                T item = new T();

                item.Id = node["Id"].InnerText;
                item.SequenceNumber = node["ElctrncSeqNb"] == null ? -1 : int.Parse(node["ElctrncSeqNb"].InnerText);
                item.CreationDate = XmlConvert.ToDateTime(node["CreDtTm"].InnerText, XmlDateTimeSerializationMode.Unspecified);
                // The IBAN is preferred, with Othr/Id as the fallback. An account with neither
                // fails here.
                if (node["Acct"]["Id"]["IBAN"] != null)
                    item.AccountNumber = node["Acct"]["Id"]["IBAN"].InnerText;
                else
                    item.AccountNumber = node["Acct"]["Id"]["Othr"]["Id"].InnerText;
                // GetEntries searches all descendants of this B-level node for Ntry elements.
                item.Entries.AddRange(GetEntries(node));
                OnAddBLevel(item, node);
 
                BLevelItems.Add(item);
            }
        }

        protected List<Entry> GetEntries(XmlNode node)
        {
            List<Entry> entries = new List<Entry>();

            foreach (XmlNode nodeEntry in node.SelectNodes(".//*[local-name()='Ntry']"))
            {
                Entry entry = new Entry();
                entry.Amount = XmlConvert.ToDecimal(nodeEntry["Amt"].InnerText);
                entry.Currency = nodeEntry["Amt"].Attributes["Ccy"].Value;
                ExchangeDetails exchangeRate;
                string fCCurrency;
                decimal fcAmount;
                // TxAmt is tried first. CntrValAmt is tried only when TxAmt is missing or lacks
                // Amt or CcyXchg. If both fail, exchangeRate stays null and GetEntryDetails
                // receives null.
                if (GetFCAmount(GetNode(nodeEntry, "AmtDtls", "TxAmt"), out fcAmount, out fCCurrency, out exchangeRate))
                {
                    entry.FcAmount = fcAmount;
                    // The rate is taken relative to the entry currency. With SrcCcy USD and
                    // XchgRate 1.25, a USD entry gets 1.25 and a EUR entry gets 1/1.25 = 0.8.
                    entry.ExchangeRate = exchangeRate.GetExchangeRate(entry.Currency);
                }
                else
                    if (GetFCAmount(GetNode(nodeEntry, "AmtDtls", "CntrValAmt"), out fcAmount, out fCCurrency, out exchangeRate))
                    {
                        entry.FcAmount = fcAmount;
                        entry.ExchangeRate = exchangeRate.GetExchangeRate(entry.Currency);
                    }

                // A missing CdtDbtInd gives null text and so UNKNOWN. Sts is required, and text
                // that matches no EntryStatus name falls back to BOOK.
                entry.CreditDebitCode = GetEnum<CreditDebitCode>(GetNodeText(nodeEntry["CdtDbtInd"]), CreditDebitCode.UNKNOWN);
                entry.Status = GetEnum<EntryStatus>(nodeEntry["Sts"].InnerText, EntryStatus.BOOK);
                entry.BookingDate = GetDateValue(nodeEntry["BookgDt"]);
                entry.ValueDate = GetDateValue(nodeEntry["ValDt"]);
                entry.AcctSvcrRef = GetNodeText(nodeEntry, "AcctSvcrRef");
                entry.AddtlNtryInf = GetNodeText(nodeEntry, "AddtlNtryInf");
                entry.EntryDetails.AddRange(GetEntryDetails(nodeEntry, exchangeRate));
                entries.Add(entry);
            }
            return entries;
        }

        private List<EntryDetails> GetEntryDetails(XmlNode node, ExchangeDetails entryRate)
        {
            List<EntryDetails> details = new List<EntryDetails>();

            // Only NtryDtls under this entry are matched, at any depth.
            foreach (XmlNode nodeDetails in node.SelectNodes(".//*[local-name()='NtryDtls']"))
            {
                EntryDetails detail = new EntryDetails();

                if (nodeDetails["Btch"] != null) // Batch
                {
                    XmlElement btch = nodeDetails["Btch"];

                    detail.IsBatch = true;
                    decimal amount;
                    string Currency;
                    // TtlAmt is optional. Without it, the batch detail keeps Amount 0 and Currency
                    // null.
                    if (GetAmount(btch["TtlAmt"], out amount, out Currency))
                    {
                        detail.Amount = amount;
                        detail.Currency = Currency;
                    }
                    detail.PaymentID = GetNodeText(btch, "PmtInfId");
                    detail.CreditDebitCode = GetEnum<CreditDebitCode>(GetNodeText(btch["CdtDbtInd"]), CreditDebitCode.UNKNOWN);
                }
                // Batch and non-batch details both collect their TxDtls.
                detail.TransactionDetails.AddRange(GetTransactionsDetails(nodeDetails, entryRate));
                details.Add(detail);
            }
            return details;
        }

        private List<TransactionDetails> GetTransactionsDetails(XmlNode node, ExchangeDetails entryRate)
        {
            List<TransactionDetails> details = new List<TransactionDetails>();
            foreach (XmlNode nodeTxDtls in node.SelectNodes(".//*[local-name()='TxDtls']"))
            {
                TransactionDetails detail = new TransactionDetails();

                decimal amount;
                string Currency;
                // Amt is tried first, then AmtDtls/InstdAmt/Amt. If neither exists, amount is 0
                // and Currency is the empty string.
                if (!GetAmount(nodeTxDtls["Amt"], out amount, out Currency))
                {
                    GetAmount(GetNode(nodeTxDtls, "AmtDtls", "InstdAmt", "Amt"), out amount, out Currency);
                }
                detail.Amount = amount;
                detail.Currency = Currency;
                // The default rate 1 is kept when no exchange data applies.
                detail.ExchangeRate = 1;

                ExchangeDetails exchRate;
                string fcCurrency;
                decimal fcAmount;
                if (GetFCAmount(GetNode(nodeTxDtls, "AmtDtls", "TxAmt"), out fcAmount, out fcCurrency, out exchRate))
                {
                    detail.FcAmount = fcAmount;
                    // detail.Currency switches to the foreign amount's currency, while the rate is
                    // computed from the transaction's own Currency local.
                    detail.Currency = fcCurrency;
                    detail.ExchangeRate = exchRate.GetExchangeRate(Currency);
                }
                else
                    if (GetFCAmount(GetNode(nodeTxDtls, "AmtDtls", "CntrValAmt"), out fcAmount, out fcCurrency, out exchRate))
                    {
                        detail.FcAmount = fcAmount;
                        detail.Currency = fcCurrency;
                        detail.ExchangeRate = exchRate.GetExchangeRate(Currency);
                    }
                    else
                    {
                        // With no transaction-level exchange, the entry's rate is used. For 100
                        // USD and an entry rate of SrcCcy USD at 1.1, FcAmount becomes 100, Amount
                        // becomes 110 and ExchangeRate 1.1. If entryRate is null, FcAmount stays
                        // 0.
                        if (entryRate != null)
                        {
                            detail.FcAmount = amount;
                            detail.Amount = entryRate.CalcFcAmount(amount, Currency);
                            detail.ExchangeRate = entryRate.GetExchangeRate(Currency);
                        }
                    }
            
                detail.CreditDebitCode = GetEnum<CreditDebitCode>(GetNodeText(nodeTxDtls["CdtDbtInd"]), CreditDebitCode.UNKNOWN);
                detail.AcctSvcrRef = GetNodeText(nodeTxDtls, "Refs", "AcctSvcrRef");
                detail.PaymentID = GetNodeText(nodeTxDtls, "Refs", "PmtInfId");
                detail.EndToEndID = GetNodeText(nodeTxDtls, "Refs", "EndToEndId");
                // A missing party or account node sets the member to null, replacing the
                // constructor's empty default.
                detail.RltdPties.Cdtr = GetParty(GetNode(nodeTxDtls, "RltdPties", "Cdtr"));
                detail.RltdPties.CdtrAcct = GetAccount(GetNode(nodeTxDtls, "RltdPties", "CdtrAcct"));
                detail.RltdPties.Dbtr = GetParty(GetNode(nodeTxDtls, "RltdPties", "Dbtr"));
                detail.RltdPties.DbtrAcct = GetAccount(GetNode(nodeTxDtls, "RltdPties", "DbtrAcct"));
                // Ref comes only from the structured creditor reference. RemittanceText reads just
                // the first Ustrd child, because the indexer returns the first match.
                detail.Ref = GetNodeText(nodeTxDtls, "RmtInf", "Strd", "CdtrRefInf", "Ref");
                detail.RemittanceText = GetNodeText(nodeTxDtls, "RmtInf", "Ustrd");
                details.Add(detail);
            }
            return details;
        }


        /// <summary>
        /// A null node gives null. A present node yields a party whose missing name or address is
        /// null.
        /// </summary>
        protected Party GetParty(XmlNode node)
        {
            if (node == null)
                return null;
            Party party = new Party();
            party.Nm = GetNodeText(node, "Nm");
            party.PstlAdr = GetAddress(GetNode(node, "PstlAdr"));
            return party;
        }

        protected Account GetAccount(XmlNode node)
        {
            if (node == null)
                return null;
            Account acct = new Account();

            // Only the Id inside Othr is taken, without any SchmeNm content.
            acct.Id = GetNodeText(node, "Id", "Othr", "Id");
            acct.IBAN = GetNodeText(node, "Id", "IBAN");
            return acct;
        }

        protected PostalAddress GetAddress(XmlNode node)
        {
            if (node == null)
                return null;
            PostalAddress adr = new PostalAddress();
            adr.StrtNm = GetNodeText(node, "StrtNm");
            adr.BldgNb = GetNodeText(node, "BldgNb");
            adr.PstCd = GetNodeText(node, "PstCd");
            adr.TwnNm = GetNodeText(node, "TwnNm");
            adr.Ctry = GetNodeText(node, "Ctry");
            // Only direct AdrLine children are read, in document order.
            foreach (XmlNode line in node.SelectNodes("*[local-name()='AdrLine']"))
                adr.AdrLine.Add(line.InnerText);
            return adr;
        }

        /// <summary>
        /// A Dt child is preferred. Otherwise the node's whole text is parsed, which also covers a
        /// DtTm child. A missing node (BookgDt and ValDt are optional) gives DateTime.MinValue.
        /// </summary>
        protected DateTime GetDateValue(XmlNode dateNode)
        {
            if (dateNode == null)
                return DateTime.MinValue;
            if (dateNode["Dt"] == null)
                return XmlConvert.ToDateTime(dateNode.InnerText, XmlDateTimeSerializationMode.Unspecified);
            return XmlConvert.ToDateTime(dateNode["Dt"].InnerText, XmlDateTimeSerializationMode.Unspecified);
        }

        /// <summary>
        /// Only SrcCcy drives GetExchangeRate. Any other currency, including TrgtCcy or null, gets
        /// 1/XchgRate, which throws DivideByZeroException when XchgRate is 0.
        /// </summary>
        protected class ExchangeDetails
        {
            public string SrcCcy { get; set; }
            public string TrgtCcy { get; set; }
            public Decimal XchgRate { get; set; }

            /// <summary>
            /// CalcAmount is the inverse of CalcFcAmount. For 110 in SrcCcy at rate 1.1 it gives
            /// 100.
            /// </summary>
            public Decimal CalcAmount(Decimal amount, string Currency)
            {
                return amount / GetExchangeRate(Currency);
            }

            public Decimal CalcFcAmount(Decimal amount, string Currency)
            {
                return amount * GetExchangeRate(Currency);
            }

            public Decimal GetExchangeRate(string currency)
            {
                return (currency == SrcCcy) ? XchgRate : 1 / XchgRate;
            }
        }

        /// <summary>
        /// Scans all values and compares each exactly and case-sensitively against its ToString
        /// name. A null or unknown name returns defValue.
        /// </summary>
        protected EN GetEnum<EN>(string enumName, EN defValue)
        {
            foreach (EN v in Enum.GetValues(typeof(EN)))
                if (v.ToString() == enumName)
                    return v;
            return defValue;
        }

        protected string GetNodeText(XmlNode node, params string[] path)
        {
            node = GetNode(node, path);
            if (node == null)
                return null;
            return node.InnerText;
        }

        /// <summary>
        /// Walks the path one child element name at a time and returns null as soon as a step is
        /// missing. With an empty path the given node, even null, is returned unchanged. A
        /// non-empty path needs a non-null start node.
        /// </summary>
        protected XmlNode GetNode(XmlNode node, params string[] path)
        {
            if (path != null)
            {
                foreach (string s in path)
                {
                    node = node[s];
                    if (node == null)
                        return null;
                }
            }
            return node;
        }

        /// <summary>
        /// A null node returns false with amount 0 and currency "". A present node must carry a Ccy
        /// attribute and decimal text.
        /// </summary>
        protected bool GetAmount(XmlNode node, out decimal amount, out string currency)
        {
            amount = 0;
            currency = string.Empty;
            if (node == null)
                return false;
            amount = XmlConvert.ToDecimal(node.InnerText);
            currency = node.Attributes["Ccy"].Value;
            return true;
        }


        /// <summary>
        /// Both Amt and CcyXchg must be present, or it returns false with the outs reset. Inside
        /// CcyXchg, XchgRate is required, while SrcCcy and TrgtCcy may be null.
        /// </summary>
        protected bool GetFCAmount(XmlNode node, out decimal amount, out string currency, out ExchangeDetails exchangeRate)
        {
            amount = 0;
            currency = string.Empty;
            exchangeRate = null;
            
            if (node == null)
                return false;

            if (node["Amt"] == null || node["CcyXchg"] == null)
                return false;

            amount = XmlConvert.ToDecimal(node["Amt"].InnerText);
            currency = node["Amt"].Attributes["Ccy"].Value;
            exchangeRate = new ExchangeDetails();
            exchangeRate.SrcCcy = GetNodeText(node["CcyXchg"]["SrcCcy"]);
            exchangeRate.TrgtCcy = GetNodeText(node["CcyXchg"]["TrgtCcy"]);
            exchangeRate.XchgRate = XmlConvert.ToDecimal(node["CcyXchg"]["XchgRate"].InnerText);
            return true;
        }
    }
}
