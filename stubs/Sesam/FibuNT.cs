// Stand-in for the Sesam accounting engine's COM server (type library FibuNT, ProgID "FibuNT.Mandant"),
// which cannot be had here. A plain managed class carrying that ProgID, found by ATM's AlibabaMandant
// through AlibabaEngine where there is no COM activation. It keeps the postings of every saved voucher
// in memory (Mandant.Gebucht) so that an export can be checked; it has no accounts, open items or files.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FibuNT
{
	/// <summary>One posting as the engine received it.</summary>
	public class Buchung
	{
		public string Pfad;
		public object Zugriff;
		public int BelegNr;
		public int GrpCode;
		public DateTime Datum;
		public bool IstHaben;
		public string KtoID;
		public string KstID;
		public string Text;
		public object Betrag;
		public object BetragFW;
		public object Steuerbetrag;
		public string SteuerID;
		public string OPNr;
	}

	[ProgId("FibuNT.Mandant")]
	public class Mandant
	{
		/// <summary>Saved postings of all databases.</summary>
		public static readonly List<Buchung> Gebucht = new List<Buchung>();

		internal string Pfad;
		internal object Zugriff;
		private bool offen;

		public bool IstNurLesbar { get { return false; } }

		public short Login(object zugriff, string pfad, string passwort)
		{
			Zugriff = zugriff;
			Pfad = pfad;
			offen = true;
			return 0;
		}

		public short Logout()
		{
			offen = false;
			return 0;
		}

		public bool IstOffen()
		{
			return offen;
		}

		public object NeuBeleg()
		{
			return new Beleg();
		}

		public object NeuSteuer()
		{
			return new Steuer();
		}

		/// <summary>The caller passes its own wrapper where the engine expects its object; take the object inside.</summary>
		internal static T Engine<T>(object o) where T : class
		{
			var wrapper = o as ATM.IAlibabaObject;
			return (wrapper != null ? wrapper.Obj : o) as T;
		}
	}

	public class Beleg
	{
		private readonly List<Buchung> buchungen = new List<Buchung>();
		private int belegNr;
		private int grpCode;
		private string opNr;

		public short Lesen(int belegNr, object mandant)
		{
			Leeren();
			var m = Mandant.Engine<Mandant>(mandant);
			buchungen.AddRange(Mandant.Gebucht.FindAll(b => b.Pfad == m.Pfad && b.BelegNr == belegNr));
			this.belegNr = belegNr;
			return (short)(buchungen.Count > 0 ? 0 : 1);
		}

		public void Leeren()
		{
			buchungen.Clear();
			opNr = null;
		}

		public short BuchungAufOP(object mandant, string opNr, bool ersteBOP)
		{
			this.opNr = opNr;
			return 0;
		}

		public short Buchen2(DateTime datum, bool istHaben, string ktoID, string kstID, string text, object betrag, object betragFW)
		{
			return BuchenSt(datum, istHaben, ktoID, kstID, text, betrag, betragFW, null, null);
		}

		public short BuchenSt(DateTime datum, bool istHaben, string ktoID, string kstID, string text, object betrag, object betragFW, object steuerbetrag, object steuer)
		{
			var st = Mandant.Engine<Steuer>(steuer);
			buchungen.Add(new Buchung
			{
				Datum = datum, IstHaben = istHaben, KtoID = ktoID, KstID = kstID, Text = text, Betrag = betrag,
				BetragFW = betragFW, Steuerbetrag = steuerbetrag, SteuerID = st == null ? null : st.SteuerID, OPNr = opNr
			});
			return 0;
		}

		public void SetBelegNr(int belegNr)
		{
			this.belegNr = belegNr;
		}

		public void SetGrpCode(int grpCode)
		{
			this.grpCode = grpCode;
		}

		/// <summary>Replaces the saved voucher of this number with the postings held now.</summary>
		public short Ersetzen(object mandant)
		{
			var m = Mandant.Engine<Mandant>(mandant);
			Mandant.Gebucht.RemoveAll(b => b.Pfad == m.Pfad && b.BelegNr == belegNr);
			foreach (var b in buchungen)
			{
				b.Pfad = m.Pfad;
				b.Zugriff = m.Zugriff;
				b.BelegNr = belegNr;
				b.GrpCode = grpCode;
				Mandant.Gebucht.Add(b);
			}
			return 0;
		}
	}

	public class Steuer
	{
		/// <summary>VAT codes the engine knows; empty until a caller adds some.</summary>
		public static readonly HashSet<string> Bekannt = new HashSet<string>();

		public string SteuerID { get; private set; }

		public short Lesen(string steuerID)
		{
			if (!Bekannt.Contains(steuerID))
				return 1;
			SteuerID = steuerID;
			return 0;
		}
	}
}
