/*
 * Turns a payment order string into output tables: a payment, its detail rows, the matched
 * invoices and a transaction date. ParseESR handles ESR record text. It loads the client's ESR
 * settings (or the ESRRecord defaults) and the bank account's currency, and fetches candidate
 * debtor invoices in one query keyed by reference, invoice or party number. It then walks the
 * parsed records, matching each to invoice rows and spreading its amount over them. A string
 * starting with an XML declaration goes to ParseBankPayment instead, which reads camt.054
 * notifications and looks up invoices by each transaction's reference. GetDetailByInvoice fills
 * one detail row per call, sets status flags and advances a posting counter that the whole parse
 * shares.
 */
#region Using Directives
using System;
using System.Collections;
using System.Data;
using System.Text;

using IxtaVik;
using IxtaVik.ESR;

using TELBENIX=TelbeNix;
using IXTAVIK=IxtaVik;
using JALRAREX=JalraRex;
using OBBENIX_EZAG=EZAG;
using LANVIRA=LanviRa;
using ZENVERA=ZenveRa;
#endregion
namespace JalraRex
{
	internal partial class OnPayment: SQLTransaction
	{
	
		#region Private Methods

		/// <summary>
		/// Leading zeros are stripped before the compare, so "0009000" and "9000" both match while
		/// "09001" and an empty code do not.
		/// </summary>
		private static bool IsPFCode(string code)
		{
			return code.TrimStart('0') == "9000";
		}

		/// <summary>
		/// The IBAN check decides which field receives the number: a valid IBAN goes to IBAN and
		/// returns true, anything else goes to Id and returns false, so the caller learns which
		/// form was stored.
		/// </summary>
		private static bool FillBankAccount(ZALVILIX.IAccount account, string bankAccount)
		{
			if (new IXTAVIK.IBAN.IBANNumber(bankAccount).IsCorrect)
			{
				account.IBAN = bankAccount;
				return true;
			}
			else
			{
				account.Id = bankAccount;
				return false;
			}
		}

		/// <summary>
		/// Country is set in both forms. Structured mode fills postal code and town separately and
		/// splits the street into name and building number only when useBldgNb is set and the
		/// helper succeeds. Otherwise the whole street goes to StrtNm. Unstructured mode writes two
		/// address lines: the street, then "zip city", e.g. "1234 Town".
		/// </summary>
		private static void FillPostalAddress(bool structured, bool useBldgNb, ZALVILIX.IPostalAddress postalAddress, string street, string zip, string city, string country)
		{
			postalAddress.Ctry = country;
			if (structured)
			{
				postalAddress.PstCd = zip;
				postalAddress.TwnNm = city;
				string strStreetName;
				string strBuildingNumber;

				if (useBldgNb && IXTAVIK.AddressHelper.GetStreetNameAndNumber(street, out strStreetName, out strBuildingNumber)) 
				{
					postalAddress.StrtNm = strStreetName;
					postalAddress.BldgNb = strBuildingNumber;
				}
				else
				{
					postalAddress.StrtNm = street;
				}
			}
			else
			{
				postalAddress.AdrLine.Add(street);
				postalAddress.AdrLine.Add(string.Format("{0} {1}", zip, city));
			}
		}

		/// <summary>
		/// Reads only the first row, and the direct string casts throw on DBNull values. The party
		/// table uses the columns address1 and zip, unlike the bank table below.
		/// </summary>
		private static void FillEZAGPartyAddress(OBBENIX_EZAG.Address address, DataTable dtParty)
		{
			address.Name = (string)dtParty.Rows[0]["name"];
			address.Street = (string)dtParty.Rows[0]["address1"];
			address.PostalCode = (string)dtParty.Rows[0]["zip"];
			address.City = (string)dtParty.Rows[0]["city"];
		}

		/// <summary>
		/// Same mapping as the party address, but with the bank table's column names address and
		/// zipCode; the same first-row and DBNull rules apply.
		/// </summary>
		private static void FillEZAGBankAddress(OBBENIX_EZAG.Address address, DataTable dtBank)
		{
			address.Name = (string)dtBank.Rows[0]["name"];
			address.Street = (string)dtBank.Rows[0]["address"];
			address.PostalCode = (string)dtBank.Rows[0]["zipCode"];
			address.City = (string)dtBank.Rows[0]["city"];
		}

		/// <summary>
		/// Client columns are read through the filter enum and trimmed by StringTrimValue, unlike
		/// the untrimmed casts in the two helpers above.
		/// </summary>
		private static void FillEZAGIssuerAddress(OBBENIX_EZAG.Address address, IXTAVIK.TzDataTable dtClient) 
		{
			address.Name = dtClient.Rows[0][TzClientFilter.Name1].StringTrimValue;
			address.Street = dtClient.Rows[0][TzClientFilter.Street].StringTrimValue;
			address.PostalCode = dtClient.Rows[0][TzClientFilter.ZIP].StringTrimValue;
			address.City = dtClient.Rows[0][TzClientFilter.City].StringTrimValue;
		}

		#endregion
	
		/// <summary>
		/// Returns the first non-None error from input checks, database selects or ESR parsing.
		/// Only on full success are the Payment, detail, Invoice and Transaction tables added to
		/// ds_out, so an early return leaves ds_out untouched.
		/// </summary>
		internal static TzCommandError ParseESR(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
		
			#region Get Input
			// The input must pass validation before any row is indexed below.
			TzCommandError intCE = CheckInputValues(ds_in, "PaymentOrder", 1, new TzParameter("orderString", typeof(string)), new TzParameter("bankAccountFID", typeof(int)));
			if (intCE != TzCommandError.None) {return intCE;}
		
			DataTable dt_param = ds_in.Tables["PaymentOrder"];
			string orderString = dt_param.Rows[0]["orderString"].ToString();

			// The XML check runs before bankAccountFID is cast. ParseBankPayment then re-reads its
			// input from TZ_CI.ds_in rather than from ds_in.
			if (orderString.StartsWith("<?xml"))
				return ParseBankPayment(TZ_CI);

			int intBankAccountFID = (int)dt_param.Rows[0]["bankAccountFID"];
			#endregion


			#region Get Currency
			// Bankkonto Währung abfragen

			int intCurrencyFID = -1;
		
			// One manager serves every query in this method; its table, filters and criteria are
			// set anew before each select.
			TzDBManager dbm = new TzDBManager(TZ_CI, false);
			#endregion

			#region Get ESR Definitions
			// ESR Settings holen
			int intPartyNumIndex = ESRRecord.DefPartyNumIndex;
			int intPartyNumLength = ESRRecord.DefPartyNumLength;
			int intInvoiceNumIndex = ESRRecord.DefInvoiceNumIndex;
			int intInvoiceNumLength = ESRRecord.DefInvoiceNumLength;
			bool booUseReferenceNum = ESRRecord.DefUseReferenceNum;
			bool booUseInvoiceFreeNum = ESRRecord.DefUseInvoiceFreeNum;
			bool booUsePartyFreeNum = ESRRecord.DefUsePartyFreeNum;
			bool booTrimPartyFreeNum = ESRRecord.DefTrimPartyFreeNum;
			bool booTrimInvoiceFreeNum = ESRRecord.DefTrimInvoiceFreeNum;
		
			DataTable dt_settings = null;

			dbm.Table = TzTable.ESRDetail;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzESRDetailFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			intCE = dbm.dbSelect(out dt_settings);
			if (intCE != TzCommandError.None) {return intCE;}
			// When the client has an ESRDetail row, its first row replaces all nine defaults;
			// otherwise the ESRRecord defaults stay in force.
			if (dt_settings != null && dt_settings.Rows.Count > 0)
			{
				intPartyNumIndex = (int)dt_settings.Rows[0]["partyNumIndex"];
				intPartyNumLength = (int)dt_settings.Rows[0]["partyNumLength"];
				intInvoiceNumIndex = (int)dt_settings.Rows[0]["invoiceNumIndex"];
				intInvoiceNumLength = (int)dt_settings.Rows[0]["invoiceNumLength"];
				booUseReferenceNum = (bool)dt_settings.Rows[0]["useReferenceNumber"];
				booUseInvoiceFreeNum = (bool)dt_settings.Rows[0]["useInvoiceFreeNumber"];
				booUsePartyFreeNum = (bool)dt_settings.Rows[0]["usePartyFreeNumber"];
				booTrimPartyFreeNum = (bool)dt_settings.Rows[0]["trimPartyFreeNumber"];
				booTrimInvoiceFreeNum = (bool)dt_settings.Rows[0]["trimInvoiceFreeNumber"];
			}
			#endregion

			#region Get Bank

			// Bankkonto holen
			DataTable dt_bankaccount = null;

			dbm.Table = TzTable.BankAccount;
			dbm.SelFlt = dbm.SelFlt.Empty;
			dbm.FrnFlt = dbm.FrnFlt.Empty | TzBankAccountFrnFilter.CurrencyFID;
			dbm.Criteria.Add(TzBankAccountFilter.FID, TzSQLOperator.Equal, intBankAccountFID);
			dbm.Criteria.Add(TzBankAccountFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			intCE = dbm.dbSelect(out dt_bankaccount);
			if (intCE != TzCommandError.None) {return intCE;}

			// The row-count test comes first so an empty result is never indexed, and the DBNull
			// test comes before the cast. A missing account, a null currency or -1 all yield
			// InvalidCurrency.
			if (dt_bankaccount.Rows.Count == 0 ||
				(System.Convert.IsDBNull(dt_bankaccount.Rows[0]["currencyFID"]) || (int)dt_bankaccount.Rows[0]["currencyFID"] == -1))
				return TzCommandError.InvalidCurrency;

			
			intCurrencyFID = (int)dt_bankaccount.Rows[0]["currencyFID"];
		
			// The single row's docDate is overwritten by each non-total record, so the last
			// record's date remains.
			DataTable dtTransaction = new DataTable("Transaction");
			dtTransaction.Columns.Add("docDate", typeof(DateTime));
			dtTransaction.Rows.Add(dtTransaction.NewRow());

			// Settings für die Payment abfüllen
			DataTable dtPayment = new DataTable("Payment");

			dtPayment.Columns.Add("paymentID",typeof(Guid));
			dtPayment.Columns.Add("accountFID", typeof(int));
			dtPayment.Columns.Add("personRoleFID", typeof(int));
			dtPayment.Columns.Add("partyFID",typeof(int));
			dtPayment.Columns.Add("paymentTransactionTypeFID", typeof(int));
			// The total record's amount (below).
			dtPayment.Columns.Add("amount", typeof(decimal));
		
			DataRow drPayment = dtPayment.NewRow();
			dtPayment.Rows.Add(drPayment);
			
			// The party stays unknown (-1) and the payment is marked incoming from a debtor.
			// paymentID and accountFID are not filled here.
			drPayment["partyFID"] = -1;
			drPayment["paymentTransactionTypeFID"] = (int)TzPaymentTransactionType.Incoming;
			drPayment["personRoleFID"] = (int)TzPersonRole.Debtor;
			#endregion

			#region Create Detail Table
			// The same eight extra columns are added in ParseBankPayment, so both parsers return
			// detail rows of one shape.
			DataTable dtDetail = CreatePaymentDetailSchema();
			dtDetail.Columns.Add("invoiceStatus", typeof(int));
			dtDetail.Columns.Add("invoiceNum", typeof(int));
			dtDetail.Columns.Add("partyNum", typeof(int));
			dtDetail.Columns.Add("freeInvoiceNum", typeof(string));
			dtDetail.Columns.Add("freePartyNum", typeof(string));
			dtDetail.Columns.Add("postingNumber", typeof(int));
			dtDetail.Columns.Add("paymentDate", typeof(DateTime));
			dtDetail.Columns.Add("payslipCode", typeof(string));
			#endregion
		
			#region Get Default Texts
			DataTable dtDefaultTexts = null;
			intCE = OnDefaultText.GetTextByType(TZ_CI, TzJokerType.ESR, ref dtDefaultTexts);
			if(intCE != TzCommandError.None) { return intCE; }

			string strJokerTextHeader = string.Empty;
			string strJokerTextNotes = string.Empty;
		
			// Only textIndex 1 (header) and 2 (notes) are kept; if several rows share an index,
			// the last one read wins.
			foreach(DataRow dr in dtDefaultTexts.Rows)
			{
				if((int)dr["textIndex"] == 1)
				{
					strJokerTextHeader = dr["text"].ToString();
				}
				else if((int)dr["textIndex"] == 2)
				{
					strJokerTextNotes = dr["text"].ToString();
				}
			}
			#endregion
		
			DataTable dtInvoices = null;
			// Collects each distinct invoice ID linked to a valid detail row; the ContainsKey
			// check skips duplicates.
			Hashtable hashInvoiceFID = new Hashtable();

			try
			{
				// Parsing uses the configured positions and lengths. An ESRException thrown here
				// or later in the try block is turned into its CommandError.
				ESRRecordsCollection esrRecords = new ESRRecordsCollection(orderString, intPartyNumIndex, intPartyNumLength, intInvoiceNumIndex, intInvoiceNumLength, booTrimPartyFreeNum, booTrimInvoiceFreeNum);
			
				#region Get Partynum/Invoicenum
				DataTable dtAllInvoices = null;

				// Reset before the invoice query clears what the settings and bank account selects
				// left on the manager.
				dbm.Reset();
				dbm.Table = TzTable.Invoice;

				dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.FID | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.InvoiceFreeNum
					| TzInvoiceFilter.PartyFID | TzInvoiceFilter.Balance | TzInvoiceFilter.Date | TzInvoiceFilter.ReferenceNum
					| TzInvoiceFilter.DueDate | TzInvoiceFilter.PartyName1 | TzInvoiceFilter.Text | TzInvoiceFilter.PayslipCode;

				dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.writtenOff | TzInvoiceFrnFilter.TotalAmount | TzInvoiceFrnFilter.PartyNum
					| TzInvoiceFrnFilter.PartyFreeNum | TzInvoiceFrnFilter.PartyAddress2 | TzInvoiceFrnFilter.PartyAddress1 | TzInvoiceFrnFilter.Balance
					| TzInvoiceFrnFilter.CurrencyFID | TzInvoiceFrnFilter.InvoiceStatus | TzInvoiceFrnFilter.PFCode | TzInvoiceFrnFilter.Active;

				// Base criteria are debtor invoices in the bank account's currency, of this
				// client, not marked NoESR. One key is then added by priority: the reference
				// number; else the invoice number (free or numeric) when invoiceNumLength > 0;
				// else the party number (free or numeric) with writtenOff > 0.
				dbm.Criteria.Add(TzInvoiceFilter.CreditDebitCode, TzSQLOperator.Equal, (int)TzPersonRole.Debtor);
				dbm.Criteria.Add(TzInvoiceFrnFilter.CurrencyFID, TzSQLOperator.Equal, intCurrencyFID);
				dbm.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
				dbm.Criteria.Add(TzInvoiceFilter.NoESR, TzSQLOperator.Equal, false);

				if(booUseReferenceNum) 
				{
					dbm.Criteria.Add(TzInvoiceFilter.PayslipCode, TzSQLOperator.IN, esrRecords.GetReferenceNumList());
				}
				else if(intInvoiceNumLength > 0)
				{
					if(booUseInvoiceFreeNum) 
					{
						dbm.Criteria.Add(TzInvoiceFilter.InvoiceFreeNum, TzSQLOperator.IN, esrRecords.GetInvoceFreeNumList());
					}
					else
					{
						dbm.Criteria.Add(TzInvoiceFilter.InvoiceNum, TzSQLOperator.IN, esrRecords.GetInvoceNumList());
					}
				}
				else
				{
					if(booUsePartyFreeNum)
					{
						dbm.Criteria.Add(TzInvoiceFrnFilter.PartyFreeNum, TzSQLOperator.IN, esrRecords.GetFreePartyNumList());
					}
					else
					{
						dbm.Criteria.Add(TzInvoiceFrnFilter.PartyNum, TzSQLOperator.IN, esrRecords.GetPartyNumList());
					}
					dbm.Criteria.Add(TzInvoiceFrnFilter.writtenOff, TzSQLOperator.GreaterThan, 0);
				}

				dbm.SetParam(TzFieldParam.FiscalYear, TZ_CI.FiscalYearID);
			
				intCE = dbm.dbSelect(out dtAllInvoices);
				if (intCE != TzCommandError.None) {return intCE;}
				#endregion

				#region Get Invoice Numbers List with Partynum
			
				DataTable dtDueInvoices = null;
			
				// The party list loads only when matching is not by reference and a party number
				// is configured. GetDetailByInvoice reads dtParty under exactly that condition, so
				// it stays null only where unused.
				if(!booUseReferenceNum && intPartyNumLength > 0)
				{
					dbm.Reset();
					dbm.Table = TzTable.Party;

					dbm.SelFlt = dbm.SelFlt.Empty | TzPartyFilter.freePartyNum | TzPartyFilter.PartyNum ;
								
					dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
					dbm.Criteria.Add(TzPartyFrnFilter.Active, TzSQLOperator.Equal, true);
					if(booUsePartyFreeNum)
					{
						dbm.Criteria.Add(TzPartyFilter.freePartyNum, TzSQLOperator.IN, esrRecords.GetFreePartyNumList());
					}
					else
					{
						dbm.Criteria.Add(TzPartyFilter.PartyNum, TzSQLOperator.IN, esrRecords.GetPartyNumList());
					}

						

					intCE = dbm.dbSelect(out dtDueInvoices);

					if (intCE != TzCommandError.None) {return intCE;}

				}
			
				// Starts at 1 and is advanced by GetDetailByInvoice for every detail row across
				// all records.
				int intPostingNumber = 1;

				#endregion
				// Added before the Clone below so dtInvoices carries it too; GetDetailByInvoice
				// fills it in the invoice row before that row is imported.
				dtAllInvoices.Columns.Add("discountPercent", typeof(decimal));
				
				#region Abfüllen Zahlungsdetailtable
				if(dtInvoices == null)
				{
					// Clone copies only the schema; rows arrive through ImportRow for validly
					// matched invoices.
					dtInvoices = dtAllInvoices.Clone();
					dtInvoices.TableName = "Invoice";
				}

				foreach (IXTAVIK.ESR.ESRRecord esrRecord in esrRecords)
				{
					TzInvoiceStatus invoiceStatus = TzInvoiceStatus.None;
					// A total record only sets the payment amount; every other record produces
					// detail rows.
					if (!esrRecord.IsTotal)
					{
						DataRow[] drArray = null;

						if(booUseReferenceNum) 
						{
							// Reference and party matches are sorted by dueDate then balance, so
							// the earliest due invoices take the money first. Invoice-number
							// matches are not sorted.
							drArray = dtAllInvoices.Select(
								string.Format("payslipCode = '{0}'",
								esrRecord.ReferenceNum),
								"dueDate, balance");
						}
						else if(intInvoiceNumLength > 0) 
						{
							if(booUseInvoiceFreeNum) 
							{

								drArray = dtAllInvoices.Select(
									string.Format("freeInvoiceNum = '{0}'",
									esrRecord.FreeInvoiceNum));
							}
							else 
							{
								drArray = dtAllInvoices.Select(
									string.Format("invoiceNum = {0}", 
									esrRecord.InvoiceNum));
							}
						}
						else if(booUsePartyFreeNum) 
						{
							drArray = dtAllInvoices.Select(
									string.Format("freePartyNum = '{0}'",
									esrRecord.FreePartyNum),
									"dueDate, balance");
						}
						else 
						{
							drArray = dtAllInvoices.Select(
									string.Format("partyNum = '{0}'",
									esrRecord.PartyNum),
									"dueDate, balance");
						}
						//Als erstes wird die Detailzeile anhand der 
						//Rechnungszeile erstellt
						DataRow drDetail = null;
						// With no matching invoice, a single detail row is built with a null
						// invoice so its status flags show which key failed.
						if(drArray.Length == 0)
						{
							drDetail = dtDetail.NewRow();
							
							intCE = GetDetailByInvoice(dbm, null, drDetail, dtDueInvoices, esrRecord, booUseReferenceNum, booUseInvoiceFreeNum, booUsePartyFreeNum, intPartyNumLength, intInvoiceNumLength ,ref intPostingNumber, ref invoiceStatus);
					
							if(intCE != TzCommandError.None) {return intCE;}

							dtDetail.Rows.Add(drDetail);
						}
						else
						{
							#region Abbuchungslogic

							// Holds the part of the record amount not yet assigned to an invoice.
							decimal parsedAmount = esrRecord.Amount;
							for (int i = 0; i < drArray.Length; i++)
							{
								DataRow drInvoice = drArray[i];
								// Only reference and party modes spread the amount, so only they
								// stop once it is used up. Invoice-number modes give each match
								// the full record amount.
								if((booUseReferenceNum || intInvoiceNumLength == 0) && parsedAmount == Decimal.Zero)
								{
									break;
								}
								#region Abfüllen DetailTable



								// Because && binds before ||, invoice-number modes always create a
								// row. Distribution modes create a row only for a nonzero balance
								// or for the last match, so a zero-balance invoice still gets a
								// row when it is last.
								if(!booUseReferenceNum && intInvoiceNumLength != 0
									|| (Decimal)drInvoice["balance"] != Decimal.Zero
									|| i >= drArray.Length - 1
									)
									{
								drDetail = dtDetail.NewRow();
							
								// invoiceStatus is declared per record and flags are OR-ed in, so
								// once a flag is set for one match, later matches of the same
								// record keep it and skip the invoice import.
								intCE = GetDetailByInvoice(dbm, drInvoice, drDetail, dtDueInvoices, esrRecord, booUseReferenceNum, booUseInvoiceFreeNum, booUsePartyFreeNum, intPartyNumLength, intInvoiceNumLength, ref intPostingNumber, ref invoiceStatus);
					
								if(intCE != TzCommandError.None) 
								{
									return intCE;
								}

								#region Korrekte Invoice-Zeilen abfüllen

								// Only an unflagged row imports its invoice, links invoiceFID and
								// gets the notes text with jokers filled from the invoice row.
								if(invoiceStatus == TzInvoiceStatus.None)
								{
									dtInvoices.ImportRow(drInvoice);

									drDetail["invoiceFID"] = drInvoice["invoiceID"];
									drDetail["text"] = TzJokerManager.GetString(strJokerTextNotes, typeof(TzESRJokers), drInvoice);
								
									
									if(!hashInvoiceFID.ContainsKey((Guid) drDetail["invoiceFID"]))
									{
										hashInvoiceFID.Add(drDetail["invoiceFID"], drDetail["invoiceFID"]);
									}

									//Fall bezahlt wird: es muss einen Restbetrag geben
									//wird die genze Offene Rechnung bezahlt, einfach die Offenen Posten in die ToPayspalte schreiben.
									//Geht aber über die Summe weg, muss auf den Restbetrag reduziert werden.
									//Der nächste Aufinf der Schlaufe wird der letzte Aufruf gewesen sein, weil i == drArray.Length - 1:
									//Somit hat die zuletzt erkannte Rechnung den Rest für die bezahlung der letzten Rechnung zu liefern.
									if(booUseReferenceNum || intInvoiceNumLength == 0)
									{
										if(parsedAmount == Decimal.Zero)
										{
											break;
										}

										// Example: amount 150 against balances 100, 80 and 30. At
										// i=0, toPay is 100 and 50 remains. At i=1, 80 > 50 gives
										// toPay 50 and 0 remains. At i=2, the loop breaks. With
										// balances 100 and 30, the last invoice takes the
										// remaining 50, even above its balance.
										if(i < drArray.Length - 1)
										{
											//Invoice ist grösser als rest:
											//Jedoch nicht ganz, füllen bis auf KNochen
											Decimal invoicebalance = (Decimal)drInvoice["balance"];
											if(invoicebalance <= parsedAmount)
											{
												drDetail["toPay"] = invoicebalance;
												parsedAmount -= invoicebalance;
											}
											//Invoice ist so gross, dass der verbleibende ataz der Summe
											//für die Abzahlung reicht, Rest in ToPay übernehmen
											else
											{
												drDetail["toPay"] = parsedAmount;
												parsedAmount = 0;
											}

										}
										//Letztes Element:
										else
										{
											drDetail["toPay"] = parsedAmount;
											parsedAmount = 0;
										}
									}
								
								}
								#endregion
								// Flagged rows are still added; in distribution modes they keep
								// the full record amount as toPay, and parsedAmount is not
								// reduced.
								dtDetail.Rows.Add(drDetail);
								}
								#endregion
							}
							#endregion
						}

						dtTransaction.Rows[0]["docDate"] = esrRecord.Date;
					}
					
					else
					{
						// The total record's amount becomes the payment amount.
						drPayment["amount"] = esrRecord.Amount;
					}
				}

				#endregion
			
			}
			catch (ESRException ex)
			{
				// Parsing errors end the method before any table is added to ds_out.
				return ex.CommandError;
			}

			ds_out.Tables.Add(dtPayment);
			ds_out.Tables.Add(dtDetail);
			ds_out.Tables.Add(dtInvoices);
			ds_out.Tables.Add(dtTransaction);
			
			return TzCommandError.None;
		}

		/// <summary>
		/// Reads its input from TZ_CI.ds_in and returns InvalidCurrency when the XML is not a
		/// camt.054 document. Each entry yields one transaction row and one payment row, and each
		/// transaction detail one detail row. Results go out through TZ_CI.AddOutTable rather than
		/// a passed DataSet.
		/// </summary>
		internal static TzCommandError ParseBankPayment(TzNetClient TZ_CI)
		{
			TzCommandError intCE = CheckInputValues(TZ_CI.ds_in, "PaymentOrder", 1, new TzParameter("orderString", typeof(string)), new TzParameter("bankAccountFID", typeof(int)));
			if(intCE != TzCommandError.None)
				return intCE;
			
			DataTable dt_param = TZ_CI.ds_in.Tables["PaymentOrder"];
			string orderString = dt_param.Rows[0]["orderString"].ToString();
			int intBankAccountFID = (int)dt_param.Rows[0]["bankAccountFID"];

			// The as cast yields null for any other document type the factory returns, which
			// triggers the early return below.
			ZALVILIX.camt_054_001Manager documentManager = ZALVILIX.XmlDocumentManager.CreateXmlDocumentManger(orderString) as ZALVILIX.camt_054_001Manager;
			if (documentManager == null)
				return TzCommandError.InvalidCurrency;

			TzDataTable transactionTable = new TzDataTable(TzTable.Transaction); 
			TzDataTable paymentTable = new TzDataTable(TzTable.Payment);
			DataTable dtDetail = CreatePaymentDetailSchema();
			TzDataTable invoiceTable = new TzDataTable(TzTable.Invoice);

			dtDetail.Columns.Add("invoiceStatus", typeof(int));
			dtDetail.Columns.Add("invoiceNum", typeof(int));
			dtDetail.Columns.Add("partyNum", typeof(int));
			dtDetail.Columns.Add("freeInvoiceNum", typeof(string));
			dtDetail.Columns.Add("freePartyNum", typeof(string));
			dtDetail.Columns.Add("postingNumber", typeof(int));
			dtDetail.Columns.Add("paymentDate", typeof(DateTime));
			dtDetail.Columns.Add("payslipCode", typeof(string));

			TzDBManager dbm = new TzDBManager(TZ_CI, false);
			
			foreach (ZALVILIX.camt_054_001.Notification notification in documentManager.Notifications)
			{
				foreach (ZALVILIX.camt.Entry entry in notification.Entries)
				{
					TzDataRow transactionRow = transactionTable.NewRow();
					transactionRow[TzTransactionFilter.Date].Value = entry.BookingDate;
					transactionTable.Rows.Add(transactionRow);

					// A CRDT entry is treated as coming from a debtor, any other code as a
					// creditor; the role also selects which invoices the lookup matches.
					TzPersonRole personRole = entry.CreditDebitCode == ZALVILIX.camt.CreditDebitCode.CRDT ? TzPersonRole.Debtor : TzPersonRole.Creditor;
					TzDataRow paymentRow =  paymentTable.NewRow();
					paymentRow[TzPaymentFilter.PersonRoleFID].Value = (int) personRole;
					paymentRow[TzPaymentFilter.PartyFID].Value = -1;
					paymentTable.Rows.Add(paymentRow);

					foreach (ZALVILIX.camt.EntryDetails entryDetail in entry.EntryDetails)
					{
					foreach (ZALVILIX.camt.TransactionDetails transactionDetail in entryDetail.TransactionDetails)
						{
							// Detail defaults are zero numbers, zero discount and write-off, the
							// full transaction amount as toPay and the reference as payslip code;
							// invoiceStatus and postingNumber are not set here.
							DataRow detailRow = dtDetail.NewRow();
							detailRow["paymentDate"] = entry.BookingDate;
							detailRow["invoiceNum"] = 0;
							detailRow["partyNum"] = 0;
							detailRow["discount"] = 0;
							detailRow["writeOff"] = 0;
							detailRow["toPay"] = transactionDetail.Amount;
							detailRow["payslipCode"] = transactionDetail.Ref;

							// Invoices are looked up only for a non-empty reference, by exact
							// payslip code match within the client and fiscal year.
							if (!string.IsNullOrEmpty(transactionDetail.Ref))
							{
								dbm.Table = TzTable.Invoice;
								dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.FID | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.InvoiceFreeNum
									| TzInvoiceFilter.PartyFID | TzInvoiceFilter.Balance | TzInvoiceFilter.Date | TzInvoiceFilter.ReferenceNum
									| TzInvoiceFilter.DueDate | TzInvoiceFilter.PartyName1 | TzInvoiceFilter.Text | TzInvoiceFilter.PayslipCode;

								dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.writtenOff | TzInvoiceFrnFilter.TotalAmount | TzInvoiceFrnFilter.PartyNum
									| TzInvoiceFrnFilter.PartyFreeNum | TzInvoiceFrnFilter.PartyAddress2 | TzInvoiceFrnFilter.PartyAddress1 | TzInvoiceFrnFilter.Balance
									| TzInvoiceFrnFilter.CurrencyFID | TzInvoiceFrnFilter.InvoiceStatus | TzInvoiceFrnFilter.PFCode | TzInvoiceFrnFilter.Active;

								dbm.Criteria.Add(TzInvoiceFilter.CreditDebitCode, TzSQLOperator.Equal, (int)personRole);
								dbm.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
								dbm.Criteria.Add(TzInvoiceFilter.NoESR, TzSQLOperator.Equal, false);
								dbm.Criteria.Add(TzInvoiceFilter.PayslipCode, TzSQLOperator.Equal, transactionDetail.Ref);

								dbm.SetParam(TzFieldParam.FiscalYear, TZ_CI.FiscalYearID);

								TzDataTable dttemp;
								intCE = dbm.dbSelect(out dttemp);
								if (intCE != TzCommandError.None) { return intCE; }

								// Only the first matching invoice is linked; with no match,
								// invoiceFID stays unset.
								if (dttemp.Rows.Count > 0)
								{
									detailRow["invoiceFID"] = dttemp.Rows[0][TzInvoiceFilter.FID].GuidValue;
									invoiceTable.Rows.Add(dttemp.Rows[0]);
								}

							}
							
							dtDetail.Rows.Add(detailRow);
						}
					}
				}
			}

			TZ_CI.AddOutTable(paymentTable);
			TZ_CI.AddOutTable(dtDetail, null, true);
			TZ_CI.AddOutTable(invoiceTable);
			TZ_CI.AddOutTable(transactionTable);


			return TzCommandError.None;
		}

		/// <summary>
		/// Fills one detail row for an ESR record and an optional invoice row, OR-ing validation
		/// flags into invStatus. With no flag set, it loads the invoice's discount at the record
		/// date and copies identifiers from the invoice; otherwise it copies them from the record
		/// for the configured mode. It always sets date, toPay, status and posting number.
		/// </summary>
		private static TzCommandError GetDetailByInvoice(
			TzDBManager dbm
			,DataRow drInvoice
			,DataRow drDetail
			,DataTable dtParty
			,ESRRecord record
			,bool useReferenceNum
			,bool useInvoiceFreeNum
			,bool usePartyFreeNum
			,int intPartyNumLength
			,int intInvoiceNumLength
			,ref int intPostingNumber
			,ref TzInvoiceStatus invStatus
			)
		{
			TzCommandError intCE = TzCommandError.None;

			//default values
			drDetail["partyNum"] = -1;
			// Defaults of -1 and empty strings give columns the chosen mode does not fill a
			// defined value.
			drDetail["invoiceNum"] = -1;

			drDetail["freePartyNum"] = string.Empty;
			drDetail["freeInvoiceNum"] = string.Empty;
			drDetail["payslipCode"] = string.Empty;

			#region Set Invoice Status

			// With no invoice, reference mode flags the slip number; other modes flag the invoice
			// number (free or numeric) even in party mode. Example: party mode, a record party 5
			// missing from dtParty gives InvalidInvoiceNum plus InvalidPartyNum.
			if(drInvoice == null)
			{
				//no Programmed condition for Nullability of invoicenumber
				//useinvoicefreenumber = false AND invoicenumlength = 0 -> means query party, not invoice
				if (useReferenceNum)
				{
					invStatus |= TzInvoiceStatus.InvalidSlipNum;
				}
				else
				{
					invStatus |= (useInvoiceFreeNum) ? TzInvoiceStatus.InvalidFreeInvoiceNum : TzInvoiceStatus.InvalidInvoiceNum ;
					if(intPartyNumLength > 0) 
					{
						if(!usePartyFreeNum && dtParty.Select(string.Format("partyNum = {0}", record.PartyNum)).Length == 0) 
						{
							invStatus |= TzInvoiceStatus.InvalidPartyNum;
						}
						if(usePartyFreeNum && dtParty.Select(string.Format("freePartyNum = '{0}'", record.FreePartyNum)).Length == 0) 
						{
							invStatus |= TzInvoiceStatus.InvalidPartyFreeNum;
						}
					
					}
				}
			}
			else
			{
				//no Programmed condition for Nullability of invoicenumber
				//useinvoicefreenumber = false AND invoicenumlength = 0 -> means query party, not invoice
				if (useReferenceNum)
				{
					;//Die Angaben in der Tabelle sind richtig
				}
				else
				{
					// With an invoice found by invoice number, its party must equal the record's;
					// free party numbers are compared after trimming both sides.
					if(intPartyNumLength > 0) 
					{
						if(!usePartyFreeNum && (int)drInvoice["partyNum"] != record.PartyNum) 
						{
							invStatus |= TzInvoiceStatus.InvalidPartyNum;
						}
						if(usePartyFreeNum && drInvoice["freePartyNum"].ToString().Trim() != record.FreePartyNum.ToString().Trim()) 
						{
							invStatus |= TzInvoiceStatus.InvalidPartyFreeNum;
						}
					}
				}
			}

			// A record whose reference number is itself invalid is flagged even when an invoice
			// matched.
			if(useReferenceNum && record.InvalidReferenceNum)
			{
				invStatus |= TzInvoiceStatus.InvalidSlipNum;
			}

			// Every null-invoice path above sets a flag, so reaching this branch means drInvoice
			// is present.
			if(invStatus == TzInvoiceStatus.None)
			{
				TzDataTable dtTempTable = null;
				dbm.Table = TzTable.Invoice;
				dbm.SelFlt = dbm.SelFlt.Empty;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.PaymentDiscount | TzInvoiceFrnFilter.dc_rate;
				dbm.Criteria.Add(TzInvoiceFilter.FID, TzSQLOperator.Equal, drInvoice["invoiceID"]);
				// The discount is fetched for the record's payment date, and the code expects
				// exactly one row for the invoice ID.
				dbm.SetParam(TzFieldParam.Date, record.Date);
				intCE = dbm.dbSelect(out dtTempTable);
				if(intCE != TzCommandError.None) { return intCE; }
			
				drInvoice["discountPercent"] = dtTempTable.Rows[0][TzInvoiceFrnFilter.PaymentDiscount].DecimalValue;

				drDetail["partyNum"] = drInvoice["partyNum"];
				drDetail["invoiceNum"] = drInvoice["invoiceNum"];
				drDetail["freePartyNum"] = drInvoice["freePartyNum"];
				drDetail["freeInvoiceNum"] = drInvoice["freeInvoiceNum"];
				drDetail["payslipCode"] = drInvoice["payslipCode"];
			}
			else
			{

				// Flagged rows echo the record's own keys, limited to the parts configured with a
				// nonzero length.
				if(useReferenceNum)
				{
					drDetail["payslipCode"] = record.ReferenceNum;
				}
				else
				{
					if (intPartyNumLength > 0)
					{
						if(usePartyFreeNum) 
						{
							drDetail["freePartyNum"] = record.FreePartyNum;
						}
						else 
						{
							drDetail["partyNum"] = record.PartyNum;
						}
					}
					if (intInvoiceNumLength > 0)
					{
						if(useInvoiceFreeNum) 
						{
							drDetail["freeInvoiceNum"] = record.FreeInvoiceNum;
						}
						else 
						{
							drDetail["invoiceNum"] = record.InvoiceNum;
						}
					}
				}

				
			}

			#endregion


			Decimal amount =  record.Amount;
			drDetail["paymentDate"] = record.Date;
			// toPay starts as the full record amount; the caller overwrites it when spreading an
			// amount over several invoices.
			drDetail["toPay"] = amount;
			drDetail["invoiceStatus"] = (int)invStatus;
			// Post-increment: the first call writes 1 and leaves 2 for the next one.
			drDetail["postingNumber"] = intPostingNumber++;
			return TzCommandError.None;
		}
	}
}
