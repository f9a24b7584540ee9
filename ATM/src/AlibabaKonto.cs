/*
 * Wraps an account record with read access to most fields and write access, through SetProperty,
 * to KontoNr, both descriptions and Typ. AlibabaMandant.AddNewKonto sets those four writable
 * fields on a fresh wrapper and then calls Einfugen. GetKonto loads an existing account with
 * LoadByKontoNr and keeps it only on status 0.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaKonto : AlibabaEnumerableObject
	{
		public AlibabaKonto( object _obj ) : base( _obj ) { }

		public string Bezeichnung
		{
			get
			{
				return (string) GetProperty( "Bezeichnung" );
			}

			set
			{
				SetProperty( "Bezeichnung", value );
			}
		}

		public override string ObjectName
		{
			get
			{
				return "Konto";
			}
		}

		public string Bezeichnung2
		{
			get
			{
				return (string) GetProperty( "Bezeichnung2" );
			}

			set
			{
				SetProperty( "Bezeichnung2", value );
			}
		}

		public decimal Budget
		{
			get
			{
				return (decimal) GetProperty( "Budget" );
			}
		}

		public string Code
		{
			get
			{
				return (string) GetProperty( "Code" );
			}
		}

		public bool FlagKeineLeeren
		{
			get
			{
				return (bool) GetProperty( "FlagKeineLeeren" );
			}
		}

		public string FwID
		{
			get
			{
				return (string) GetProperty( "FwID" );
			}
		}

		public bool IstGeheim
		{
			get
			{
				return (bool) GetProperty( "IstGeheim" );
			}
		}

		public bool IstKstZwingend
		{
			get
			{
				return (bool) GetProperty( "IstKstZwingend" );
			}
		}

		public string KontoNr
		{
			get
			{
				return (string) GetProperty( "KontoNr" );
			}

			set
			{
				SetProperty( "KontoNr", value );
			}
		}

		public string KostenStelle
		{
			get
			{
				return (string) GetProperty( "KostenStelle" );
			}
		}

		public string SteuerID
		{
			get
			{
				return (string) GetProperty( "SteuerID" );
			}
		}

		/// <summary>
		/// Typ is stored as Int16, so the getter's unboxing cast fails if the wrapped object
		/// returns any other numeric type.
		/// </summary>
		public Int16 Typ
		{
			get
			{
				return (Int16) GetProperty( "Typ" );
			}

			set
			{
				SetProperty( "Typ", value );
			}
		}

		public decimal Vortrag
		{
			get
			{
				return (decimal) GetProperty( "Vortrag" );
			}
		}

		public decimal VortragFW
		{
			get
			{
				return (decimal) GetProperty( "VortragFW" );
			}
		}

		public short LoadByKontoNr( string _kontoNr )
		{
			return (short) InvokeMethod( "Lesen", new object[] { _kontoNr } );
		}

		public short Einfugen( object mandant )
		{
			// The member name uses the [DISPID=n] form, which Type.InvokeMember resolves against a
			// COM object by dispatch id rather than by name. When a proxy is set, the same string
			// is handed to it unchanged.
			return (short) InvokeMethod( "[DISPID=31]", new object[] { } );
		}

		public short Schreiben( object mandant )
		{
			// Schreiben is called with no arguments, and its short status is returned without
			// being checked here.
			return (short) InvokeMethod( "Schreiben", new object[] { } );
		}
	}
}
