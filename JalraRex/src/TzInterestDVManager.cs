/*
 * Binds the interest view type to the shared data view manager behaviour, with no extra schema
 * data.
 */
using IxtaVik;

namespace JalraRex {
  class TzInterestDVManager : TzDBDataViewManager {
    internal TzInterestDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.InterestDataView;
      }
    }
  }
}
