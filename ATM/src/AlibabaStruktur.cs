/*
 * Typed view of a remote record named Structur. Some fields are writable through SetProperty, and
 * several Int32 Key fields are read back as stored numbers. Loading goes through remote Lesen by
 * number or Lesen2 by ID and type, and the other methods forward to Einfuegen and Wechseln.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaStruktur : AlibabaEnumerableObject
	{
		public AlibabaStruktur(object _obj)
			: base(_obj)
		{
		}

		#region Properties
		public override string ObjectName { get { return "Structur"; } }

		public Int16 AbstandVorher { get { return (Int16)GetProperty("AbstandVorher"); } }
		/// <summary>
		/// The setters forward the value unchanged and discard the SetProperty result.
		/// </summary>
		public string Bezeichnung { get { return (string)GetProperty("Bezeichnung"); } set { SetProperty("Bezeichnung", value); } }
		public string Bezeichnung2 { get { return (string)GetProperty("Bezeichnung2"); } set { SetProperty("Bezeichnung2", value); } }
		public string CompareID { get { return (string)GetProperty("CompareID"); } }
		public Boolean FlagNeueSeite { get { return (Boolean)GetProperty("FlagNeueSeite"); } }
		public Boolean IstHaben { get { return (Boolean)GetProperty("IstHaben"); } set { SetProperty("IstHaben", value); } }
		public string KeyId { get { return (string)GetProperty("KeyId"); } set { SetProperty("KeyId", value); } }
		public Int32 KeyNr { get { return (Int32)GetProperty("KeyNr"); } }
		public Int32 KeyBruder { get { return (Int32)GetProperty("KeyBruder"); } }
		public Int32 KeySohn { get { return (Int32)GetProperty("KeySohn"); } }
		public Int32 KeyVater { get { return (Int32)GetProperty("KeyVater"); } }
		public Int16 Typ { get { return (Int16)GetProperty("Typ"); } set { SetProperty("Typ", value); } }
		public Boolean Unsichtbar { get { return (Boolean)GetProperty("Unsichtbar"); } }
		public Int16 WurzelTyp { get { return (Int16)GetProperty("WurzelTyp"); } set { SetProperty("WurzelTyp", value); } }
		public Boolean Vergleichen { get { return (Boolean)GetProperty("Vergleichen"); } }
		public string Zaehler1 { get { return (string)GetProperty("Zaehler1"); } }
		public string Zaehler2 { get { return (string)GetProperty("Zaehler2"); } }
		public Int16 ZaehlerTyp1 { get { return (Int16)GetProperty("ZaehlerTyp1"); } }
		public Int16 ZaehlerTyp2 { get { return (Int16)GetProperty("ZaehlerTyp2"); } }
		#endregion
		#region Methods
		public Int16 LoadByKeyNr(Int32 _keyNr)
		{
			return (Int16)InvokeMethod("Lesen", new object[] { _keyNr });
		}

		public Int16 LoadByKeyId(string _keyId, Int32 _typ)
		{
			// Both arguments go to Lesen2 in this order; the Int16 returned is the remote status
			// code.
			return (Int16)InvokeMethod("Lesen2", new object[] { _keyId, _typ });
		}

		public Int16 Einfugen(object mandant, Int64 keyNr, Int32 wie)
		{
			// The remote method is named Einfuegen and receives keyNr and wie as its arguments.
			return (Int16)InvokeMethod("Einfuegen", new object[] { keyNr, wie });
		}

		public void SelectCoa(Int32 _coaId)
		{
			Int16 result = (Int16)InvokeMethod("Wechseln", new object[] { _coaId });
			// Any nonzero status counts as failure; for example, a result of 3 throws with a
			// message ending in "result = 3".
			if (result != 0)
			{
				throw new System.Exception("Error selecting COA, result = " + result.ToString());;
			}
		}


		#endregion

	}
}
