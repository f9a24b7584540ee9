/*
 * Binds the language view type to the shared data view manager behaviour, with no extra schema
 * data.
 */
using IxtaVik;

namespace JalraRex {
  class TzLanguageDVManager : TzDBDataViewManager {
    internal TzLanguageDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.LanguageDataView;
      }
    }
  }
}
