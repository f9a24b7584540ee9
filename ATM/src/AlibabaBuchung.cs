/*
 * Wraps a booking record; each property forwards its field name to GetProperty and casts the boxed
 * result to the declared type. A value whose runtime type differs from the cast makes the getter
 * throw InvalidCastException. LoadByBelegNr looks up one booking by document number and index, and
 * AlibabaMandant.GetBuchung keeps the wrapper only when that call returns 0.
 * AlibabaObjectEnumerator also walks instances through the inherited ReadFirst and ReadNext.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaBuchung : AlibabaEnumerableObject
	{
		public AlibabaBuchung( Object _obj ) : base( _obj ) { }

		public int BelegNr
		{
			get
			{
				return (int) GetProperty( "BelegNr" );
			}
		}

		public override string ObjectName
		{
			get
			{
				return "Buchung";
			}
		}

		public short BelegIndex
		{
			get
			{
				return (short) GetProperty( "BelegIndex" );
			}
		}

		public decimal Betrag
		{
			get
			{
				return (decimal) GetProperty( "Betrag" );
			}
		}

		public decimal BetragSteuer
		{
			get
			{
				return (decimal) GetProperty( "BetragSteuer" );
			}
		}

		public decimal BetragFW
		{
			get
			{
				return (decimal) GetProperty( "BetragFW" );
			}
		}

		public string Code
		{
			get
			{
				return (string) GetProperty( "Code" );
			}
		}

		public DateTime Datum
		{
			get
			{
				return (DateTime) GetProperty( "Datum" );
			}
		}

		public char Gruppe
		{
			get
			{
				// Gruppe arrives as a boxed short, so it is unboxed to short first, because a
				// direct char cast of a boxed short throws. It is then converted, so 65 becomes
				// 'A'.
				return (char) (short) GetProperty( "Gruppe" );
			}
		}

		public bool IstHaben
		{
			get
			{
				return (bool) GetProperty( "IstHaben" );
			}
		}

		public string KontoNr
		{
			get
			{
				return (string) GetProperty( "KontoNr" );
			}
		}

		public string GKontoNr
		{
			get
			{
				return (string) GetProperty( "GKontoNr" );
			}
		}

		public short KstIndex
		{
			get
			{
				return (short) GetProperty( "KstIndex" );
			}
		}

		public string OPNr
		{
			get
			{
				return (string) GetProperty( "OPNr" );
			}
		}

		public int TypTrans
		{
			get
			{
				// Convert.ToInt32 replaces an unboxing cast here, so any IConvertible numeric
				// works, e.g. a boxed short 2 yields the int 2.
				return Convert.ToInt32( GetProperty( "TypTrans" ) );
			}
		}

		public int PKNr
		{
			get
			{
				return (int) GetProperty( "PKNr" );
			}
		}

		public string SteuerID
		{
			get
			{
				return (string) GetProperty( "SteuerID" );
			}
		}

		public short SteuerIndex
		{
			get
			{
				return (short) GetProperty( "SteuerIndex" );
			}
		}

		public string Text
		{
			get
			{
				return (string) GetProperty( "Text" );
			}
		}

		public short Typ
		{
			get
			{
				return (short) GetProperty( "Typ" );
			}
		}

		public bool IstErsteBOP
		{
			get
			{
				return (bool) GetProperty( "IstErsteBOP" );
			}
		}

		public short Ursprung
		{
			get
			{
				return (short) GetProperty( "Ursprung" );
			}
		}

		public short LoadByBelegNr( int _nr, short _index )
		{
			return (short) InvokeMethod( "Lesen", new object[] { _nr, _index } );
		}

	}
}
