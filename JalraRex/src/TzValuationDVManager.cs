/*
 * Valuation data-view manager that sets its view type and turns AlwaysWithSchema on, inheriting
 * everything else from the base manager.
 */
using IxtaVik;

namespace JalraRex
{
    internal class TzValuationDVManager : TzDBDataViewManager
    {
        internal TzValuationDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_VALUATION;
            }
        }

        protected override bool AlwaysWithSchema
        {
            get
            {
                return true;
            }
        }
    }
}
