/*
 * Common base for transaction-based views: it turns on static data, and it adds the transaction
 * journal table to whatever export filter the base class builds.
 */
using IxtaVik;

namespace JalraRex {
  abstract class TzTransactionDVManager : TzDBDataViewManager {
    internal TzTransactionDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}
    protected override bool HasStatic { get { return true; } }
    protected override TzFilter GetExportFilter() {
      return base.GetExportFilter() | TzTable.Transaction_Journal;
    }
  }
}
