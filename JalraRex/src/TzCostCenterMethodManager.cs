/*
 * Checks cost center method rows by replacing their preferred and controlling cost center source
 * IDs with the target IDs found through parent.FindID.
 */
using IxtaVik;

namespace JalraRex {
    class TzCostCenterMethodManager : TzTableManager {
        internal override TzTable TableEnum { get { return TzTable.CostCenterMethod; } }

        internal override TzCommandError OnCheckRow(TzDataRow row) {
            int costCenterFID = row[TzCostCenterMethodFilter.PreferedCostCenter].IntValue;
            int targetCostCenterFID = -1;
            if(parent.FindID(TzTable.CostCenter, costCenterFID, ref targetCostCenterFID)) {
                row[TzCostCenterMethodFilter.PreferedCostCenter].Value = targetCostCenterFID;
            } else {
                return TzCommandError.CVPreferedCostCenterFidWrong;
            }

            int controllingCenterFID = row[TzCostCenterMethodFilter.ControllingCostCenter].IntValue;
            int targetControllingCenterFID = -1;
            // A missing mapping for either reference rejects the row; both failures return
            // CVPreferedCostCenterFidWrong, so the code alone does not tell which reference
            // failed.
            if(parent.FindID(TzTable.CostCenter, controllingCenterFID, ref targetControllingCenterFID)) {
                row[TzCostCenterMethodFilter.ControllingCostCenter].Value = targetControllingCenterFID;
            } else {
                return TzCommandError.CVPreferedCostCenterFidWrong;
            }
            return base.OnCheckRow(row);
        }
    }
}
