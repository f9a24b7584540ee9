using System;
using IxtaVik;

namespace JalraRex
{
	partial class TzTransactionManager
	{
		private TzCommandError ImportInvoiceTransaction(TzDataRow row_Transaction, TzDataRow row_Invoice, TzDataTable dt_CurrPostings, Guid transactionID_New, bool isNew)
		{
			TzCommandError commandError = TzCommandError.None;

			Guid transactionGuid = row_Transaction.Guid;

			System.Data.DataRow row_AccessInvoice = row_Invoice.Tag as System.Data.DataRow;

			// An opening-entry invoice needs a total-amount transaction and vice versa; a mismatch
			// returns before any change.
			if (!row_Transaction[TzTransactionFilter.IsTotalAmount].BooleanValue && row_Invoice[TzInvoiceFilter.IsOpeningEntry].BooleanValue)
			{
				//Abweichender Buchungssaldo zur Kundung / Lieferung-Opening-Buchung

				return AddError(invoiceErrors, new TzErrorItem(TzCommandError.Transaction_InvalidBalanceOfInvoice, row_Invoice));
			}

			if (row_Transaction[TzTransactionFilter.IsTotalAmount].BooleanValue && !row_Invoice[TzInvoiceFilter.IsOpeningEntry].BooleanValue)
			{
				//Abweichender Buchungssaldo zur normalen Kundung-Buchung

				return AddError(invoiceErrors, new TzErrorItem(TzCommandError.Transaction_InvalidBalanceOfNormalInvoice, row_Invoice));
			}

			TzPersonRole personRole = (TzPersonRole)row_Invoice[TzInvoiceFilter.PersonRole].IntValue;

			// Rounding to 2 and 6 places first keeps small stored deviations from counting as
			// differences below.
			row_Invoice[TzInvoiceFilter.ValueInConvertedCurrency].Value = decimal.Round(row_Invoice[TzInvoiceFilter.ValueInConvertedCurrency].DecimalValue, 2);
			row_Invoice[TzInvoiceFilter.ValueInForeignCurrency].Value = decimal.Round(row_Invoice[TzInvoiceFilter.ValueInForeignCurrency].DecimalValue, 2);
			row_Invoice[TzInvoiceFilter.ExchangeRate].Value = decimal.Round(row_Invoice[TzInvoiceFilter.ExchangeRate].DecimalValue, 6);

			//Zusatzttests
			bool hasForeignCurrency = false;

			bool correctName = false;

			// With no postings, the rounded invoice values are imported unchanged and no warning
			// can arise.
			if (dt_CurrPostings.Rows.Count > 0)
			{
				TzDataRow row_Posting = dt_CurrPostings.Rows[0];

				hasForeignCurrency = row_Posting[TzPostingFrnFilter.FromPerson].BooleanValue;

				bool personIsDebit = row_Posting[TzPostingFilter.Account_IsDebitAccount].BooleanValue;

				decimal value_AccessInvoice = row_Posting[TzPostingFilter.Account_NetAmountInInvoiceCurrency].DecimalValue;
				decimal value_AccessInvoice_Foreign = row_Posting[TzPostingFilter.Account_NetAmountInForeignCurrency].DecimalValue;
				decimal value_AccessInvoice_Converted = TzFormat.CalcRate(row_Posting[TzPostingFilter.Account_NetAmountInConvertedCurrency].DecimalValue, value_AccessInvoice_Foreign, 1, row_Invoice[TzInvoiceFilter.ExchangeRate].DecimalValue);

				//Rechnungsbetrag im Personenkonto (positiv: Soll bzw. Debit / negativ: Haben bzw. Credit)
				int sign = ((personIsDebit && personRole == TzPersonRole.Supplier) || (!personIsDebit && personRole == TzPersonRole.Customer)) ? +1 : -1;

				//Kundung/Lieferung VZ auf 1 setzen
				if (row_Invoice[TzInvoiceFilter.IsReversal].IntValue != -1)
				{
					sign *= -1;
				}

				// Only the converted and foreign amounts take the sign; the exchange-rate value
				// stays unsigned.
				value_AccessInvoice *= sign;
				value_AccessInvoice_Foreign *= sign;

				correctName = false;

				if (row_Invoice[TzInvoiceFilter.ValueInConvertedCurrency].DecimalValue != value_AccessInvoice)
				{
					row_Invoice[TzInvoiceFilter.ValueInConvertedCurrency].Value = value_AccessInvoice;
					correctName = true;
				}

				if (row_Invoice[TzInvoiceFilter.ValueInForeignCurrency].DecimalValue != value_AccessInvoice_Foreign)
				{
					decimal value_Invoice_Foreign_Old = row_Invoice[TzInvoiceFilter.ValueInForeignCurrency].DecimalValue;
					row_Invoice[TzInvoiceFilter.ValueInForeignCurrency].Value = value_AccessInvoice_Foreign;

					//Wertunterscheidung nur relevant, wenn alter Fremdwert ungleich 0 war und Fremdwert und Rechnungswert voneinander abweichen

					if (value_Invoice_Foreign_Old != 0m && value_AccessInvoice_Foreign != value_AccessInvoice)
					{
						//Hinweis, dass das Kundung-Objekt verändert wurde bzw. neu angelegt wurde - kann ja auch auf Grund Rundung passieren...

						correctName = true;
					}
				}

				// ExchangeRate is compared with and overwritten by the rate of the posting's
				// converted-currency to its foreign-currency net amount (the invoice's own rate when
				// the foreign amount is 0); any difference marks the invoice as corrected.
				if (row_Invoice[TzInvoiceFilter.ExchangeRate].DecimalValue != value_AccessInvoice_Converted)
				{
					row_Invoice[TzInvoiceFilter.ExchangeRate].Value = value_AccessInvoice_Converted;
					correctName = true;
				}
			}

			//Kundung für die Buchung importieren...
			commandError = ImportInvoice(row_Invoice, row_Transaction, dt_CurrPostings, transactionID_New, isNew);

			if (commandError != TzCommandError.None)
			{
				AddError(invoiceErrors, new TzErrorItem(commandError, row_Invoice));
			}
			// Tag is cleared before the linked data row is deleted, even when the import failed; a
			// Tag that is not a DataRow makes this throw.
			row_Invoice.Tag = null;
			row_AccessInvoice.Delete();

			if (!this.parent.IsLocal)
			{
				//Hinweise nicht im Lokalbetrieb anzeigen...
				if (hasForeignCurrency)
				{
					AddError(invoiceErrors, new TzWarningItem(TzCommandError.Transaction_Clarify_InvoiceObjectTypeChanged, row_Invoice));
				}
				else if (correctName)
				{
					AddError(invoiceErrors, new TzWarningItem(TzCommandError.Transaction_Clarify_InvoiceObjectTypeCorrected, row_Invoice));
				}
			}

			return commandError;
		}
	}
}
