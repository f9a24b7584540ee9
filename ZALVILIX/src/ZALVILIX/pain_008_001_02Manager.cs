using System.Numerics;
using Obbenix.EPC21708;
using ZALVILIX.pain_008_001_02;
using System.Xml.Serialization;

namespace ZALVILIX
{
	/// <summary>
	/// Verwaltung von Zahlungsverkehrsformaten vom Typ pain.008.001.02
	/// </summary>
	public class pain_008_001_02Manager : pain_008_001Manager
	{
		/// <summary>
		/// Erzeugt einen neuen Manager für Zahlungsverkehrsformate vom Typ pain.008.001.02
		/// </summary>
		/// <param name="client">Objekt, welches die Daten des Zahlungsempfängers enthält.</param>
		/// <param name="senderID">Kennung des Senders.</param>
		public pain_008_001_02Manager(IParty client, string senderID)
			:base(client, new Document())
		{
		}

		#region Properties
		/// <summary>
		/// Auf die Creditor Instanz cast
		/// </summary>
		public new Document Document
		{
			// Null if the base holds another document type.
			get { return base.Document as Document; }
		}
		#endregion

		protected override object CreatePersonID()
		{
			return new PersonIdentification5() { };
		}

		/// <summary>
		/// The transfer is bound at runtime and must expose RmtInf with a non-null Ustrd list, or
		/// the call fails only when executed. Each call appends one converted line.
		/// </summary>
		protected override void OnAddUstrdRemittanceInfo(object transfer, string value)
		{
			((dynamic)transfer).RmtInf.Ustrd.Add(SepaTextConverter.SepaConvert(value));
		}

		protected override void OnSetHeader(IParty client)
		{
			// Runs first because the lines below write into GrpHdr.InitgPty.PstlAdr without
			// creating it.
			base.OnSetHeader(client);
			
			Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.PstlAdr.BldgNb = SepaTextConverter.SepaConvert(client.PstlAdr.BldgNb);
			// Appends, so each further header call adds another AUTH entry.
			Document.CstmrDrctDbtInitn.GrpHdr.Authstn.Add(new Authorisation1Choice() { Item = Authorisation1Code.AUTH });
			Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.PstlAdr.StrtNm = SepaTextConverter.SepaConvert(client.PstlAdr.StrtNm);
			Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.PstlAdr.PstCd = SepaTextConverter.SepaConvert(client.PstlAdr.PstCd);
			Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.PstlAdr.TwnNm = SepaTextConverter.SepaConvert(client.PstlAdr.TwnNm);
			Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.PstlAdr.Ctry = SepaTextConverter.SepaConvert(client.PstlAdr.Ctry);
		}
	}
}
