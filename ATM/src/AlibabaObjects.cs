/*
 * Wraps two enumerable remote records, OP and PK, as typed read-only views. Each property unboxes
 * the value that GetProperty returns for a fixed remote field name. Each Load method calls the
 * remote Lesen method with one key and returns the remote Int16 status code unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ATM
{
	[DataContract]
	public class AlibabaOP : AlibabaEnumerableObject
	{
		public AlibabaOP(object _obj)
			: base(_obj)
		{
		}

		#region OP-propeties

		/// <summary>
		/// The remote field is named AdrId, not AdressId, so the property name and the lookup
		/// string differ on purpose and must be changed independently.
		/// </summary>
		public string AdressId { get { return (string)GetProperty("AdrId"); } }

		public override string ObjectName { get { return "OP"; } }

		public string BankId { get { return (string)GetProperty("BankId"); } }

		public string BankKto { get { return (string)GetProperty("BankKto"); } }
		
		public string BankNr { get { return (string)GetProperty("BankNr"); } }

		/// <summary>
		/// Unboxing requires the remote value to be boxed as exactly decimal; a double throws
		/// InvalidCastException and null throws NullReferenceException.
		/// </summary>
		public decimal BetragFaktura { get { return (decimal)GetProperty("BetragFaktura"); } }

		public decimal Saldo { get { return (decimal)GetProperty("Saldo"); } }

		public decimal SaldoFW { get { return (decimal)GetProperty("SaldoFW"); } }

		public decimal BetragFakturaFW { get { return (decimal)GetProperty("BetragFakturaFW"); } }

		/// <summary>
		/// Like the decimal fields, the DateTime casts throw when the field comes back null.
		/// </summary>
		public DateTime Datum { get { return (DateTime)GetProperty("Datum"); } }

		public DateTime FibuDatum { get { return (DateTime)GetProperty("FibuDatum"); } }

		public DateTime Faellig { get { return (DateTime)GetProperty("Faellig"); } }

		public Boolean IstKredi { get { return (Boolean)GetProperty("IstKredi"); } }

		public String OPNr { get { return (String)GetProperty("OPNr"); } }

		public Int32 PKNr { get { return (Int32)GetProperty("PKNr"); } }

		public String Referenz { get { return (String)GetProperty("Referenz"); } }

		public String SteuerID { get { return (String)GetProperty("SteuerID"); } }

		public String Text { get { return (String)GetProperty("Text"); } }

		public decimal Vortrag { get { return (decimal)GetProperty("Vortrag"); } }

		public decimal VortragFW { get { return (decimal)GetProperty("VortragFW"); } }

		public Int16 Zahlungsart { get { return (Int16)GetProperty("Zahlungsart"); } }

		public String ZbID { get { return (String)GetProperty("ZbID"); } }

		public Int16 MahnStufe { get { return (Int16)GetProperty("MahnStufe"); } }

		#endregion

		/// <summary>
		/// Calls remote Lesen with the OP number as its only argument and returns the remote status
		/// code.
		/// </summary>
		public Int16 LoadByOPNr(string OPNumber)
		{
			return (Int16)InvokeMethod("Lesen", new object[] { OPNumber });
		}
	}

	[DataContract]
	public class AlibabaPK : AlibabaEnumerableObject
	{
		public AlibabaPK(object _obj)
			: base(_obj)
		{
		}

		#region PK-properties

		public string AdressID { get { return (string)GetProperty("AdressID"); } }

		public override string ObjectName { get { return "PK"; } }

		public string BankId { get { return (string)GetProperty("BankId"); } }

		public string BankKto { get { return (string)GetProperty("BankKto"); } }

		public string BankNr { get { return (string)GetProperty("BankNr"); } }

		public string Code { get { return (string)GetProperty("Code"); } }

		public string GKontoNr { get { return (string)GetProperty("GKontoNr"); } }

		public Boolean IstKredi { get { return (Boolean)GetProperty("IstKredi"); } }

		public string KontaktPerson { get { return (string)GetProperty("KontaktPerson"); } }

		public string KontaktTelefon { get { return (string)GetProperty("KontaktTelefon"); } }

		public string KontoNr { get { return (string)GetProperty("KontoNr"); } }

		public decimal Kreditlimite { get { return (decimal)GetProperty("Kreditlimite"); } }

		public string KundenNr { get { return (string)GetProperty("KundenNr"); } }

		public Int16 Mahnlock { get { return (Int16)GetProperty("Mahnlock"); } }

		public string PkIndex { get { return (string)GetProperty("PkIndex"); } }

		public Int32 PKNr { get { return (Int32)GetProperty("PKNr"); } }

		public decimal Umsatz { get { return (decimal)GetProperty("Umsatz"); } }

		public decimal Umsatz1 { get { return (decimal)GetProperty("Umsatz1"); } }

		public decimal Umsatz2 { get { return (decimal)GetProperty("Umsatz2"); } }

		public string Zahlungsbedingung { get { return (string)GetProperty("Zahlungsbedingung"); } }

		public Int16 Zahlungsart { get { return (Int16)GetProperty("Zahlungsart"); } }

		/// <summary>
		/// Any failure except a thread abort yields an empty string. Unlike the Bank iban getter
		/// there is no cached flag, so every read retries the remote call.
		/// </summary>
		public string IBAN
		{
			get
			{
				try
				{
					return (string)GetProperty("IBAN");
				}
				catch (System.Threading.ThreadAbortException)
				{
					throw;
				}
				catch (Exception)
				{
                    return string.Empty;
				}
			}
		}

		#endregion
		/// <summary>
		/// Same pattern as LoadByOPNr, keyed by the integer PK number.
		/// </summary>
		public Int16 LoadByPKNr(Int32 _pkNr)
		{
			return (Int16)InvokeMethod("Lesen", new object[] { _pkNr });
		}

	}

}
