/*
 * Binds the numbers view type to the shared data view manager behaviour, with no extra schema
 * data.
 */
using IxtaVik;

namespace JalraRex {
  class TzNumRangeDVManager : TzDBDataViewManager {
    internal TzNumRangeDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}
    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.NumbersDataView;
      }
    }
  }
}
