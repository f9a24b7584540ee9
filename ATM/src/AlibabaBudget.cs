/*
 * Wraps a budget record keyed by account and cost centre number, reached through
 * AlibabaMandant.GetBudgets. GetMonat, GetQuartal, Lesen and Initialisieren each pass their
 * arguments to the wrapped method of the same name. Each then unboxes the result and returns the
 * amount or status unchanged.
 */
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaBudget : AlibabaEnumerableObject
	{
		public AlibabaBudget( object _obj ) : base( _obj ) { }

		public override string ObjectName
		{
			get
			{
				return "Budget";
			}
		}

		public string KontoNr
		{
			get
			{
				return (string) GetProperty( "KontoNr" );
			}
		}

		public string KstNr
		{
			get
			{
				return (string) GetProperty( "KstNr" );
			}
		}

		public decimal GetMonat( int monthCode )
		{
			return (decimal) InvokeMethod( "GetMonat", new object[] { monthCode } );
		}

		public decimal GetQuartal( int quartalCode )
		{
			return (decimal) InvokeMethod( "GetQuartal", new object[] { quartalCode } );
		}

		public short Lesen( string KontoNr, string KstNr )
		{
			return (short) InvokeMethod( "Lesen", new object[] { KontoNr, KstNr } );
		}

		public short Initialisieren( int code )
		{
			return (short) InvokeMethod( "Initialisieren", new object[] { code } );
		}
	}
}
