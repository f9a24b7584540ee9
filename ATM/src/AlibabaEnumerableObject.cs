/*
 * Adds cursor-style reading to AlibabaObject: ReadFirst and ReadNext both call the wrapped
 * LesenRel method and differ only in the code passed, 0 or 3. The short status has three outcomes:
 * 0 means a record was loaded into the wrapper, a positive value means no more records, and a
 * negative value throws an exception naming the object and the status.
 */
using System;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaEnumerableObject : AlibabaObject
	{
		public AlibabaEnumerableObject( object _obj ) : base( _obj ) { }

		public override string ObjectName
		{
			get
			{
				return "EnumerableObject, you havenot to see it";
			}
		}

		/// <summary>
		/// Reads first object
		/// </summary>
		public bool ReadFirst()
		{
			return Read( 0 );
		}

		/// <summary>
		/// Reads next object
		/// </summary>
		public bool ReadNext()
		{
			return Read( 3 );
		}

		private bool Read( int code )
		{
			short result = (short) InvokeMethod( "LesenRel", new object[] { code } );

			if ( result == 0 )
			{
				return true;
			}
			else if ( result > 0 )
			{
				return false;
			}
			else
			{
				throw new Exception( "Error reading LesenRel " + ObjectName + ", result = " + result );
			}
		}
	}
}
