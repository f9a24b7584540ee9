/*
 * Wraps a remote object named Beleg. Read-only totals come from GetProperty. Each method passes
 * its arguments by position to the remote method of the same name through InvokeMethod and unboxes
 * the reply. Buchen, Buchen2 and BuchenSt take growing argument lists, while Lesen, Leeren,
 * Ersetzen and the setters act on the whole object.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaBeleg : AlibabaObject
	{
		#region Constructor
		public AlibabaBeleg(object _obj)
			: base(_obj)
		{
		}
		#endregion

		#region AlibabaBeleg properties

		public Int32 AnzBuchungen { get { return (Int32)GetProperty("AnzBuchungen"); } }

		public Boolean IstLeer { get { return (Boolean)GetProperty("IstLeer"); } }

		public Single Bilanz { get { return (Single)GetProperty("Bilanz"); } }

		public override string ObjectName { get { return "Beleg"; } }
		#endregion


		// Methods
		public Int16 Buchen(object Datum, bool IstHaben, string KtoID, string Text, object Betrag)
		{
			// The array order must match the remote method's parameter order; unboxing to Int16
			// throws if the call yields null or a value of another type.
			return (Int16)InvokeMethod("Buchen", new object[] { Datum, IstHaben, KtoID, Text, Betrag });
		}

		public Int16 Buchen2(object Datum, bool IstHaben, string KtoID, string KstID, string Text, object Betrag, object BetragFW)
		{
			// Same call as Buchen, with KstID placed after KtoID and BetragFW appended at the end.
			return (Int16)InvokeMethod("Buchen2", new object[] { Datum, IstHaben, KtoID, KstID, Text, Betrag, BetragFW });
		}

		public Int16 BuchenSt(object Datum, bool IstHaben, string KtoID, string KstID, string Text, object Betrag, object BetragFW, object Steuerbetrag, object Steuer)
		{
			return (Int16)InvokeMethod("BuchenSt", new object[] { Datum, IstHaben, KtoID, KstID, Text, Betrag, BetragFW, Steuerbetrag, Steuer });
		}

		public Int16 BuchungAufOP(object mandant, string OPNr, bool ErsteBOP)
		{
			return (Int16)InvokeMethod("BuchungAufOP", new object[] { mandant, OPNr, ErsteBOP });
		}

		public Int16 Lesen(Int32 BelegNr, object mandant)
		{
			return (Int16)InvokeMethod("Lesen", new object[] { BelegNr, mandant });
		}

		public void Leeren()
		{
			// Uses the overload without an argument array; any result it returns is discarded.
			InvokeMethod("Leeren");
		}

		public Int16 Ersetzen(object mandant)
		{
			return (Int16)InvokeMethod("Ersetzen", new object[] { mandant });
		}

		public void SetBelegNr(int belegNr)
		{
			InvokeMethod("SetBelegNr", new object[] { belegNr });
		}

		public void SetGrpCode(int GrpCode)
		{
			InvokeMethod("SetGrpCode", new object[] { GrpCode });
		}
	}

}
