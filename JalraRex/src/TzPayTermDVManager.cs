/*
 * Binds the payment term view type to the shared data view manager behaviour, with no extra schema
 * data.
 */
using IxtaVik;

namespace JalraRex {
  class TzPayTermDVManager : TzDBDataViewManager {
    internal TzPayTermDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.PayTermDataView;
      }
    }
  }
}
