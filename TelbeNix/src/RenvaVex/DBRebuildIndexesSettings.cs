/*
 * Supplies the fixed action type and the localized detail text for a database job that rebuilds
 * indexes, inheriting all other job settings.
 */
using System.Xml.Serialization;
using IxtaVik;

namespace RenvaVex {
	/// <summary>
	/// Database Rebuid Index settings.
	/// </summary>
	public class DBRebuildIndexesSettings : DatabaseJobSettings {

		public override ActionType OnGetActionType() {
			return ActionType.DatabaseRebuildIndexes;
		}

		public override string OnGetDetails() {
			return TzLocalization.CreateText(284336, "Reindex/Shrink DB");
		}
	}
}
