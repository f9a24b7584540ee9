/*
 * Represents one accounting database and acts as the factory for the record wrappers. Construction
 * takes one of two paths. With AlibabaEngine.UseProxy set, the object is created through a shared
 * static proxy client and takes that object's ID; otherwise a COM type is resolved once from a
 * ProgID and instantiated directly. Factory methods create an underlying object by name or numeric
 * code and wrap it in the matching class. The wrapper then goes to an AlibabaObjectEnumerator, or
 * loads one record and is returned only when the load status is 0. GetCoas reads descriptions from
 * an INI-style header file in the database folder using the kernel32 private-profile functions.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ATM
{
	[DataContract]
	public class AlibabaMandant : AlibabaObject
	{
		/// <summary>
		/// Shared by every instance on the proxy path; InitProxy sets it and DoneProxy clears it.
		/// InitProxy must run before the constructor, because the constructor copies this field and
		/// calls CreateMandant on it.
		/// </summary>
		private static AlibabaProxyClient _proxy;
		/// <summary>
		/// Resolved by InitFibuNT and reused by every later direct-path construction.
		/// </summary>
		private static Type mandantType;

		[DllImport("kernel32", EntryPoint="GetPrivateProfileSectionNames")]
		public static extern int GetPrivateProfileSectionNames( byte[] buffer, int bufferLength, string fileName );

		[DllImport("kernel32", EntryPoint="GetPrivateProfileSection")]
		public static extern int GetPrivateProfileSection( string sectName, byte[] buffer, int bufferLength, string fileName );

		[DllImport("kernel32", EntryPoint="GetPrivateProfileString")]
		public static extern int GetPrivateProfileString(string appName, string keyName, string def, byte[] buffer, int bufferLength, string fileName );

		private bool isOpened = false;

		[DataMember]
		public string Path { get; private set; }

		[DataMember]
		public AccessType AccessType { get; private set; }

		public static void InitFibuNT()
		{
			// The null check makes repeated calls cheap. A failed lookup leaves the field null, so
			// the next call tries again.
			if ( mandantType == null )
			{
				string progID = "FibuNT.Mandant";
				mandantType = AlibabaEngine.GetTypeFromProgID( progID );

				if ( mandantType == null )
				{
					string error = "Cannot get mandant from progID - '" + progID + "'";
					throw new Exception( string.Format( "OLE error : {0}. Probably Sesam is not installed on your computer. " +
						"Please install first Sesam Finanzbuchhaltung (from Version 4.75 on)", error ) );
				}
			}
		}

		public static void InitProxy()
		{
			// Returns at once if a client exists, so only the first call creates and initialises
			// one.
			if ( _proxy != null ) return;

			_proxy = new AlibabaProxyClient();

			string alibabaError;
			if ( !_proxy.Init( out alibabaError ) )
			{
				// The failed client is torn down before throwing, so _proxy is null again and a
				// later InitProxy starts fresh.
				DoneProxy();
				throw new Exception( alibabaError );
			}
		}

		public static void DoneProxy()
		{
			if ( _proxy != null )
			{
				try
				{
					// Done is sent only to a channel in the Opened state. Any exception from the
					// IChannel check or from Done is swallowed so that disposal still runs.
					if ( ((object) _proxy as IChannel).State == CommunicationState.Opened ) _proxy.Done();
				}
				catch ( Exception )
				{ }

				try
				{
					_proxy.Dispose();
				}
				catch ( Exception )
				{ }
				finally
				{
					// Cleared in finally, so even a failing Dispose leaves no stale client that
					// would make InitProxy skip creation.
					_proxy = null;
				}
			}
		}

		public override string ObjectName
		{
			get
			{
				return "Mandant";
			}
		}

		public bool Opened
		{
			get
			{
				return isOpened;
			}
		}

		public AlibabaMandant()
		{
			if ( AlibabaEngine.UseProxy )
			{
				// The ID starts empty and is replaced by the created object's ID, read through
				// IAlibabaObject.
				id = Guid.Empty;
				proxy = _proxy;
				obj = proxy.CreateMandant();

				if ( obj == null ) throw new Exception( "Cannot create instance of FibuNT.Mandant" );

				id = ( obj as IAlibabaObject ).ID;
			}
			else
			{
				InitFibuNT();
				try
				{
					// Exceptions other than a thread abort are rethrown with the creation message,
					// keeping the original as inner exception.
					obj = Activator.CreateInstance( mandantType );
				}
				catch ( System.Threading.ThreadAbortException ) { throw; }
				catch ( Exception _error )
				{
					throw new Exception( "Cannot create instance of FibuNT.Mandant", _error );
				}
			}

			if ( obj == null ) throw new Exception( "Cannot create instance of FibuNT.Mandant" );

			// Init records obj's runtime type, which the reflection path of GetProperty,
			// SetProperty and InvokeMethod needs when no proxy is set.
			Init();
		}

		public bool IstNurLesbar
		{
			get
			{
				return (bool) GetProperty( "IstNurLesbar" );
			}
		}

		public DateTime DatumAnfang
		{
			get
			{
				return (DateTime) GetProperty( "DatumAnfang" );
			}
		}

		public DateTime DatumEnde
		{
			get
			{
				return (DateTime) GetProperty( "DatumEnde" );
			}
		}

		public bool IstVorlage
		{
			get
			{
				return (bool) GetProperty( "IstVorlage" );
			}
		}

		public string Name
		{
			get
			{
				return (string) GetProperty( "Name" );
			}
		}

		public string Passwort
		{
			get
			{
				return (string) GetProperty( "Passwort" );
			}
		}

		/// <summary>
		/// These properties read numbered entries through ReadProperty rather than named fields.
		/// </summary>
		public string ZipAndCity
		{
			get
			{
				return ReadProperty( 2 );
			}
		}

		public string ResultAccountCode
		{
			get
			{
				return ReadProperty( 21 );
			}
		}

		public string Street
		{
			get
			{
				return ReadProperty( 3 );
			}
		}

		public string Number
		{
			get
			{
				return ReadProperty( 9 );
			}
		}

		public string Currency
		{
			get
			{
				return ReadProperty( 11 );
			}
		}

		public void Login( string path, AccessType accessType, string password )
		{
			// Path and AccessType are stored before the call, so they keep the requested values
			// even if login fails. GetCoas later builds its file path from Path.
			AccessType  = accessType;
			Path        = path;

			short result = (short) InvokeMethod( "Login", new object[] { AccessType, Path, password } );
			// Any status other than 0 throws and leaves Opened unchanged; only 0 marks the mandant
			// open.
			if ( result != 0 ) throw new Exception( "Error during LogIn to DB " + Path + ", result = " + result );
			else isOpened = true;
		}

		public void Logout()
		{
			short result = (short) InvokeMethod( "Logout" );
			// A non-zero status throws and leaves Opened true.
			if ( result != 0 ) throw new Exception( "Error while Log Out Mandant, result = " + result );
			else isOpened = false;
		}

		public object CreateObject( string _name )
		{
			// The name is appended to Neu, so "Konto" invokes NeuKonto on the wrapped object.
			return InvokeMethod( "Neu" + _name );
		}

		public object CreateObject( int objectCode )
		{
			return InvokeMethod( "NeuObjekt", new object[] { objectCode } );
		}

		public bool IstOffen()
		{
			return (bool) InvokeMethod( "IstOffen" );
		}

		public int LetzteBlgNrLesen( string numRangeCode )
		{
			return (int) InvokeMethod( "LetzteBlgNrLesen", new object[] { numRangeCode } );
		}

		public AlibabaBeleg GetBeleg()
		{
			return new AlibabaBeleg( CreateObject( "Beleg" ) );
		}

		public AlibabaObjectEnumerator GetAdresses()
		{
			return new AlibabaObjectEnumerator( new AlibabaAdresse( CreateObject( "Adresse" ) ) );
		}

		public AlibabaAdresse GetAdresse( string _ID )
		{
			AlibabaAdresse _adresse = new AlibabaAdresse( CreateObject( "Adresse" ) );
			// A load status other than 0 gives null rather than an exception; the same pattern
			// holds for the other single-record getters.
			return _adresse.LoadByID( _ID ) == 0 ? _adresse : null;
		}

		public AlibabaObjectEnumerator GetBanks()
		{
			// Banks and bank master records are created through NeuObjekt with numeric codes
			// rather than by name.
			return new AlibabaObjectEnumerator( new AlibabaBank( InvokeMethod( "NeuObjekt", new object[] { 13 } ) ) );
		}

		public AlibabaObjectEnumerator GetBankstamms()
		{
			return new AlibabaObjectEnumerator( new AlibabaBankstamm( InvokeMethod( "NeuObjekt", new object[] { 14 } ) ) );
		}

		public AlibabaObjectEnumerator GetKontos()
		{
			return new AlibabaObjectEnumerator( new AlibabaKonto( CreateObject( "Konto" ) ) );
		}

		public short AddNewKonto( string code, string name, string name2, int sesamAccType )
		{
			AlibabaKonto konto = new AlibabaKonto( CreateObject( "Konto" ) );
			konto.KontoNr = code;
			konto.Bezeichnung = name;
			konto.Bezeichnung2 = name2;
			// In the default unchecked context the int is narrowed to short, so 65537 would become
			// 1.
			konto.Typ = (short) sesamAccType;

			// The status from Einfugen is returned to the caller without being checked.
			return konto.Einfugen( obj );
		}

		public AlibabaKonto GetKonto( string _kontoNr )
		{
			AlibabaKonto konto = new AlibabaKonto( CreateObject( "Konto" ) );
			return konto.LoadByKontoNr( _kontoNr ) == 0 ? konto : null;
		}

		public AlibabaObjectEnumerator GetSteuers()
		{
			return new AlibabaObjectEnumerator( new AlibabaSteuer( CreateObject( "Steuer" ) ) );
		}

		public AlibabaSteuer GetSteuer( string _steuerID )
		{
			AlibabaSteuer _steuer = new AlibabaSteuer( CreateObject( "Steuer" ) );
			return _steuer.LoadBySteuerID( _steuerID ) == 0 ? _steuer : null;
		}

        //Просто создает пустой объект
		public AlibabaSteuer GetSteuer()
		{
			return new AlibabaSteuer( CreateObject( "Steuer" ) );
		}

		public AlibabaObjectEnumerator GetWaehrungs()
		{
			return new AlibabaObjectEnumerator( new AlibabaWaehrung( CreateObject( "Waehrung" ) ) );
		}

		public AlibabaWaehrung GetWaehrung( string _id )
		{
			AlibabaWaehrung _waehrung = new AlibabaWaehrung( CreateObject( "Waehrung" ) );
			return _waehrung.LoadByID( _id ) == 0 ? _waehrung : null;
		}

		public AlibabaObjectEnumerator GetZahlbeds()
		{
			return new AlibabaObjectEnumerator( new AlibabaZahlbed( CreateObject( "Zahlbed" ) ) );
		}

		public AlibabaObjectEnumerator GetNummernkreises()
		{
			return new AlibabaObjectEnumerator( new AlibabaNummernkreis( CreateObject( "Kreis" ) ) );
		}

		public AlibabaObjectEnumerator GetBudgets()
		{
			return new AlibabaObjectEnumerator( new AlibabaBudget( CreateObject( 17 ) ) );
		}

		public AlibabaObjectEnumerator GetBuchungs()
		{
			return new AlibabaObjectEnumerator( new AlibabaBuchung( CreateObject( "Buchung" ) ) );
		}

		public AlibabaBuchung GetBuchung( int _belegNr, short _belegIndex )
		{
			AlibabaBuchung _buchung = new AlibabaBuchung( CreateObject( "Buchung" ) );
			return _buchung.LoadByBelegNr( _belegNr, _belegIndex ) == 0 ? _buchung : null;
		}

		public AlibabaObjectEnumerator GetOPs()
		{
			return new AlibabaObjectEnumerator( new AlibabaOP( CreateObject( "OP" ) ) );
		}

		public AlibabaOP GetOP( string _opNr )
		{
			AlibabaOP _op = new AlibabaOP( CreateObject( "OP" ) );
			return _op.LoadByOPNr( _opNr ) == 0 ? _op : null;
		}

		public AlibabaObjectEnumerator GetPKs()
		{
			return new AlibabaObjectEnumerator( new AlibabaPK( CreateObject( "PK" ) ) );
		}

		public AlibabaPK GetPK( int _pkNr )
		{
			AlibabaPK _pk = new AlibabaPK( CreateObject( "PK" ) );
			return _pk.LoadByPKNr( _pkNr ) == 0 ? _pk : null;
		}

		public AlibabaObjectEnumerator GetStrukturs( int _coaId ) //обертка
		{
			AlibabaStruktur _struktur = new AlibabaStruktur( CreateObject( "Struktur" ) );
			// The id is applied to the wrapper before the enumerator is built; the enumerator
			// itself only calls ReadFirst and ReadNext.
			_struktur.SelectCoa( _coaId );
			return new AlibabaObjectEnumerator( _struktur );
		}

		public AlibabaStruktur GetStruktur()
		{
			return new AlibabaStruktur( CreateObject( "Struktur" ) );
		}

		/// <summary>
		/// Buffer size in bytes shared by both profile helpers; longer section lists or values are
		/// cut off at this size.
		/// </summary>
		private const int profileBufLength = 4096;

		private static IList getProfileSectionNames(string _file)
		{
			byte[] buf = new byte[profileBufLength];
			// The buffer is all zeros, and the API is told it is two bytes shorter than it really
			// is. The last bytes therefore stay zero, and the scan below always finds the empty
			// entry that ends the list.
			for ( int i = 0; i < profileBufLength; ++i ) buf[i] = 0;

			GetPrivateProfileSectionNames( buf, profileBufLength - 2, _file );

			char[] cbuff = new char[profileBufLength];
			// Each byte is widened to a char one to one, so bytes above 127 become the matching
			// Latin-1 code points.
			for ( int i = 0; i < profileBufLength; ++i )
				cbuff[i] = (char)buf[i];

			int end = 0;
			IList sections = new ArrayList();

			// Section names are NUL-separated, and the list ends with an extra NUL. For example,
			// "ab\0cd\0\0" yields "ab" then "cd", and the loop stops at the entry that starts with
			// NUL.
			while ( cbuff[end] != 0 )
			{
				int start = end++;
				while ( cbuff[end] != 0 )
					++end;

				String result = new String( cbuff, start, end - start );
				++end;

				sections.Add( result );
			}

			return sections;
		}

		private static string getProfileString(string _sectName, string _keyName, string _fileName)
		{
			byte[] buf = new byte[profileBufLength];
			for ( int i = 0; i < profileBufLength; ++i ) buf[i] = 0;

			// The empty default means a missing section or key yields an empty string.
			GetPrivateProfileString( _sectName, _keyName, "", buf, profileBufLength, _fileName );

			char[] cbuff = new char[profileBufLength];
			int strLen;

			// Copies bytes up to the first NUL, so the returned string holds the value without its
			// terminator.
			for ( strLen = 0; strLen < profileBufLength; ++strLen )
			{
				if ( buf[strLen] == 0 ) break;
				cbuff[strLen] = (char) ( buf[strLen] );
			}

			return new String( cbuff, 0, strLen );
		}

		public IList GetCoas()
		{
			IList _list = new System.Collections.ArrayList();

			// GetCoas depends on Login having run, since the header path is built from the stored
			// Path.
			string hdr_file = Path + "\\Sfbkpl.hdr";

			if ( File.Exists( hdr_file ) )
			{
				IList section_names = getProfileSectionNames( hdr_file );

				for ( int i = 0, cnt = section_names.Count; i < cnt; ++i )
				{
					string section_name = (string)section_names[i];

					if ( section_name.StartsWith( "kplan" ) )
					{
						int code;

						try
						{
							// The two characters after the kplan prefix are parsed as the id, so
							// kplan03 gives 3. A name too short or not numeric throws and is
							// rewrapped with the file name.
							code = Int32.Parse( section_name.Substring( 5, 2 ) );
						}
						catch ( System.Threading.ThreadAbortException ) { throw; }
						catch ( Exception _error )
						{
							throw new Exception( "Invalid 'kplan' entry in 'Sfbkpl.hdr' file", _error );
						}

						string descr = getProfileString(
							section_name,
							"description",
							hdr_file ).Trim();

						// Sections with an empty or whitespace-only description are skipped, so
						// the list can be shorter than the number of kplan sections.
						if ( descr != String.Empty )
						{
							_list.Add( new AlibabaCoa( code, descr ) );
						}
					}
				}
			}
			else
			{
				// A missing header file is an error rather than an empty list.
				throw new Exception( "Main COA not available" );
			}

			return _list;
		}

		private string ReadProperty( int _key )
		{
			// Every keyed read calls IniLesen with 0 as the first argument and the caller's key as
			// the second, and expects a string back.
			return (string) InvokeMethod( "IniLesen", new object[] { 0, _key } );
		}
	}
}
