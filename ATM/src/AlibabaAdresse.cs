/*
 * Wraps an address record and exposes its fields as read-only string properties, each forwarding
 * its field name to the inherited GetProperty. EMail and Homepage work differently: each keeps its
 * own counter and flag, so a failed first read makes that property return an empty string for the
 * rest of the instance's life. A successful first read instead lets later reads go straight to
 * GetProperty. LoadByID calls the wrapped Lesen method with an ID, and AlibabaMandant.GetAdresse
 * keeps the wrapper only when that status is 0.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace ATM
{
	[DataContract]
	public class AlibabaAdresse : AlibabaEnumerableObject
	{
		/// <summary>
		/// This counter and flag guard EMail. Homepage keeps its own pair, so the first read of
		/// each property decides only whether that property returns empty afterwards.
		/// </summary>
		private int count = 0;
		private bool toReturnEmpty = false;
		private int homepageCount = 0;
		private bool homepageToReturnEmpty = false;

		public AlibabaAdresse( object _obj ) : base( _obj ) { }

		public string Anrede
		{
			get
			{
				return (string) GetProperty( "Anrede" );
			}
		}

		public override string ObjectName
		{
			get
			{
				return "Adresse";
			}
		}

		public string Briefanrede
		{
			get
			{
				return (string) GetProperty( "Briefanrede" );
			}
		}

		public string Code
		{
			get
			{
				return (string) GetProperty( "Code" );
			}
		}

		public string EMail
		{
			get
			{
				// The counter is bumped before the read is tried, so the probe happens once even
				// if GetProperty throws. Any exception other than a thread abort is swallowed and
				// sets the flag.
				if (count == 0 )
				{
					++count;

					try
					{
						return (string) GetProperty( "EMail" );
					}
					catch ( ThreadAbortException ) { throw; }
					catch
					{ toReturnEmpty = true; }

					return string.Empty;
				}
				else
				{
					// After a successful first read the flag stays false, so a failure here is not
					// caught and reaches the caller as GetProperty's wrapped exception.
					if ( toReturnEmpty ) return string.Empty;
					else
					{
						return (string) GetProperty( "EMail" );
					}
				}
			}
		}

		public string Homepage
		{
			get
			{
				// This is the same one-time probe as EMail, but with its own counter and flag, so
				// a failing Homepage never changes what EMail returns.
				if ( homepageCount == 0 )
				{
					++homepageCount;

					try
					{
						return (string) GetProperty( "Homepage" );
					}
					catch ( ThreadAbortException ) { throw; }
					catch
					{ homepageToReturnEmpty = true; }

					return string.Empty;
				}
				else
				{
					if ( homepageToReturnEmpty ) return string.Empty;
					else
					{
						return (string) GetProperty( "Homepage" );
					}
				}
			}
		}

		public string ID
		{
			get
			{
				return (string) GetProperty( "ID" );
			}
		}

		public string Firma
		{
			get
			{
				return (string) GetProperty( "Firma" );
			}
		}

		public string Land
		{
			get
			{
				return (string) GetProperty( "Land" );
			}
		}

		public string PLZ
		{
			get
			{
				return (string) GetProperty( "PLZ" );
			}
		}

		public string Ort
		{
			get
			{
				return (string) GetProperty( "Ort" );
			}
		}

		public string SortID
		{
			get
			{
				return (string) GetProperty( "SortID" );
			}
		}

		public string Sprache
		{
			get
			{
				return (string) GetProperty( "Sprache" );
			}
		}

		public string Strasse
		{
			get
			{
				return (string) GetProperty( "Strasse" );
			}
		}

		public string Telefon1
		{
			get
			{
				return (string) GetProperty( "Telefon1" );
			}
		}

		public string Telefon2
		{
			get
			{
				return (string) GetProperty( "Telefon2" );
			}
		}

		public string Telefon3
		{
			get
			{
				return (string) GetProperty( "Telefon3" );
			}
		}

		public string Telefon4
		{
			get
			{
				return (string) GetProperty( "Telefon4" );
			}
		}

		public string Zusatz1
		{
			get
			{
				return (string) GetProperty( "Zusatz1" );
			}
		}

		public string Zusatz2
		{
			get
			{
				return (string) GetProperty( "Zusatz2" );
			}
		}

		public Int16 LoadByID( string _ID )
		{
			// The unboxing cast expects Lesen to return a boxed short; any other boxed type makes
			// it throw InvalidCastException.
			return (Int16) InvokeMethod( "Lesen", new object[] { _ID } );
		}
	}
}
