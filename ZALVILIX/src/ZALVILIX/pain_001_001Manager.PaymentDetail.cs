/*
 * Appends one credit transfer transaction to a payment instruction of an ISO 20022 pain.001
 * customer credit transfer document and keeps the group header totals in step. AddPaymentDetail
 * builds the transaction from an ICreditorPaymentDetail in this order: identifiers, payment type,
 * charge bearer, amount, creditor agent, parties, account, then structured and unstructured
 * remittance information. Object creation, enum mapping and the filling of bank, party, address
 * and account are delegated to other members of the partial class. The header counters live in the
 * shared Document, and each call raises NbOfTxs by one and adds the amount to CtrlSum.
 */
#pragma warning disable CS1591

namespace ZALVILIX
{
    using System;
    using System.Xml.Serialization;
    using Obbenix.EPC21708;

    /// <remarks/>
    public abstract partial class pain_001_001Manager : XmlDocumentManager
    {
        /// <summary>
        /// The chrgBrSpecified flag decides whether ChrgBr is emitted, except when the service
        /// level is exactly "SEPA", where it is always emitted.
        /// </summary>
        private void AddPaymentDetail(dynamic instruction, ICreditorPaymentDetail paymentDetail, bool chrgBrSpecified)
        {
            var transaction = CreateListPropertyObject(instruction.CdtTrfTxInf);

            transaction.PmtId.InstrId = paymentDetail.InstrId;
            transaction.PmtId.EndToEndId = paymentDetail.EndToEndId;

            if(!string.IsNullOrWhiteSpace(paymentDetail.LclInstrm))
            {
                transaction.PmtTpInf.LclInstrm.ItemElementName = GetEnumValue(transaction.PmtTpInf.LclInstrm.ItemElementName, ItemType.Prtry);
                transaction.PmtTpInf.LclInstrm.Item = paymentDetail.LclInstrm;
            }

            if (!string.IsNullOrWhiteSpace(paymentDetail.SvcLvl))
            {
                transaction.PmtTpInf.SvcLvl.Item = paymentDetail.SvcLvl;
                transaction.PmtTpInf.SvcLvl.ItemElementName = GetEnumValue(transaction.PmtTpInf.SvcLvl.ItemElementName, ItemType.Cd);
                // This is an ordinal, case-sensitive comparison, so "sepa" or " SEPA" take the
                // else branch. Every branch maps ChrgBr from the detail in the same way; only the
                // Specified flag differs.
                if (paymentDetail.SvcLvl == "SEPA")
                {
                    transaction.ChrgBr = GetEnumValue(transaction.ChrgBr, paymentDetail.ChrgBr);
                    transaction.ChrgBrSpecified = true;
                }
                else
                {
                    transaction.ChrgBr = GetEnumValue(transaction.ChrgBr, paymentDetail.ChrgBr);
                    transaction.ChrgBrSpecified = chrgBrSpecified;
                }
            }
            else
            {
                transaction.ChrgBr = GetEnumValue(transaction.ChrgBr, paymentDetail.ChrgBr);
                transaction.ChrgBrSpecified = chrgBrSpecified;
            }

            dynamic amount = CreateAmount();
            amount.Ccy = paymentDetail.CurrencyCode;
            amount.Value = paymentDetail.Amount;
            transaction.Amt.Item = amount;

            OnFillBank(transaction.CdtrAgt, paymentDetail.Bank);
            transaction.CdtrAgt.FinInstnId.ClrSysMmbId.ClrSysId.Item = paymentDetail.Bank.ClrSysId;
            transaction.CdtrAgt.FinInstnId.ClrSysMmbId.ClrSysId.ItemElementName = GetEnumValue(transaction.CdtrAgt.FinInstnId.ClrSysMmbId.ClrSysId.ItemElementName, ItemType.Cd);
            transaction.CdtrAgt.FinInstnId.ClrSysMmbId.MmbId = paymentDetail.Bank.BC;
            transaction.CdtrAgt.FinInstnId.Nm = SepaTextConverter.SepaConvert(paymentDetail.Bank.Nm);
            transaction.CdtrAgt.FinInstnId.Othr.Id = paymentDetail.Bank.Id;
            FillAddress(transaction.CdtrAgt.FinInstnId.PstlAdr, paymentDetail.Bank.PstlAdr);

            FillParty(transaction.Cdtr, paymentDetail.Cdtr, true);
            FillParty(transaction.UltmtCdtr, paymentDetail.UltmtCdtr, true);
            FillAccount(transaction.CdtrAcct, paymentDetail.CdtrAcct);

            instruction.CdtTrfTxInf.Add(transaction);

            foreach (IStandartRemittanceInformation rmtInf in paymentDetail.RmtInf.Strd)
            {
                var strdRemittanceInfo = OnAddStrdRemittanceInfo(transaction);
                foreach (IDocumentInformation item in rmtInf.RfrdDocInf)
                {
                    var docInf = CreateListPropertyObject(strdRemittanceInfo.RfrdDocInf);
                    docInf.Nb = item.Nb;
                    // DateTime.MinValue marks a referenced document without a related date, so
                    // RltdDtSpecified stays false and the date element is left out.
                    if (item.RltdDt != DateTime.MinValue)
                    {
                        docInf.RltdDt = item.RltdDt;
                        docInf.RltdDtSpecified = true;
                    }
                    else
                        docInf.RltdDtSpecified = false;

                    docInf.Tp.CdOrPrtry.Item = item.Prtry;
                    // Only the first non-blank Ref among this structured block's referenced
                    // documents becomes the creditor reference, and later ones are ignored.
                    if (string.IsNullOrWhiteSpace(strdRemittanceInfo.CdtrRefInf.Ref))
                    {
                        strdRemittanceInfo.CdtrRefInf.Ref = item.Ref;
                    }

                    strdRemittanceInfo.RfrdDocInf.Add(docInf);
                }
            }

            foreach (string remittanceInfo in paymentDetail.RmtInf.Ustrd)
            {
                // Each unstructured line passes through SepaTextConverter.SepaConvert before it is
                // attached, as the creditor agent name is above.
                OnAddUstrdRemittanceInfo(transaction, SepaTextConverter.SepaConvert(remittanceInfo));
            }

            int i = 0;
            // NbOfTxs is stored as a string. For example, "2" with CtrlSum 150 and Amount 50
            // becomes "3" and 200. If it does not parse, such as when it is null or empty,
            // counting restarts at "1" and CtrlSum is replaced by this amount.
            if (int.TryParse(this.Document.CstmrCdtTrfInitn.GrpHdr.NbOfTxs, out i))
            {
                this.Document.CstmrCdtTrfInitn.GrpHdr.NbOfTxs = (i + 1).ToString();
                this.Document.CstmrCdtTrfInitn.GrpHdr.CtrlSum = this.Document.CstmrCdtTrfInitn.GrpHdr.CtrlSum + paymentDetail.Amount;
            }
            else
            {
                this.Document.CstmrCdtTrfInitn.GrpHdr.NbOfTxs = "1";
                this.Document.CstmrCdtTrfInitn.GrpHdr.CtrlSum = paymentDetail.Amount;
            }

            // This is set on every call so that CtrlSum is serialized once any transaction has
            // been added.
            this.Document.CstmrCdtTrfInitn.GrpHdr.CtrlSumSpecified = true;
        }
    }
}
#pragma warning restore CS1591
