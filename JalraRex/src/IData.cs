/*
 * Read-only contract: integer FiscalYearFID and AccTypeFID plus decimal debit and credit changes.
 */
using ZenveRa;
using IxtaVik;

namespace JalraRex {
    internal interface IData{
        int FiscalYearFID{ get;}
        int AccTypeFID{ get;}
        decimal ChangedAmountDebit{ get;}
        decimal ChangedAmountCredit{ get;}
    }
}
