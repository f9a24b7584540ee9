/*
 * Standing-order data-view manager that sets only its view type and otherwise inherits all
 * behaviour from the base manager.
 */
using IxtaVik;

namespace JalraRex
{
    internal class TzStandingOrderDVManager : TzDBDataViewManager
    {
        internal TzStandingOrderDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_STANDING_ORDER;
            }
        }
    }
}
