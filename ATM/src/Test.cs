/*
 * Runs a smoke test against one database. Two mandants log in to the same path with different
 * access types. Each record kind is then read to the end through AlibabaObjectEnumerator and
 * collected into a list. The finally block logs out each mandant whose login succeeded, whether or
 * not a read failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ATM
{
	public static class Test
	{

		public static void Run()
		{
			string mandantPath = @"C:\ProgramData\Sage\Data\Rewe\Beispielfirma.m03";
			AlibabaMandant fibu = null, kredi = null;
			// The flags are set only after Login returns, so the finally block never calls Logout
			// on a mandant that did not open.
			bool fibuOpen = false, krediOpen = false;

			try
			{
				//create test accms and connect
				fibu = new AlibabaMandant();
				// On the proxy path, InitProxy must have run before the constructor above.
				fibu.Login( mandantPath, AccessType.Fibu, "" );
				fibuOpen = true;

				kredi = new AlibabaMandant();
				kredi.Login( mandantPath, AccessType.Kredi, "" );
				krediOpen = true;

				object beginDateProperty = fibu.GetProperty( "DatumAnfang" );
				object EndDateProperty = fibu.GetProperty( "DatumEnde" );

				//GET TEST ALIBABA ADRESSES
				List<AlibabaAdresse> adresses = new List<AlibabaAdresse>();

				AlibabaObjectEnumerator _enum = fibu.GetAdresses();
				while ( _enum.MoveNext() )
				{
					AlibabaAdresse adresse = (AlibabaAdresse) _enum.Current;
					// Current returns the same wrapper on every step. After the loop every element
					// refers to one object, positioned on the last record read.
					adresses.Add( adresse );
				}

				//GET TEST ALIBABA BANKS
				List<AlibabaBank> banks = new List<AlibabaBank>();

				_enum = fibu.GetBanks();
				while ( _enum.MoveNext() )
				{
					AlibabaBank bank = (AlibabaBank) _enum.Current;
					banks.Add( bank );
				}

				//GET TEST ALIBABA BANKSTAMMS
				List<AlibabaBankstamm> bankstamms = new List<AlibabaBankstamm>();

				_enum = fibu.GetBankstamms();
				while ( _enum.MoveNext() )
				{
					AlibabaBankstamm bankstamm = (AlibabaBankstamm) _enum.Current;
					bankstamms.Add( bankstamm );
				}

				//GET TEST ALIBABA KONTOS
				List<AlibabaKonto> konto = new List<AlibabaKonto>();

				_enum = fibu.GetKontos();
				while ( _enum.MoveNext() )
				{
					AlibabaKonto _konto = (AlibabaKonto) _enum.Current;
					konto.Add( _konto );
				}

				//GET TEST ALIBABA STEUERS
				List<AlibabaSteuer> steuers = new List<AlibabaSteuer>();

				_enum = fibu.GetSteuers();
				while ( _enum.MoveNext() )
				{
					AlibabaSteuer steuer = (AlibabaSteuer) _enum.Current;
					steuers.Add( steuer );
				}

				//GET TEST ALIBABA WAEHRUNGS
				List<AlibabaWaehrung> waehrungs = new List<AlibabaWaehrung>();

				_enum = fibu.GetWaehrungs();
				while ( _enum.MoveNext() )
				{
					AlibabaWaehrung waehrung = (AlibabaWaehrung) _enum.Current;
					waehrungs.Add( waehrung );
				}

				//GET TEST ALIBABA ZAHLBED
				List<AlibabaZahlbed> zahlbeds = new List<AlibabaZahlbed>();

				// Zahlbed, OP and PK records are read through the kredi mandant, and the others
				// through fibu.
				_enum = kredi.GetZahlbeds();
				while ( _enum.MoveNext() )
				{
					AlibabaZahlbed zahlbed = (AlibabaZahlbed) _enum.Current;
					zahlbeds.Add( zahlbed );
				}

				//GET TEST ALIBABA BUCHUNG
				List<AlibabaBuchung> buchungs = new List<AlibabaBuchung>();

				_enum = fibu.GetBuchungs();
				while ( _enum.MoveNext() )
				{
					AlibabaBuchung buchung = (AlibabaBuchung) _enum.Current;
					buchungs.Add( buchung );
				}

				//GET TEST ALIBABA OP
				List<AlibabaOP> ops = new List<AlibabaOP>();

				_enum = kredi.GetOPs();
				while ( _enum.MoveNext() )
				{
					AlibabaOP op = (AlibabaOP) _enum.Current;
					ops.Add( op );
				}

				//GET TEST ALIBABA PK
				List<AlibabaPK> pks = new List<AlibabaPK>();

				_enum = kredi.GetPKs();
				while ( _enum.MoveNext() )
				{
					AlibabaPK pk = (AlibabaPK) _enum.Current;
					pks.Add( pk );
				}

                //GET TEST ALIBABA STRUKTUR
                List<AlibabaStruktur> strukturs = new List<AlibabaStruktur>();

                // GetCoas throws if the header file is missing, which ends the run before any
                // Struktur is read.
                IList coa = fibu.GetCoas();
                for ( int i = 0, cnt = coa.Count; i < cnt ; ++i )
                {
                    // Each id starts a fresh enumerator, and all structures found are appended to
                    // one list.
                    int coaID = ( (AlibabaCoa) coa[i] ).Id;

                    _enum = fibu.GetStrukturs(coaID);
                    while ( _enum.MoveNext() )
                    {
                        AlibabaStruktur _struktur = (AlibabaStruktur) _enum.Current;
                        strukturs.Add( _struktur );
                    }
                }

			}
			catch ( Exception e )
			{
				throw e;
			}
			finally
			{
				//Disconect from mandant
				if ( fibuOpen )
					fibu.Logout();
				// If fibu.Logout throws, this check is never reached, and kredi stays logged in.
				if ( krediOpen )
					kredi.Logout();
			}
		}
	}
}
