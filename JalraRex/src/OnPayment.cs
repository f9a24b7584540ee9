using System;
using System.Data;
using System.Linq;
using IxtaVik;
using IxtaVik.ESR;

namespace JalraRex
{
	internal partial class OnPayment : SQLTransaction
	{
		#region Public Methods

		#region bllLoadPayments

		internal static TzCommandError bllLoadPayments(TzNetClient TZ_CI)
		{
			TzCommandError error = TzCommandError.None;

			// Prüfung auf Vorhandensein der DataSet-Tabelle und Datentypen im Eingabe-DataSet
			if ((error = CheckInputValues(TZ_CI.ds_in, "Payment", 1, new TzParameter("personRoleFID", typeof(int)), new TzParameter("withFiscalYear", typeof(Boolean)), new TzParameter("dateFrom", typeof(DateTime)), new TzParameter("dateUntil", typeof(DateTime)))) != TzCommandError.None)
				return error;
            
			TzPersonRole personRoleFID = (TzPersonRole)((int)TZ_CI.ds_in.Tables["Payment"].Rows[0]["personRoleFID"]);
			Boolean withFiscalYear = (Boolean)TZ_CI.ds_in.Tables["Payment"].Rows[0]["withFiscalYear"];
			DateTime dateFrom = (DateTime)TZ_CI.ds_in.Tables["Payment"].Rows[0]["dateFrom"];
			DateTime dateUntil = (DateTime)TZ_CI.ds_in.Tables["Payment"].Rows[0]["dateUntil"];

            // Permissions
            Boolean de1 = TZ_CI.Access(TzAccessArea.DataEntryOffIn, TzAccessMethod.Read);
            Boolean de2 = TZ_CI.Access(TzAccessArea.DataEntryOffOut, TzAccessMethod.Read);
            Boolean de3 = TZ_CI.Access(TzAccessArea.Purchase, TzAccessMethod.Read);
            Boolean tp1 = TZ_CI.Access(TzAccessArea.TransactionPostIn, TzAccessMethod.Read);
            Boolean tp2 = TZ_CI.Access(TzAccessArea.TransactionPostOut, TzAccessMethod.Read);

            if (!de1 && !de2 && !de3 && !tp1 && !tp2)
                return TzCommandError.AccessDenied;

			// Datenbankabfrage
			TzDBManager dBManager = new TzDBManager((IDBInfo)TZ_CI, TzTable.Payment);
			dBManager.SelFlt = TzPaymentFilter.All;
			dBManager.FrnFlt = TzPaymentFrnFilter.All;

            // Role
			if (personRoleFID != TzPersonRole.All)
				dBManager.Criteria.Add(
						TzPaymentFilter.PersonRoleFID,
						TzSQLOperator.Equal,
						(int)personRoleFID
					);

            // Client
			dBManager.Criteria.Add(
					TzPaymentFrnFilter.ClientFID,
					TzSQLOperator.Equal,
					TZ_CI.ClientID
				);

            // Date
			dBManager.Criteria.Add(
					TzPaymentFrnFilter.Date,
					TzSQLOperator.GreaterOrEqual,
					dateFrom
				);

			dBManager.Criteria.Add(
					TzPaymentFrnFilter.Date,
					TzSQLOperator.LessOrEqual,
					dateUntil
				);

            // Permissions
            if (!de1 || !de2 || !de3)
            {
                dBManager.Criteria.Add(
                        TzPaymentFilter.PersonRoleFID,
                        TzSQLOperator.Unequal,
                        (int)TzPersonRole.Debitor
                    );

                if (!de1)
                    dBManager.Criteria.Add(
                            TzPaymentFilter.PaymentTransactionTypeFID,
                            TzSQLOperator.Unequal,
                            (int)TzPaymentTransactionType.Sales
                        );

                if (!de2)
                    dBManager.Criteria.Add(
                            TzPaymentFilter.PaymentTransactionTypeFID,
                            TzSQLOperator.Unequal,
                            (int)TzPaymentTransactionType.Collective
                        );

                if (!de3)
                    dBManager.Criteria.Add(
                            TzPaymentFilter.PaymentTransactionTypeFID,
                            TzSQLOperator.Unequal,
                            (int)TzPaymentTransactionType.Purchase
                        );
            }


            if (!tp1 || !tp2)
            {
                dBManager.Criteria.Add(
                        TzPaymentFilter.PersonRoleFID,
                        TzSQLOperator.Unequal,
                        (int)TzPersonRole.Creditor
                    );

                if (!tp1)
                    dBManager.Criteria.Add(
                            TzPaymentFilter.PaymentTransactionTypeFID,
                            TzSQLOperator.Unequal,
                            (int)TzPaymentTransactionType.Sales
                        );

                if (!tp2)
                    dBManager.Criteria.Add(
                            TzPaymentFilter.PaymentTransactionTypeFID,
                            TzSQLOperator.Unequal,
                            (int)TzPaymentTransactionType.Collective
                        );
            }
            
            // Transaction type
            dBManager.Criteria.Add(
                    TzPaymentFilter.PaymentTransactionTypeFID,
                    TzSQLOperator.Equal,
                    (int)TzPaymentTransactionType.Sales
                );

            // Fiscal Year
            if (withFiscalYear == true)
				dBManager.Criteria.Add(
						TzPaymentFrnFilter.FiscalYearFID,
						TzSQLOperator.Equal,
						TZ_CI.FiscalYearID
					);

            // Delete
            dBManager.Criteria.Add(
					TzPaymentFrnFilter.MarkedToDelete,
					TzSQLOperator.Equal,
					false
				);

			dBManager.Order.Add(TzPaymentFilter.PersonRoleFID);
			dBManager.Order.Add(TzPaymentFrnFilter.ClientName);

			// Datatable einlesen
			DataTable dt = null;
			error = dBManager.dbSelect(out dt);
			if (error != TzCommandError.None)
				return error;

			TZ_CI.AddOutTable(dt);
			return error;
		}

		#endregion

		#region GetList

		internal static TzCommandError GetList(TzNetClient TZ_CI)
		{
			TzCommandError error = TzCommandError.None;

			// Prüfung auf Vorhandensein der DataSet-Tabelle und Datentypen im Eingabe-DataSet
			if ((error = CheckInputValues(TZ_CI.ds_in, "Payment", 1, new TzParameter("paymentTransactionTypeFID", typeof(int)), new TzParameter("personRoleFID", typeof(int)), new TzParameter("isConfirmed", typeof(bool)))) != TzCommandError.None)
				return error;

			TzPaymentTransactionType paymentTransactionTypeFID = (TzPaymentTransactionType)((int)TZ_CI.ds_in.Tables["Payment"].Rows[0]["paymentTransactionTypeFID"]);
			TzPersonRole personRoleFID = (TzPersonRole)((int)TZ_CI.ds_in.Tables["Payment"].Rows[0]["personRoleFID"]);
			Boolean isConfirmed = (Boolean)TZ_CI.ds_in.Tables["Payment"].Rows[0]["isConfirmed"];

            switch (paymentTransactionTypeFID)
			{
				case TzPaymentTransactionType.Purchase:
                    if (!TZ_CI.Access(TzAccessArea.Purchase, TzAccessMethod.Read))
						return TzCommandError.AccessDenied;
					break;

                case TzPaymentTransactionType.Sales:
                    switch (personRoleFID)
					{
                        case TzPersonRole.Debitor:
                            if (!TZ_CI.Access(TzAccessArea.DataEntryOffIn, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;
                        case TzPersonRole.Creditor:
                            if (!TZ_CI.Access(TzAccessArea.TransactionPostIn, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;
						default:
							return TzCommandError.Internal;
					}
					break;

				case TzPaymentTransactionType.Collective:
					switch (personRoleFID)
					{
                        case TzPersonRole.Debitor:
                            if (!TZ_CI.Access(TzAccessArea.DataEntryOffOut, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;
                        case TzPersonRole.Creditor:
                            if (!TZ_CI.Access(TzAccessArea.TransactionPostOut, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;
						default:
							return TzCommandError.Internal;
					}
					break;

				default:
                    if (!TZ_CI.Access(TzAccessArea.DataEntryClient, TzAccessMethod.Read))
						return TzCommandError.AccessDenied;
					break;
			}

            DataTable dtOut = null;

            // Datensätze selektieren
            TzDBManager dbManagerPayment = new TzDBManager((IDBInfo)TZ_CI, TzTable.Payment);
            dbManagerPayment.SelFlt = TzPaymentFilter.All;

            dbManagerPayment.FrnFlt = TzFilter.EmptyFilter | TzPaymentFrnFilter.Empty |
				TzPaymentFrnFilter.CreditorComment |
				TzPaymentFrnFilter.SalesMarketing_NumberComment |
                TzPaymentFrnFilter.DebitorCustomDate |
				TzPaymentFrnFilter.Date |
				TzPaymentFrnFilter.ClientName |
				TzPaymentFrnFilter.DebitorCustomDateComment |
                TzPaymentFrnFilter.DebitorComment |
				TzPaymentFrnFilter.DebitorKRComment;

            dbManagerPayment.Criteria.Add(
                TzPaymentFrnFilter.FiscalYearFID,
                TzSQLOperator.Equal,
                TZ_CI.FiscalYearID
            );

            if (paymentTransactionTypeFID != TzPaymentTransactionType.All)
			{
				dbManagerPayment.Criteria.Add(
					TzPaymentFilter.PaymentTransactionTypeFID,
					TzSQLOperator.Equal,
					(int)paymentTransactionTypeFID
				);
			}

			if (personRoleFID != TzPersonRole.All)
			{
				dbManagerPayment.Criteria.Add(
					TzPaymentFilter.PersonRoleFID,
					TzSQLOperator.Equal,
					(int)personRoleFID
				);
			}
			
			dbManagerPayment.Criteria.Add(
				TzPaymentFrnFilter.IsConfirmed,
				TzSQLOperator.Equal,
				isConfirmed
			);

            dbManagerPayment.Criteria.Add(
				TzPaymentFrnFilter.MarkedToDelete,
				TzSQLOperator.Equal,
				false
			);

			error = dbManagerPayment.dbSelect(out dtOut);
			if (error != TzCommandError.None)
				return error;


			TZ_CI.AddOutTable(dtOut);
			return TzCommandError.None;
		}

        #endregion

        #region GetPaymentList

        internal static TzCommandError GetPaymentList(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.None;

            TzDBDataViewManager dvManager = null;
            error = TzDBDataViewManager.GetInstance(TZ_CI, ref dvManager);
            if (error != TzCommandError.None)
                return error;

            switch (dvManager.DataViewEnum)
            {

                case TzDataViewEnum.TransactionPostOutputCreditorInvoiceRequests:
                    if (!TZ_CI.Access(TzAccessArea.Purchase, TzAccessMethod.Read))
                        return TzCommandError.AccessDenied;
                    break;

                case TzDataViewEnum.DataEntryOffOutputCreditToCreate:
                    if (!TZ_CI.Access(TzAccessArea.DataEntryOffOut, TzAccessMethod.Read))
                        return TzCommandError.AccessDenied;
                    break;

                case TzDataViewEnum.TransactionPostOutputPaymentRequestsWithoutIsSEPA:
                    if (!TZ_CI.Access(TzAccessArea.TransactionPostOut, TzAccessMethod.Read))
                        return TzCommandError.AccessDenied;
                    break;

                case TzDataViewEnum.DataEntryOffInputPaymentsToReceive:
                    if (!TZ_CI.Access(TzAccessArea.DataEntryOffIn, TzAccessMethod.Read))
                        return TzCommandError.AccessDenied;
                    break;

                case TzDataViewEnum.TransactionPostInputPaymentsToReceive:
                    if (!TZ_CI.Access(TzAccessArea.TransactionPostIn, TzAccessMethod.Read))
                        return TzCommandError.AccessDenied;
                    break;
            }
            TzDBManager dBManager = new TzDBManager(TZ_CI, TzTable.Payment);
            

            if ((dvManager as TzPaymentDVManager).IsConfirmed)
            {
                dBManager.Criteria.Add(
                    TzPaymentFrnFilter.FiscalYearFID,
                    TzSQLOperator.Equal,
                    TZ_CI.FiscalYearID
                );
            }
            else
            {
                dBManager.Criteria.Add(
                    TzPaymentFrnFilter.ClientFID,
                    TzSQLOperator.Equal,
                    TZ_CI.ClientID
                );
            }

            DataTable dtOut = null;
            dvManager.FillDBManager(dBManager);
            error = dvManager.FillDBTable(dBManager, ref dtOut);
            if (error != TzCommandError.None)
                return error;

            TZ_CI.AddOutTable(dtOut);
            return error;
        }

        #endregion

        #region Get

        internal static TzCommandError Get(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
            TzCommandError error = TzCommandError.None;

			// Überprüfung Eingabe <Transaction> mit transactionID
            if ((error = CheckOnInputValues(ds_in, "Transaction", 1, "transactionID", "System.Guid")) != TzCommandError.None)
				return error;
			// Überprüfung Eingabe <Payment> mit KeyProperties
            TzDataRow trans = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.Transaction).Rows[0]);
            Guid transactionFID = trans.Guid;
            bool isUpdateOnly = trans[TzTransactionFrnFilter.IsUpdateOnly].BooleanValue; //BLOT-2066

            if ((error = CheckOnInputValues(ds_in, "Payment", 1, "paymentTransactionTypeFID", "System.Int32", "personRoleFID", "System.Int32")) != TzCommandError.None)
				return error;

            DataTable dtIn = ds_in.Tables["Payment"];
            TzPaymentTransactionType paymentTransactionTypeFID = (TzPaymentTransactionType)((int)dtIn.Rows[0]["paymentTransactionTypeFID"]);
            TzPersonRole personRoleFID = (TzPersonRole)((int)dtIn.Rows[0]["personRoleFID"]);

            TzDBManager dBManager = new TzDBManager(TZ_CI, false);

            if (transactionFID != Guid.Empty)
                {
                    TzDataTable dt = null;
                    dBManager.Table = TzTable.Payment;
                    dBManager.SelFlt = TzFilter.EmptyFilter | TzPaymentFilter.Empty | TzPaymentFilter.PersonRoleFID | TzPaymentFilter.PaymentTransactionTypeFID;
                    dBManager.Criteria.Add(TzPaymentFilter.TransactionFID, TzSQLOperator.Equal, transactionFID);
                    error = dBManager.dbSelect(out dt);
                    if (error != TzCommandError.None)
                        return error;

                    if (dt.Rows.Count > 0)
                    {
                        personRoleFID = (TzPersonRole)dt.Rows[0][TzPaymentFilter.PersonRoleFID].IntValue;
                        paymentTransactionTypeFID = (TzPaymentTransactionType)dt.Rows[0][TzPaymentFilter.PaymentTransactionTypeFID].IntValue;
                        dtIn.Rows[0]["personRoleFID"] = (int)personRoleFID;
                        dtIn.Rows[0]["paymentTransactionTypeFID"] = (int)paymentTransactionTypeFID;
                    }
                }

            switch (paymentTransactionTypeFID)
			{
				case TzPaymentTransactionType.Purchase:
                    if (!TZ_CI.Access(TzAccessArea.Purchase, TzAccessMethod.Read))
						return TzCommandError.AccessDenied;
					
                    DataTable dt_OO = null;
                    
                    // get OO- Report (batch)
                    dBManager.Table = TzTable.Report;
                    dBManager.SelFlt = TzReportFilter.All;
					dBManager.FrnFlt = TzFilter.EmptyFilter | TzReportFrnFilter.Empty |
						TzReportFrnFilter.Language;

					dBManager.Criteria.Add(
						TzReportFrnFilter.LanguageFID,
						TzSQLOperator.Equal,
						TZ_CI.RepLanguageID
					);

					dBManager.Criteria.Add(
						TzReportFilter.ReportName,
						TzSQLOperator.In,
						new int[] { (int)TzReportNameEnum.CollectionOutROOO }
					);

					error = dBManager.dbSelect(out dt_OO);
					if (error != TzCommandError.None)
						return error;

					TZ_CI.AddOutTable(dt_OO);
					break;

                case TzPaymentTransactionType.Sales:
                    switch (personRoleFID)
					{
                        case TzPersonRole.Debitor:
                            if (!TZ_CI.Access(TzAccessArea.DataEntryOffIn, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;

                        case TzPersonRole.Creditor:
                            if (!TZ_CI.Access(TzAccessArea.TransactionPostIn, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;
						default:
							return TzCommandError.Internal;
					}
					break;

				case TzPaymentTransactionType.Collective:
					switch (personRoleFID)
					{
                        case TzPersonRole.Debitor:
                            if (!TZ_CI.Access(TzAccessArea.DataEntryOffOut, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;

                        case TzPersonRole.Creditor:
                            if (!TZ_CI.Access(TzAccessArea.TransactionPostOut, TzAccessMethod.Read))
								return TzCommandError.AccessDenied;
							break;
						default:
							return TzCommandError.Internal;
					}
					break;

				default:
                    if (!TZ_CI.Access(TzAccessArea.DataEntryClient, TzAccessMethod.Read))
						return TzCommandError.AccessDenied;
					break;
			}


            // Holen der Daten aus dem Datenraum
			error = SelectPayment(TZ_CI, dtIn, transactionFID, isUpdateOnly);
			if (error != TzCommandError.None)
				return error;

			DataTable dtTaxCode = null;
            DataTable dtTaxCodeDetail = null;
            DataTable dtPaymentDetail = null;
            DataTable dtTaxCodeRange = null;
            DataTable dtBudget = null;

            error = GetPaymentDetail(TZ_CI, transactionFID, true, ref dtTaxCode, ref dtPaymentDetail, ref dtTaxCodeDetail, ref dtTaxCodeRange, ref dtBudget);
            if (error != TzCommandError.None)
				return error;

            // ** add data
            if (dtTaxCode != null)
            {
                TZ_CI.AddOutTable(dtTaxCode);
            }
            else
            {
                TZ_CI.AddOutTable(dtIn.Copy());
            }

            if (dtTaxCodeDetail != null)
				TZ_CI.AddOutTable(dtTaxCodeDetail);

			if (dtPaymentDetail != null)
				TZ_CI.AddOutTable(dtPaymentDetail);

            if (!TZ_CI.ds_out.Tables.Contains("Transaction"))
            {
                error = OnAT.GetTransactionData(TZ_CI, trans);
                return error;
            };

            return error;
		}
		#endregion

        #region prepare PaymentRun GoodsIssuesList

        internal static TzCommandError PreparePaymentRunData(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.None;

            if ((error = CheckOnInputValues(TZ_CI.ds_in, "Settings", 1,
                "personRole", "System.Int32"
                )) != TzCommandError.None)
                return error;

            if ((error = CheckOnInputValues(TZ_CI.ds_in, "ESRDetail", 1,
              "partyNumIndex", "System.Int32",
                "partyNumLength", "System.Int32",
                "invoiceNumIndex", "System.Int32",
                "invoiceNumLength", "System.Int32",
                "useReferenceNumber", "System.Boolean",
                "useInvoiceFreeNumber", "System.Boolean",
                "usePartyFreeNumber", "System.Boolean",
                "discountToleranceAmount", "System.Decimal",
                "writeOffToleranceAmount", "System.Decimal",
                "trimPartyFreeNumber", "System.Boolean",
                "trimInvoiceFreeNumber", "System.Boolean"
            )) != TzCommandError.None)
                return error;


            if ((error = CheckOnInputValues(TZ_CI.ds_in, "PaymentDetail", -1,
                "payslip", "System.String", -1,
                "partyName", "System.String", -1,
                "toPay", "System.Decimal"
            )) != TzCommandError.None)
                return error;

            DataTable dtIn = TZ_CI.ds_in.Tables["Settings"];
            TzDataTable dtTaxCode = new TzDataTable(TZ_CI.ds_in.Tables["ESRDetail"]);
            TzDataTable dtPayment = new TzDataTable(TZ_CI.ds_in.Tables["PaymentDetail"]); //BLOT- 1620
            TzPersonRole personRole = (TzPersonRole)((int)dtIn.Rows[0]["personRole"]);

            // get currencyRate from <currency> etc.
            TzDataTable dtRate = null;
            error = OnAT.GetCurrencyRate(TZ_CI, out dtRate);
            if (error != TzCommandError.None)
                return error;

            TZ_CI.AddOutTable(dtRate);

            TzDBManager dBManager = new TzDBManager(TZ_CI, false);

            // get currency
            dBManager.Table = TzTable.Currency;
            dBManager.SelFlt = TzCurrencyFilter.All;
            dBManager.Criteria.Add(
                TzCurrencyFilter.ClientFID,
                TzSQLOperator.Equal,
                TZ_CI.ClientID
            );
            dBManager.Order.Add(TzCurrencyFilter.Symbol);

            DataTable dt_Currency = null;
            error = dBManager.dbSelect(out dt_Currency);
            if (error != TzCommandError.None)
                return error;

            TZ_CI.AddOutTable(dt_Currency);

            // find the invoice for each payslip
            foreach (TzDataRow rowPayment in dtPayment.Rows)
            {

                if (!String.IsNullOrEmpty(rowPayment[TzPaymentDetailFilter.Payslip].StringTrimValue))
                {
                    dBManager.Table = TzTable.Invoice;
                    dBManager.SelFlt = TzInvoiceFilter.All;
                    dBManager.FrnFlt = TzFilter.EmptyFilter | TzInvoiceFrnFilter.Empty |
                        TzInvoiceFrnFilter.PartyName;

                    dBManager.Criteria.Add(
                        TzInvoiceFilter.ClientFID,
                        TzSQLOperator.Equal,
                        TZ_CI.ClientID
                    );

                    dBManager.Criteria.Add(
                        TzInvoiceFilter.PersonRoleFID,
                        TzSQLOperator.Equal,
                        (int)personRole
                    );

                    dBManager.Criteria.Add(
                        TzInvoiceFilter.MarkedToDelete,
                        TzSQLOperator.Equal,
                        false
                    );

                    if (dtTaxCode.Rows[0][TzESRDetailFilter.UseReferenceNumber].BooleanValue)
                    {
                        dBManager.Criteria.Add(
                            TzInvoiceFilter.ReferenceNumber,
                            TzSQLOperator.Equal,
                            rowPayment[TzPaymentDetailFilter.Payslip].StringTrimValue
                        );
                    }
                    else
                    {
                        try
                        {
                            ESRRecord esrRecord = new ESRRecord(
                                rowPayment[TzPaymentDetailFilter.Payslip].StringTrimValue,
                                dtTaxCode.Rows[0][TzESRDetailFilter.PartyNumIndex].IntValue - 1,
                                dtTaxCode.Rows[0][TzESRDetailFilter.PartyNumLength].IntValue,
                                dtTaxCode.Rows[0][TzESRDetailFilter.InvoiceNumIndex].IntValue - 1,
                                dtTaxCode.Rows[0][TzESRDetailFilter.InvoiceNumLength].IntValue,
                                dtTaxCode.Rows[0][TzESRDetailFilter.TrimPartyFreeNumber].BooleanValue,
                                dtTaxCode.Rows[0][TzESRDetailFilter.TrimInvoiceFreeNumber].BooleanValue
                            );

                            if (dtTaxCode.Rows[0][TzESRDetailFilter.UsePartyFreeNumber].BooleanValue)
                                dBManager.Criteria.Add(
                                    TzInvoiceFrnFilter.PartyFreeNumber,
                                    TzSQLOperator.Equal,
                                    esrRecord.PartyNum
                                );
                            else
                                dBManager.Criteria.Add(
                                    TzInvoiceFrnFilter.PartyNumber,
                                    TzSQLOperator.Equal,
                                    esrRecord.PartyNum
                                );

                            if (dtTaxCode.Rows[0][TzESRDetailFilter.UseInvoiceFreeNumber].BooleanValue)
                                dBManager.Criteria.Add(
                                    TzInvoiceFilter.InvoiceFreeNumber,
                                    TzSQLOperator.Equal,
                                    esrRecord.InvoiceNum
                                );
                            else
                                dBManager.Criteria.Add(
                                    TzInvoiceFilter.InvoiceNumber,
                                    TzSQLOperator.Equal,
                                    esrRecord.InvoiceNum
                                );
                        }
                        catch (ESRException ex)
                        {
                            return ex.CommandError;
                        }
                    }

                    dBManager.Order.Add(TzInvoiceFilter.Date, System.Windows.Forms.SortOrder.Descending);

                    TzDataTable dtInvoice = null;
                    error = dBManager.dbSelect(out dtInvoice);
                    if (error != TzCommandError.None)
                        return error;

                    if (dtInvoice.Rows.Count > 0)
                    {
                        if (dtInvoice.Rows.Count == 1 || !dtTaxCode.Rows[0][TzESRDetailFilter.UseReferenceNumber].BooleanValue)
                            rowPayment[TzPaymentDetailFilter.InvoiceFID].Value = dtInvoice.Rows[0].Guid;
                        else
                            rowPayment[TzPaymentDetailFilter.InvoiceFID].Value = PaymentOrderHelper.GetPreferredInvoices(
                                dtInvoice.Rows.ToList(),
                                rowPayment[TzPaymentDetailFilter.Payslip].StringTrimValue,
                                rowPayment[TzPaymentDetailFilter.PartyName].StringTrimValue,
                                rowPayment[TzPaymentDetailFilter.ToPay].DecimalValue
                            )[0].Guid;
                    }
                    else
                    {
                        rowPayment[TzPaymentDetailFilter.InvoiceFID].Value = Guid.Empty;
                    }
                }
            }

            // get number ranges of the fiscal year
            dBManager.Table = TzTable.NumRange;
            dBManager.SelFlt = TzNumRangeFilter.All;
            dBManager.FrnFlt = TzFilter.EmptyFilter | TzNumRangeFrnFilter.Empty |
                TzNumRangeFrnFilter.IsDefault;

            dBManager.Criteria.Add(
                TzNumRangeFilter.FiscalYearFID,
                TzSQLOperator.Equal,
                TZ_CI.FiscalYearID
            );
            dBManager.Order.Add(TzNumRangeFilter.Number);

            TzDataTable dtNumRange = null;
            error = dBManager.dbSelect(out dtNumRange);
            if (error != TzCommandError.None)
                return error;

            // number range of the user
            TzUserFiscalYearFilter numRangeFilter = personRole == TzPersonRole.Debitor ? TzUserFiscalYearFilter.DebitorNumRangeFID : TzUserFiscalYearFilter.CreditorNumRangeFID;

            dBManager = new TzDBManager(TZ_CI, TzTable.UserFiscalYear);
            dBManager.SelFlt = TzUserFiscalYearFilter.Empty | numRangeFilter;

            dBManager.Criteria.Add(
                TzUserFiscalYearFilter.FiscalYearFID,
                TzSQLOperator.Equal,
                TZ_CI.FiscalYearID
            );

            dBManager.Criteria.Add(
                TzUserFiscalYearFilter.UserFID,
                TzSQLOperator.Equal,
                TZ_CI.UserID
            );

            TzDataTable dtUserFiscalYear = null;
            error = dBManager.dbSelect(out dtUserFiscalYear);
            if (error != TzCommandError.None)
                return error;

            TzDataRow defaultRow = null;
            TzDataRow userRow = null;

            if (dtUserFiscalYear.Rows.Count > 0)
            {
                foreach (TzDataRow rowNumRange in dtNumRange.Rows)
                {
                    if (rowNumRange[TzNumRangeFrnFilter.IsDefault].BooleanValue)
                        defaultRow = rowNumRange;

                    if (rowNumRange.ID == dtUserFiscalYear.Rows[0][numRangeFilter].IntValue)
                        userRow = rowNumRange;
                }

                if (userRow != null)
                {
                    if (defaultRow != null)
                        defaultRow[TzNumRangeFrnFilter.IsDefault].Value = false;

                    userRow[TzNumRangeFrnFilter.IsDefault].Value = true;
                }
            }

            TZ_CI.AddOutTable(dtNumRange);

            // read accounttable
            DataTable dt_Account = null;
            error = OnAT.GetAccountTable(TZ_CI, TzTransactionType.No, null, false, false, null, ref dt_Account);
            if (error != TzCommandError.None)
                return error;

            TZ_CI.AddOutTable(dt_Account);

            // Get defaults of the client
            DataTable dt_IsDefault = null;
            dBManager.Table = TzTable.IsDefault;
            dBManager.SelFlt = TzFilter.EmptyFilter | TzIsDefaultFilter.Empty |
                TzIsDefaultFilter.SCORReferenceid |
                TzIsDefaultFilter.SEPASCTCreditor |
                TzIsDefaultFilter.Bank1FID |
                TzIsDefaultFilter.Bank2FID |
                TzIsDefaultFilter.PostAccountFID |
                TzIsDefaultFilter.CurrencyFID;

            dBManager.Criteria.Add(
                TzIsDefaultFilter.ClientFID,
                TzSQLOperator.Equal,
                TZ_CI.ClientID
            );

            error = dBManager.dbSelect(out dt_IsDefault);
            if (error != TzCommandError.None)
                return error;

            TZ_CI.AddOutTable(dt_IsDefault);

            TZ_CI.AddOutTable(dtPayment);

            return error;
        }

        #endregion

        #endregion
    }
}
