/*
 * Maps imported records onto invoice, party and payment-method rows. TAFPKdObject and TAFPKkObject
 * each build one payment-method row per party, add it to the TPayMethodFrn addon table and to
 * their list_PayMethod, and point the party's PrID at it; ProcessItem then fills or creates the
 * matching TPerson row. TAFOPdObject and TAFOPkObject fill an invoice row with dates, payment
 * term, payment value and rate, party links, and a payment method taken from the party found
 * through FindPKd or FindPKk. The invoice shares the party's list_PayMethod by reference, so a
 * payment method it creates is appended to that party's list and can be matched by later invoices
 * of the same party.
 */
using System.Collections.Generic;
using IxtaVik;
using System.Windows.Forms;

namespace ATM
{
	/// <summary>
	/// Invoice mapping for the accounts-payable side, which resolves its party through FindPKd.
	/// </summary>
	public class TAFOPdObject : TAFObject
	{
		/// <summary>
		/// Payment-method row chosen by Init: the party's first row, an existing row with the same
		/// bank ID and key, or a newly created one.
		/// </summary>
		public TzDataRow dr_PayMethod;
		/// <summary>
		/// Set by Init when the reference date should come from DateF but DateF is empty, so the
		/// date could not be taken here.
		/// </summary>
		public bool setFibuDatum;

		public TAFOPdObject(TAFTableInfo tafTableInfo)
			: base(tafTableInfo)
		{
		}

		/// <summary>
		/// Fills the invoice row in a fixed order: reference date, term date, value and rate, party
		/// fields, text, then payment method. The party step must run before the bank step, because
		/// a new payment-method row copies AdrID and IntNr from the invoice row.
		/// </summary>
		public override void Init()
		{
			base.Init();

			// Rows the base marks invalid are left unmapped.
			if (!IsValid)
				return;

			// Stays empty when no valid party is found. The bank search below then matches
			// nothing, so any bank entry leads to a new payment method.
			var list_PayMethod = new List<TzDataRow>();

			// The customer pay date is the reference date, unless the settings ask for the fibu
			// date or DateO is empty. In that case a present DateF replaces it and is written back
			// to the row.
			var dtRef = this.row[TzInvoiceFilter.CustomerPaydate].DateValue;
			if (Parser.Settings.UseFibuDatum || this[TAFOPdEnum.DateO].Value == null)
			{
				if (this[TAFOPdEnum.DateF].Value != null)
				{
					dtRef = this[TAFOPdEnum.DateF].DateValue;
					this.row[TzInvoiceFilter.CustomerPaydate].Value = dtRef;
				}
				else
				{
					this.setFibuDatum = true;
				}
			}

			// Stays 0 when the term is missing or invalid, so the term date then equals the
			// reference date.
			int days = 0;
			var zabId = this[TAFOPdEnum.ZabId].StrValue;

			if (!string.IsNullOrEmpty(zabId))
			{
				var zabObj = this.Parser.FindZab(zabId);
				if (zabObj != null && zabObj.IsValid)
				{
					this.row[TzInvoiceFilter.TermID].Value = zabObj.ID;
					days = zabObj.row[TzPayTermFilter.Days].IntValue;
				}
			}

			// Only computed when DateD is empty; a term of 30 days gives the reference date plus
			// 30 days.
			if (this[TAFOPdEnum.DateD].Value == null)
				this.row[TzInvoiceFilter.TermPaydate].Value = dtRef.AddDays(days);

			// Value and rate are only touched when MVal is present.
			if (this[TAFOPdEnum.MVal].Value != null)
			{
				if (this[TAFOPdEnum.FVal].Value == null)
				{
					// Without FVal the payment value equals the base value at rate 1.
					this.row[TzInvoiceFilter.PayVal].Value = this.row[TzInvoiceFilter.BaseVal].Value;
					this.row[TzInvoiceFilter.PayRate].Value = 1;
				}
				else
				{
					var mVal = this.row[TzInvoiceFilter.BaseVal].DecimalValue;
					var fVal = this.row[TzInvoiceFilter.PayVal].DecimalValue;
					// A zero payment value is replaced by the base value, e.g. BaseVal 250 and
					// PayVal 0 give PayVal 250 before the rate is computed.
					if (fVal == decimal.Zero)
						this.row[TzInvoiceFilter.PayVal].Value = fVal = mVal;
					var payRate = decimal.One;
					// With a zero base value CalcRate is not called and the rate stays 1.
					if (mVal != decimal.Zero)
					{
						TzFormat.CalcRate(mVal, fVal,decimal.One, ref payRate);
					}
					this.row[TzInvoiceFilter.PayRate].Value = payRate;
				}
			}

			//  Vendor
			this.row[TzInvoiceFilter.IBDCode].Value = (int)TzIBDefinedCode.AccountsPayable;

			// Stays -1 unless a payment method is found or created below.
			var intPrID = -1;
			var pkKey = this[TAFOPdEnum.PkKey].StrValue;
			var AccDCHB = string.Empty;
			if (!string.IsNullOrEmpty(pkKey))
			{
				var pkObj = this.Parser.FindPKd(pkKey);

				if (pkObj != null && pkObj.IsValid)
				{
					// Shares the party's list object, so rows added at the end of Init are
					// appended to that party's list.
					list_PayMethod = pkObj.list_PayMethod;
					if (list_PayMethod.Count > 0)
					{
						this.dr_PayMethod = list_PayMethod[0];

						intPrID = this.dr_PayMethod.ID;

						// Account number of the party's first payment method. It is used later to
						// look up the account for a newly created payment method.
						AccDCHB = this.dr_PayMethod[TzPayMethodFrnFilter.AccNr].StringTrimValue;
					}

					// vendor
					this.row[TzInvoiceFrnFilter.IntNr].Value = pkObj.row[TzDebtorFrnFilter.AdrNr].StringValue;
					this.row[TzInvoiceFilter.AdrID].Value = pkObj.row[TzDebtorFilter.AdrID].IntValue;
					// Replaced at the end of Init by the chosen payment-method ID.
					this.row[TzInvoiceFilter.PrId].Value = pkObj.row[TzDebtorFilter.PrID].IntValue;
				}
			}

			// vendor
			this.row[TzInvoiceFrnFilter.BillToIntNr].Value = this.row[TzInvoiceFrnFilter.IntNr].Value;

			// Both texts are joined by one space, so "A" and an empty second text give "A ".
			this.row[TzInvoiceFilter.Text].Value =
				this[TAFOPdEnum.Text].StrValue + " " + this[TAFOPdEnum.Text2].StrValue;

			// 賣方銀行 ExtBnkID/ExtBnkNr
			var extBnkID = this[TAFOPdEnum.BnkId].StrValue;
			var extBnkAc = this[TAFOPdEnum.BnkAc].StrValue;
			var extBnkIBAN = this[TAFOPdEnum.IBAN].StrValue;
			// The account number is preferred as key; the IBAN is used only when the account
			// number is empty.
			var extBnkKey = string.IsNullOrEmpty(extBnkAc) ? extBnkIBAN : extBnkAc;

			// Without both a bank ID and a key, nothing is matched or created, and dr_PayMethod
			// and intPrID keep what the party step set.
			if (!string.IsNullOrEmpty(extBnkID) && !string.IsNullOrEmpty(extBnkKey))
			{
				// search existing
				bool bUnique = true;

				// Cash and unlisted Payit values keep the account-number-first key for the search.
				switch (this[TAFOPdEnum.Payit].IntValue)
				{
					case (int)TAFEnBnkPayit.Draft:
					case (int)TAFEnBnkPayit.Cheque:
					case (int)TAFEnBnkPayit.InvoiceTrans:
					case (int)TAFEnBnkPayit.Other:
						if (!string.IsNullOrEmpty(extBnkIBAN))
							extBnkKey = extBnkIBAN;
						break;
				}

				// The first row with an equal bank ID and key is reused. The comparison is exact
				// string equality, so differing spacing or case counts as another bank.
				foreach (TzDataRow rowX in list_PayMethod)
				{
					if (rowX[TzPayMethodFrnFilter.ExtBnkID].StringValue == extBnkID &&
						rowX[TzPayMethodFilter.BankAc].StringValue == extBnkKey)
					{
						this.dr_PayMethod = rowX;
						intPrID = rowX.ID;
						bUnique = false;
						break;
					}
				}

				if (bUnique)
				{
					// Unlisted Payit values fall back to Cash.
					var intPayit = this[TAFOPdEnum.Payit].IntValue;

					var PayitValue = (int)TzPaymentType.Cash;
					// For every bank-based payment type the IBAN replaces the account number as
					// key when present, the same key that was searched for above.
					switch (intPayit)
					{
						case (int)TAFEnBnkPayit.Cash:
							PayitValue = (int)TzPaymentType.Cash;
							break;
						case (int)TAFEnBnkPayit.Draft:
						case (int)TAFEnBnkPayit.Cheque:
						case (int)TAFEnBnkPayit.InvoiceTrans:
						case (int)TAFEnBnkPayit.Other:
							PayitValue = (int)TzPaymentType.BankTransfer;
							if (!string.IsNullOrEmpty(extBnkIBAN))
								extBnkKey = extBnkIBAN;
							break;
						default:
							PayitValue = (int)TzPaymentType.Cash;
							break;
					}

					// new local record
					var payTab = this.Parser.AddonTable(TzTable.TPayMethodFrn);
					this.dr_PayMethod = payTab.NewRow();
					// NewID supplies the row ID, which also becomes the invoice's PrId.
					intPrID = this.dr_PayMethod.ID = this.Parser.NewID();
					// Person fields come from the invoice row, which the party step above filled.
					this.dr_PayMethod[TzPayMethodFilter.Person].Value = this.row[TzInvoiceFilter.AdrID].Value;
					this.dr_PayMethod[TzPayMethodFrnFilter.PersonIntNr].Value = this.row[TzInvoiceFrnFilter.IntNr].Value;
					this.dr_PayMethod[TzPayMethodFilter.PaTp].Value = (int)TzPaymentCat.PKDFR;
					this.dr_PayMethod[TzPayMethodFilter.BankID].Value = -1;	// TBank.BnkID & TBankFrn.ExtBnkID
					this.dr_PayMethod[TzPayMethodFilter.BankAcID].Value = -1;	// TBAcc.AcID & TBAccFrn.MyBankNr
					this.dr_PayMethod[TzPayMethodFrnFilter.ExtBnkID].Value = extBnkID;
					this.dr_PayMethod[TzPayMethodFilter.BankAc].Value = extBnkKey;
					this.dr_PayMethod[TzPayMethodFilter.PayDChB].Value = PayitValue;

					string sCurID = null;
					// AccDCHB is empty when the party had no payment method. If FindAcc returns
					// null, AccID and AccNr stay unset and PayKey stays empty.
					var accObj = this.Parser.FindAcc(AccDCHB);
					if (accObj != null)
					{
						this.dr_PayMethod[TzPayMethodFilter.AccID].Value = accObj.row.ID;
						this.dr_PayMethod[TzPayMethodFrnFilter.AccNr].Value = AccDCHB;
						var s2 = accObj[TAFAccEnum.CurId].StrValue;
						if (!string.IsNullOrEmpty(s2))
						{
							sCurID = s2;
						}
					}
					// PayKey is empty without a currency. Otherwise it is the localized
					// payment-type text, a hyphen and the currency, e.g. "<text>-CHF".
					this.dr_PayMethod[TzPayMethodFilter.PayKey].Value = 
							(string.IsNullOrWhiteSpace(sCurID) ? string.Empty : TzLocalization.GetEnumText((TzPaymentType)PayitValue) + "-" + sCurID);

					// The table stores the row. Adding it to the shared list lets later invoices
					// of the same party match it in the search above.
					payTab.Rows.Add(this.dr_PayMethod);
					list_PayMethod.Add(this.dr_PayMethod);
				}
			}

			// Final PrId: the ID of the chosen or created payment method, or -1.
			this.row[TzInvoiceFilter.PrId].Value = intPrID;
		}
	}

	/// <summary>
	/// Invoice mapping for the accounts-receivable side, which resolves its party through FindPKk
	/// and reads creditor fields.
	/// </summary>
	public class TAFOPkObject : TAFObject
	{
		public TzDataRow dr_PayMethod;
		public bool setFibuDatum;

		public TAFOPkObject(TAFTableInfo tafTableInfo)
			: base(tafTableInfo)
		{
		}

		/// <summary>
		/// Follows the same steps as TAFOPdObject.Init. It differs in AccountsReceivable, creditor
		/// fields, reading AccNr through StringValue, keeping the account-first key in the search,
		/// and a Payit mapping with one payment type per value.
		/// </summary>
		public override void Init()
		{
			base.Init();

			if (!IsValid)
				return;

			var list_PayMethod = new List<TzDataRow>();

			var dtRef = this.row[TzInvoiceFilter.CustomerPaydate].DateValue;
			if (Parser.Settings.UseFibuDatum || this[TAFOPdEnum.DateO].Value == null)
			{
				if (this[TAFOPkEnum.DateF].Value != null)
				{
					dtRef = this[TAFOPkEnum.DateF].DateValue;
					this.row[TzInvoiceFilter.CustomerPaydate].Value = dtRef;
				}
				else
				{
					this.setFibuDatum = true;
				}
			}

			int days = 0;
			var zabId = this[TAFOPkEnum.ZabId].StrValue;

			if (!string.IsNullOrEmpty(zabId))
			{
				var zabObj = this.Parser.FindZab(zabId);
				if (zabObj != null && zabObj.IsValid)
				{
					this.row[TzInvoiceFilter.TermID].Value = zabObj.ID;
					days = zabObj.row[TzPayTermFilter.Days].IntValue;
				}
			}

			if (this[TAFOPkEnum.DateD].Value == null)
				this.row[TzInvoiceFilter.TermPaydate].Value = dtRef.AddDays(days);

			if (this[TAFOPkEnum.MVal].Value != null)
			{
				if (this[TAFOPkEnum.FVal].Value == null)
				{
					this.row[TzInvoiceFilter.PayVal].Value = this.row[TzInvoiceFilter.BaseVal].Value;
					this.row[TzInvoiceFilter.PayRate].Value = 1;
				}
				else
				{
					var mVal = this.row[TzInvoiceFilter.BaseVal].DecimalValue;
					var fVal = this.row[TzInvoiceFilter.PayVal].DecimalValue;
					if (fVal == decimal.Zero)
						this.row[TzInvoiceFilter.PayVal].Value = fVal = mVal;
					var payRate = decimal.One;
					if (mVal != decimal.Zero)
					{
						TzFormat.CalcRate(mVal, fVal, decimal.One, ref payRate);
					}
					this.row[TzInvoiceFilter.PayRate].Value = payRate;
				}
			}

			//  Purchaser
			this.row[TzInvoiceFilter.IBDCode].Value = (int)TzIBDefinedCode.AccountsReceivable;

			var intPrID = -1;
			var pkKey = this[TAFOPkEnum.PkKey].StrValue;
			var AccDCHB = string.Empty;
			if (!string.IsNullOrEmpty(pkKey))
			{
				// A party that is missing or invalid leaves the list empty and intPrID at -1.
				var pkObj = this.Parser.FindPKk(pkKey);

				if (pkObj != null && pkObj.IsValid)
				{
					list_PayMethod = pkObj.list_PayMethod;
					if (list_PayMethod.Count > 0)
					{
						this.dr_PayMethod = list_PayMethod[0];

						intPrID = this.dr_PayMethod.ID;

						AccDCHB = this.dr_PayMethod[TzPayMethodFrnFilter.AccNr].StringValue;
					}

					// purchaser
					this.row[TzInvoiceFrnFilter.IntNr].Value = pkObj.row[TzCreditorFrnFilter.AdrNr].StringValue;
					this.row[TzInvoiceFilter.AdrID].Value = pkObj.row[TzCreditorFilter.AdrID].IntValue;
					this.row[TzInvoiceFilter.PrId].Value = pkObj.row[TzCreditorFilter.PrID].IntValue;
				}
			}

			// purchaser
			this.row[TzInvoiceFrnFilter.BillToIntNr].Value = this.row[TzInvoiceFrnFilter.IntNr].Value;

			this.row[TzInvoiceFilter.Text].Value =
				this[TAFOPkEnum.Text].StrValue + " " + this[TAFOPkEnum.Text2].StrValue;

			// 賣方銀行 ExtBnkID/ExtBnkNr
			var extBnkID = this[TAFOPkEnum.BnkId].StrValue;
			var extBnkAc = this[TAFOPkEnum.BnkAc].StrValue;
			var extBnkIBAN = this[TAFOPkEnum.IBAN].StrValue;
			// The key stays account-number-first for every Payit value, both in the search and in
			// a new row.
			var extBnkKey = string.IsNullOrEmpty(extBnkAc) ? extBnkIBAN : extBnkAc;

			if (!string.IsNullOrEmpty(extBnkID) && !string.IsNullOrEmpty(extBnkKey))
			{
				// search existing
				bool bUnique = true;

				// Reuses the first row with equal bank ID and key; bUnique stays true only when
				// none matches.
				foreach (TzDataRow rowX in list_PayMethod)
				{
					if (rowX[TzPayMethodFrnFilter.ExtBnkID].StringValue == extBnkID &&
						rowX[TzPayMethodFilter.BankAc].StringValue == extBnkKey)
					{
						this.dr_PayMethod = rowX;
						intPrID = rowX.ID;
						bUnique = false;
						break;
					}
				}

				if (bUnique)
				{
					var intPayit = this[TAFOPkEnum.Payit].IntValue;

					var PayitValue = (int)TzPaymentType.Cash;
					// Draft, Cheque and InvoiceTrans become Wire. DirectDebit, CreditCard, PayPal,
					// Lsv, Esr and Other map to their own types, and anything else becomes Cash.
					switch (intPayit)
					{
						case (int)TAFEnBnkPayit.Cash:
							PayitValue = (int)TzPaymentType.Cash;
							break;
						case (int)TAFEnBnkPayit.Draft:
						case (int)TAFEnBnkPayit.Cheque:
						case (int)TAFEnBnkPayit.InvoiceTrans:
							PayitValue = (int)TzPaymentType.Wire;
							break;
						case (int)TAFEnBnkPayit.DirectDebit:
							PayitValue = (int)TzPaymentType.DirectDebit;
							break;
						case (int)TAFEnBnkPayit.CreditCard:
							PayitValue = (int)TzPaymentType.CreditCard;
							break;
						case (int)TAFEnBnkPayit.PayPal:
							PayitValue = (int)TzPaymentType.PayPal;
							break;
						case (int)TAFEnBnkPayit.Lsv:
							PayitValue = (int)TzPaymentType.Lsv;
							break;
						case (int)TAFEnBnkPayit.Esr:
							PayitValue = (int)TzPaymentType.Esr;
							break;
						case (int)TAFEnBnkPayit.Other:
							PayitValue = (int)TzPaymentType.Other;
							break;
						default:
							PayitValue = (int)TzPaymentType.Cash;
							break;
					}

					// new local record
					var payTab = this.Parser.AddonTable(TzTable.TPayMethodFrn);
					this.dr_PayMethod = payTab.NewRow();
					intPrID = this.dr_PayMethod.ID = this.Parser.NewID();
					this.dr_PayMethod[TzPayMethodFilter.Person].Value = this.row[TzInvoiceFilter.AdrID].Value;
					this.dr_PayMethod[TzPayMethodFrnFilter.PersonIntNr].Value = this.row[TzInvoiceFrnFilter.IntNr].Value;
					// PaTp is PKKFR here and PKDFR on the payable side.
					this.dr_PayMethod[TzPayMethodFilter.PaTp].Value = (int)TzPaymentCat.PKKFR;
					this.dr_PayMethod[TzPayMethodFilter.BankID].Value = -1;  // TBank.BnkID & TBankFrn.ExtBnkID
					this.dr_PayMethod[TzPayMethodFilter.BankAcID].Value = -1;  // TBAcc.AcID & TBAccFrn.MyBankNr
					this.dr_PayMethod[TzPayMethodFrnFilter.ExtBnkID].Value = extBnkID;
					this.dr_PayMethod[TzPayMethodFilter.BankAc].Value = extBnkKey;
					this.dr_PayMethod[TzPayMethodFilter.PayDChB].Value = PayitValue;

					string sCurID = null;
					// If FindAcc returns null, the account fields stay unset and PayKey below
					// stays empty.
					var accObj = this.Parser.FindAcc(AccDCHB);
					if (accObj != null)
					{
						this.dr_PayMethod[TzPayMethodFilter.AccID].Value = accObj.row.ID;
						this.dr_PayMethod[TzPayMethodFrnFilter.AccNr].Value = AccDCHB;
						var s2 = accObj[TAFAccEnum.CurId].StrValue;
						if (!string.IsNullOrEmpty(s2))
						{
							sCurID = s2;
						}
					}
					this.dr_PayMethod[TzPayMethodFilter.PayKey].Value = 
							(string.IsNullOrWhiteSpace(sCurID) ? string.Empty : TzLocalization.GetEnumText((TzPaymentType)PayitValue) + "-" + sCurID);

					payTab.Rows.Add(this.dr_PayMethod);
					// Appending to the party's shared list makes this row matchable for later
					// invoices of the same party.
					list_PayMethod.Add(this.dr_PayMethod);
				}
			}

			// Final PrId: the chosen or created payment-method ID, or -1.
			this.row[TzInvoiceFilter.PrId].Value = intPrID;
		}
	}

	/// <summary>
	/// Party mapping that fills debtor fields and creates one payment-method row per record.
	/// </summary>
	public class TAFPKdObject : TAFObject
	{
		/// <summary>
		/// Init adds one row; invoice objects share this list and append the rows they create.
		/// </summary>
		public List<TzDataRow> list_PayMethod = new List<TzDataRow>();

		public TAFPKdObject(TAFTableInfo tafTableInfo)
			: base(tafTableInfo)
		{
		}

		/// <summary>
		/// Links address, payment term and general account by lookup, keeping raw numbers where
		/// lookups fail. It then always creates a new payment-method row and points PrID at it.
		/// </summary>
		public override void Init()
		{
			base.Init();

			// vendor
			var adrId = this[TAFPKdEnum.AdrId].StrValue;
			// AdrNr always receives the raw ID; AdrID is set only when the address lookup
			// succeeds.
			var adrObj = this.Parser.FindAdr(adrId);
			if (adrObj != null && adrObj.IsValid)
			{
				this.row[TzDebtorFilter.AdrID].Value = adrObj.ID;
				this.row[TzDebtorFrnFilter.AdrNr].Value = adrId;
			}
			else
			{
				this.row[TzDebtorFrnFilter.AdrNr].Value = adrId;
			}

			// A found term sets only PayTermID; an unresolved term keeps its number in PayTermNr.
			var zabId = this[TAFPKdEnum.ZabId].StrValue;
			if (!string.IsNullOrEmpty(zabId))
			{
				var zabObj = this.Parser.FindZab(zabId);
				if (zabObj != null && zabObj.IsValid)
				{
					this.row[TzDebtorFilter.PayTermID].Value = zabObj.ID;
				}
				else
				{
					this.row[TzDebtorFrnFilter.PayTermNr].Value = zabId;
				}
			}

			// GAccNr always keeps the raw number; GAccID is set only when the account is found and
			// valid.
			var gAcc = this[TAFPKdEnum.GAcc].StrValue;
			if (!string.IsNullOrEmpty(gAcc))
			{
				var accObj = this.Parser.FindAcc(gAcc);
				if (accObj != null && accObj.IsValid)
				{
					this.row[TzDebtorFilter.GAccID].Value = accObj.ID;
				}
				this.row[TzDebtorFrnFilter.GAccNr].Value = gAcc;
			}

			var AccID = this[TAFPKdEnum.AccId].StrValue;
			var bankAC = this[TAFPKdEnum.BnkAc].StrValue;
			var bankIBAN = this[TAFPKdEnum.IBAN].StrValue;
			// The account number is preferred as key, with the IBAN as fallback when it is empty.
			var strKeyBank = string.IsNullOrEmpty(bankAC) ? bankIBAN : bankAC;

			var PayitValue = (int)TzPaymentType.Cash;

			// Payit 付款方式  0=現金 1=SWIFT 2=轉帳 3=支票 - PayDChB 
			var strPayit = this[TAFPKdEnum.Payit].StrValue;
			// An empty Payit, or a value not listed, leaves PayitValue at Cash.
			if (!string.IsNullOrEmpty(strPayit))
			{
				switch (this[TAFPKdEnum.Payit].IntValue)
				{
					case (int)TAFEnPerEFT.Cash:
						{
							PayitValue = (int)TzPaymentType.Cash;
							break;
						}
					case (int)TAFEnPerEFT.SWIFT:
					case (int)TAFEnPerEFT.Transfer:
					case (int)TAFEnPerEFT.ChequeF:
					case (int)TAFEnPerEFT.Other:
						{
							// For these bank-based types the IBAN replaces the account number as
							// key when present.
							PayitValue = (int)TzPaymentType.BankTransfer;
							if (!string.IsNullOrEmpty(bankIBAN))
								strKeyBank = bankIBAN;
							break;
						}
				}
			}

			// new local record
			var payTab = this.Parser.AddonTable(TzTable.TPayMethodFrn);
			var dr_PayMethod = payTab.NewRow();
			// Added to the list before its fields are set; the list holds the same row object, so
			// later writes show through.
			list_PayMethod.Add(dr_PayMethod);

			dr_PayMethod.ID = this.Parser.NewID();

			// Person takes the address ID resolved into the debtor row above.
			dr_PayMethod[TzPayMethodFilter.Person].Value = this.row[TzDebtorFilter.AdrID].IntValue;
			dr_PayMethod[TzPayMethodFilter.BankAc].Value = strKeyBank;
			dr_PayMethod[TzPayMethodFrnFilter.ExtBnkID].Value = this[TAFPKdEnum.BnkId].StrValue;

			dr_PayMethod[TzPayMethodFilter.PaTp].Value = (int)TzPaymentCat.PKDFR;
			dr_PayMethod[TzPayMethodFilter.PayDChB].Value = PayitValue;
			// AccNr receives the raw AccId even when it is empty.
			dr_PayMethod[TzPayMethodFrnFilter.AccNr].Value = AccID;
			dr_PayMethod[TzPayMethodFrnFilter.PersonIntNr].Value = adrId;
			// MyBankNr keeps the raw own-bank number; BankAcID is set only when FindBAcc finds a
			// valid account.
			if (this[TAFPKdEnum.BnkNr].Value != null)
			{
				var extBnkAc = this[TAFPKdEnum.BnkNr].StrValue;
				dr_PayMethod[TzPayMethodFrnFilter.MyBankNr].Value = extBnkAc;
				var baccObj = this.Parser.FindBAcc(extBnkAc);
				if (baccObj != null && baccObj.IsValid)
				{
					dr_PayMethod[TzPayMethodFilter.BankAcID].Value = baccObj.ID;
					dr_PayMethod[TzPayMethodFrnFilter.MyBankNr].Value = extBnkAc;
				}
			}

			string sCurID = null;
			// A currency comes only from a valid account with a non-empty CurId; otherwise PayKey
			// is empty.
			if (!string.IsNullOrEmpty(AccID))
			{
				var accObj = this.Parser.FindAcc(AccID);
				if (accObj != null && accObj.IsValid)
				{
					var s2 = accObj[TAFAccEnum.CurId].StrValue;
					if (!string.IsNullOrEmpty(s2))
					{
						sCurID = s2;
					}
					dr_PayMethod[TzPayMethodFilter.AccID].Value = accObj.ID;
				}
				dr_PayMethod[TzPayMethodFrnFilter.AccNr].Value = AccID;
			}
			dr_PayMethod[TzPayMethodFilter.PayKey].Value = 
						(string.IsNullOrWhiteSpace(sCurID) ? string.Empty : TzLocalization.GetEnumText((TzPaymentType)PayitValue) + "-" + sCurID);

			payTab.Rows.Add(dr_PayMethod);
			// PrID points at the new payment-method row, which invoices later take as their first
			// payment method.
			this.row[TzDebtorFilter.PrID].Value = dr_PayMethod.ID;
		}

		/// <summary>
		/// Reuses the debtor person row recorded for this address in dictAdrPerson, or creates and
		/// adds a new TPerson row. It then writes declaration, vendor type, IntNr and AdrNr from
		/// the debtor row.
		/// </summary>
		public override void ProcessItem()
		{
			base.ProcessItem();

			var tab = this.Parser.AddonTable(TzTable.TPerson);
			var adrID = this[TAFAdrEnum.AdrId].StrValue;
			TzDataRow perDR = null;
			// A present key with a null personDebtor also leads to a new row.
			if (this.Parser.dictAdrPerson.ContainsKey(adrID))
			{
				perDR = this.Parser.dictAdrPerson[adrID].personDebtor;
			}

			if (perDR == null)
			{
				perDR = tab.NewRow();
				perDR.ID = this.Parser.NewID();
				tab.Rows.Add(perDR);
			}

			perDR[TzPersonFilter.Declaration].Value = this.row[TzDebtorFilter.AdrID].IntValue; // EigenID
			perDR[TzPersonFilter.PersonType].Value = (int)TzPersonType.Vendor; // EigenID
			perDR[TzPersonFrnFilter.IntNr].Value = this.row[TzDebtorFrnFilter.IntNr].Value; // EigenInterneNr
			perDR[TzPersonFrnFilter.AdrNr].Value = this.row[TzDebtorFrnFilter.AdrNr].Value;
		}
	}

	/// <summary>
	/// Party mapping that fills creditor fields and creates one payment-method row per record.
	/// </summary>
	public class TAFPKkObject : TAFObject
	{
		/// <summary>
		/// Init adds one row; invoice objects share this list and append the rows they create.
		/// </summary>
		public List<TzDataRow> list_PayMethod = new List<TzDataRow>();

		public TAFPKkObject(TAFTableInfo tafTableInfo)
			: base(tafTableInfo)
		{
		}

		/// <summary>
		/// Takes the same steps as TAFPKdObject.Init on creditor fields. It differs in the Payit
		/// mapping and in keeping the account-first bank key for every type.
		/// </summary>
		public override void Init()
		{
			base.Init();

			var adrId = this[TAFPKkEnum.AdrId].StrValue;
			var adrObj = this.Parser.FindAdr(adrId);
			if (adrObj != null && adrObj.IsValid)
			{
				this.row[TzCreditorFilter.AdrID].Value = adrObj.ID;
				this.row[TzCreditorFrnFilter.AdrNr].Value = adrId;
			}
			else
			{
				this.row[TzCreditorFrnFilter.AdrNr].Value = adrId;
			}

			var zabId = this[TAFPKkEnum.ZabId].StrValue;
			if (!string.IsNullOrEmpty(zabId))
			{
				var zabObj = this.Parser.FindZab(zabId);
				if (zabObj != null && zabObj.IsValid)
				{
					this.row[TzCreditorFilter.PayTermID].Value = zabObj.ID;
				}
				else
				{
					this.row[TzCreditorFrnFilter.PayTermNr].Value = zabId;
				}
			}

			var gAcc = this[TAFPKkEnum.GAcc].StrValue;
			if (!string.IsNullOrEmpty(gAcc))
			{
				var accObj = this.Parser.FindAcc(gAcc);
				if (accObj != null && accObj.IsValid)
				{
					this.row[TzCreditorFilter.GAccID].Value = accObj.ID;
				}
				this.row[TzCreditorFrnFilter.GAccNr].Value = gAcc;
			}

			var AccID = this[TAFPKkEnum.AccId].StrValue;
			var bankAC = this[TAFPKkEnum.BnkAc].StrValue;
			var bankIBAN = this[TAFPKkEnum.IBAN].StrValue;
			var strKeyBank = string.IsNullOrEmpty(bankAC) ? bankIBAN : bankAC;

			var PayitValue = (int)TzPaymentType.Cash;

			// Payit 付款方式  0=現金 1=SWIFT 2=轉帳 3=支票 - PayDChB 
			var strPayit = this[TAFPKkEnum.Payit].StrValue;
			// SWIFT, Transfer and ChequeF become Wire; an empty or unlisted value stays Cash.
			if (!string.IsNullOrEmpty(strPayit))
			{
				switch (this[TAFPKkEnum.Payit].IntValue)
				{
					case (int)TAFEnPerEFT.Cash:
						{
							PayitValue = (int)TzPaymentType.Cash;
							break;
						}
					case (int)TAFEnPerEFT.SWIFT:
					case (int)TAFEnPerEFT.Transfer:
					case (int)TAFEnPerEFT.ChequeF:
						{
							PayitValue = (int)TzPaymentType.Wire;
							break;
						}
					case (int)TAFEnPerEFT.DirectDebit:
						{
							PayitValue = (int)TzPaymentType.DirectDebit;
							break;
						}
					case (int)TAFEnPerEFT.CreditCard:
						{
							PayitValue = (int)TzPaymentType.CreditCard;
							break;
						}
					case (int)TAFEnPerEFT.PayPal:
						{
							PayitValue = (int)TzPaymentType.PayPal;
							break;
						}
					case (int)TAFEnPerEFT.Lsv:
						{
							PayitValue = (int)TzPaymentType.Lsv;
							break;
						}
					case (int)TAFEnPerEFT.Esr:
						{
							PayitValue = (int)TzPaymentType.Esr;
							break;
						}
					case (int)TAFEnPerEFT.Other:
						{
							PayitValue = (int)TzPaymentType.Other;
							break;
						}
				}
			}

			// new local record
			var payTab = this.Parser.AddonTable(TzTable.TPayMethodFrn);
			var dr_PayMethod = payTab.NewRow();
			list_PayMethod.Add(dr_PayMethod);

			dr_PayMethod.ID = this.Parser.NewID();

			dr_PayMethod[TzPayMethodFilter.Person].Value = this.row[TzCreditorFilter.AdrID].IntValue;
			dr_PayMethod[TzPayMethodFilter.BankAc].Value = strKeyBank;
			dr_PayMethod[TzPayMethodFrnFilter.ExtBnkID].Value = this[TAFPKkEnum.BnkId].StrValue;

			dr_PayMethod[TzPayMethodFilter.PaTp].Value = (int)TzPaymentCat.PKKFR;
			dr_PayMethod[TzPayMethodFilter.PayDChB].Value = PayitValue;
			dr_PayMethod[TzPayMethodFrnFilter.AccNr].Value = AccID;
			dr_PayMethod[TzPayMethodFrnFilter.PersonIntNr].Value = adrId;
			// MyBankNr keeps the raw number; BankAcID is set only for a valid bank account found
			// by FindBAcc.
			if (this[TAFPKkEnum.BnkNr].Value != null)
			{
				var extBnkAc = this[TAFPKkEnum.BnkNr].StrValue;
				dr_PayMethod[TzPayMethodFrnFilter.MyBankNr].Value = extBnkAc;
				var baccObj = this.Parser.FindBAcc(extBnkAc);
				if (baccObj != null && baccObj.IsValid)
				{
					dr_PayMethod[TzPayMethodFilter.BankAcID].Value = baccObj.ID;
				}
			}

			string sCurID = null;
			if (!string.IsNullOrEmpty(AccID))
			{
				var accObj = this.Parser.FindAcc(AccID);
				if (accObj != null && accObj.IsValid)
				{
					var s2 = accObj[TAFAccEnum.CurId].StrValue;
					if (!string.IsNullOrEmpty(s2))
					{
						sCurID = s2;
					}
					dr_PayMethod[TzPayMethodFilter.AccID].Value = accObj.ID;
				}
				dr_PayMethod[TzPayMethodFrnFilter.AccNr].Value = AccID;
			}
			dr_PayMethod[TzPayMethodFilter.PayKey].Value = 
						(string.IsNullOrWhiteSpace(sCurID) ? string.Empty : TzLocalization.GetEnumText((TzPaymentType)PayitValue) + "-" + sCurID);

			payTab.Rows.Add(dr_PayMethod);
			// PrID points at the new payment-method row.
			this.row[TzCreditorFilter.PrID].Value = dr_PayMethod.ID;
		}

		/// <summary>
		/// Same as the debtor ProcessItem, but it reads personCreditor and sets the Purchaser type.
		/// </summary>
		public override void ProcessItem()
		{
			base.ProcessItem();

			var tab = this.Parser.AddonTable(TzTable.TPerson);
			var adrID = this[TAFAdrEnum.AdrId].StrValue;
			TzDataRow perDR = null;
			if (this.Parser.dictAdrPerson.ContainsKey(adrID))
			{
				perDR = this.Parser.dictAdrPerson[adrID].personCreditor;

			}
			if (perDR == null)
			{
				perDR = tab.NewRow();
				perDR.ID = this.Parser.NewID();
				tab.Rows.Add(perDR);
			}
			perDR[TzPersonFilter.PersonType].Value = (int)TzPersonType.Purchaser;
			perDR[TzPersonFilter.Declaration].Value = this.row[TzCreditorFilter.AdrID].IntValue;
			perDR[TzPersonFrnFilter.IntNr].Value = this.row[TzCreditorFrnFilter.IntNr].Value;
			perDR[TzPersonFrnFilter.AdrNr].Value = this.row[TzCreditorFrnFilter.AdrNr].Value;
		}
	}
}
