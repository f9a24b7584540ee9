/*
 * Wraps a number range record and exposes its ID, account number and document number through
 * GetProperty. AlibabaMandant.GetNummernkreises creates it under the name Kreis and enumerates it.
 */
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaNummernkreis : AlibabaEnumerableObject
	{
		public AlibabaNummernkreis( object _obj ) : base( _obj ) { }

		public override string ObjectName
		{
			get
			{
				return "Nummernkreis";
			}
		}

		public string KreisID
		{
			get
			{
				return (string) GetProperty( "KreisID" );
			}
		}

		public string KontoNr
		{
			get
			{
				return (string) GetProperty( "KontoNr" );
			}
		}

		public int BelegNr
		{
			get
			{
				return (int) GetProperty( "BelegNr" );
			}
		}

	}
}
