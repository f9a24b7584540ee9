/*
 * Holds the settings that database jobs share, by default targeting all databases without dropping
 * users; subclasses supply the action type and detail text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using IxtaVik;

namespace RenvaVex {

	public abstract class DatabaseJobSettings : Settings, IActionSettings, IXmlSerializable {

		public DatabaseJobSettings() : base() {
			DropAllUsers = false;
			AllDatabases = true;
			DataBases = new List<string>();
		}

		public bool ClientDependent => false;
		public bool DropAllUsers { get; set; }
		public bool AllDatabases { get; set; }
		public List<string> DataBases { get; set; }

		/// <summary>
		/// Both read-only properties call the subclass override on every read, so nothing is
		/// cached.
		/// </summary>
		public ActionType ActionType => OnGetActionType();
		public string Details => OnGetDetails();
		public abstract ActionType OnGetActionType();
		public abstract string OnGetDetails();

	}

}
