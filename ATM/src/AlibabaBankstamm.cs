/*
 * Wraps a bank master record and exposes its identifier, account and four text lines by name
 * through GetProperty. Swift is read defensively: the first failed read clears isSwiftExist, and
 * after that every call returns an empty string without touching the wrapped object.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace ATM
{
	[DataContract]
	public class AlibabaBankstamm : AlibabaEnumerableObject
	{
		private bool isSwiftExist = true;

		public AlibabaBankstamm( Object _obj ) : base( _obj ) { }

		public string BankId
		{
			get
			{
				return (string) GetProperty( "BankId" );
			}
		}

		public override string ObjectName
		{
			get
			{
				return "BankStamm";
			}
		}

		public string BankKonto
		{
			get
			{
				return (string) GetProperty( "BankKonto" );
			}
		}

		public string Text1
		{
			get
			{
				return (string) GetProperty( "Text1" );
			}
		}

		public string Text2
		{
			get
			{
				return (string) GetProperty( "Text2" );
			}
		}

		public string Text3
		{
			get
			{
				return (string) GetProperty( "Text3" );
			}
		}

		public string Text4
		{
			get
			{
				return (string) GetProperty( "Text4" );
			}
		}

		public string Swift
		{
			get
			{
				// Unlike EMail in AlibabaAdresse, reads keep retrying while the flag is true, and
				// a failure returns empty instead of throwing.
				if ( isSwiftExist )
				{
					try
					{
						return (string) GetProperty( "Swift" );
					}
					catch ( ThreadAbortException ) { throw; }
					catch
					{ isSwiftExist = false; }
				}

				return string.Empty;
			}
		}
	}
}
