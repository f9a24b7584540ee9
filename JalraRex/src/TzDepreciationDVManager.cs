/*
 * Binds the depreciation view type to the shared data view manager behaviour, with no extra schema
 * data.
 */
using IxtaVik;

namespace JalraRex {
  class TzDepreciationDVManager : TzDBDataViewManager {
    internal TzDepreciationDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.DepreciationDataView;
      }
    }
  }
}
