/*
 * Copies bank, party, address and remittance data from the source interfaces onto dynamic pain.001
 * document nodes through overridable hooks. Text values go through SepaTextConverter.SepaConvert
 * first; the BIC is copied unconverted.
 */
using Obbenix.EPC21708;

namespace ZALVILIX
{
    public abstract partial class pain_001_001Manager : XmlDocumentManager
    {
        protected virtual void OnFillBank(dynamic bank, IBank sourceBank)
        {
            bank.FinInstnId.BICFI = sourceBank.BICFI;
        }

         
        /// <summary>
        /// Builds the new element from the Strd list itself and appends it before returning it, so
        /// the caller fills an entry already in the list.
        /// </summary>
        protected virtual dynamic OnAddStrdRemittanceInfo(dynamic transfer)
        {
            dynamic remittanceInfo = CreateListPropertyObject(transfer.RmtInf.Strd);
            transfer.RmtInf.Strd.Add(remittanceInfo);            
            return remittanceInfo;
        }

        protected virtual void OnAddUstrdRemittanceInfo(dynamic transfer, string value)
        {                        
            transfer.RmtInf.Ustrd.Add(SepaTextConverter.SepaConvert(value));
        }


        protected virtual void FillParty(dynamic party, IParty sourceParty, bool addAddress)
        {
            //Use SEPA char codeable text constraints (Basic Latin code)
            party.Nm = SepaTextConverter.SepaConvert(sourceParty.Nm);
            // When addAddress is false, PstlAdr is left untouched.
            if (addAddress)
            {
                FillAddress(party.PstlAdr, sourceParty.PstlAdr);
            }
        }

        protected virtual void FillAddress(dynamic address, IPostalAddress sourceAddress)
        {           
            address.StrtNm = SepaTextConverter.SepaConvert(sourceAddress.StrtNm);
            address.BldgNb = SepaTextConverter.SepaConvert(sourceAddress.BldgNb);
            address.PstCd = SepaTextConverter.SepaConvert(sourceAddress.PstCd);
            address.TwnNm = SepaTextConverter.SepaConvert(sourceAddress.TwnNm);
            address.Ctry = SepaTextConverter.SepaConvert(sourceAddress.Ctry);
            // Lines are appended to whatever AdrLine already holds, so filling the same address
            // twice yields each line twice.
            foreach (var adrLine in sourceAddress.AdrLine)
            {
                address.AdrLine.Add(SepaTextConverter.SepaConvert(adrLine));
            }

        }
    }
}
