/*
 * Binds the partner view type to the shared data view manager behaviour, with no extra schema
 * data.
 */
using IxtaVik;

namespace JalraRex {
  class TzPartnerDVManager : TzDBDataViewManager {
    internal TzPartnerDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.PartnerDataView;
      }
    }
  }
}
